/*
 * Backs the property window for morphing tags, where each blend weight of a tag's "_morphingData"
 * is shown as a string property addressed by a row (0 face, 1 chest, 2 stomach, 3 arm, 4 leg,
 * judging by the slider each one binds) and a column inside that row. Reads and writes go through
 * the base-class helpers GetHelper and SetAllProperty, with the text parsed to float on the way
 * in. The static members need no window instance. MakeVertex blends up to two vertex arrays into a
 * third for one body part. InitializeTag writes a hard-coded default table into a tag's data,
 * Reset runs it on every selected morphing tag and then refreshes the windows, and
 * ResetData_to_Clipboard dumps one selected tag's weights as text.
 */
using System;
using System.Windows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll
{
    /// <summary>
    /// The instance side is only the bound properties plus a constructor; all other behaviour is
    /// static and works on whatever tags are selected in the object list, not on this window's own
    /// state.
    /// </summary>
    public class PropertyWindow_Morphing : TagPropertyWindow
    {
        #region プロパティ
        /// <summary>
        /// Face weights occupy row 0, columns 0 to 25, one property per column in order, and each
        /// property pairs with the FaceIcon slider of the same suffix. F_base at (0, 0) is the
        /// first of these 26 slots.
        /// </summary>
        public String F_base
        {
            // The getter passes the field name, the row and column, and the matching main-window
            // slider to GetHelper and returns its string unchanged, so every property here is read
            // the same way and differs only in those arguments.
            get { return GetHelper("_morphingData", 0, 0, Interface.MainWindow.window.FaceIcon_Slider_F_base); }
            // float.Parse uses the current culture and throws on null or non-numeric text before
            // SetAllProperty is reached, so a bad entry changes nothing. The literal "F_base" is
            // the property's own name written out by hand, so renaming the property does not
            // update it.
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_base", "_morphingData", float.Parse(value), 0, 0); }
        }
        public String F_realmale1
        {
            get { return GetHelper("_morphingData", 0, 1, Interface.MainWindow.window.FaceIcon_Slider_F_realmale1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_realmale1", "_morphingData", float.Parse(value), 0, 1); }
        }
        public String F_realmale2
        {
            get { return GetHelper("_morphingData", 0, 2, Interface.MainWindow.window.FaceIcon_Slider_F_realmale2); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_realmale2", "_morphingData", float.Parse(value), 0, 2); }
        }
        public String F_anime1
        {
            get { return GetHelper("_morphingData", 0, 3, Interface.MainWindow.window.FaceIcon_Slider_F_anime1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_anime1", "_morphingData", float.Parse(value), 0, 3); }
        }
        public String F_anime2
        {
            get { return GetHelper("_morphingData", 0, 4, Interface.MainWindow.window.FaceIcon_Slider_F_anime2); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_anime2", "_morphingData", float.Parse(value), 0, 4); }
        }
        public String F_anime3
        {
            get { return GetHelper("_morphingData", 0, 5, Interface.MainWindow.window.FaceIcon_Slider_F_anime3); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_anime3", "_morphingData", float.Parse(value), 0, 5); }
        }
        public String F_anime4
        {
            get { return GetHelper("_morphingData", 0, 6, Interface.MainWindow.window.FaceIcon_Slider_F_anime4); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_anime4", "_morphingData", float.Parse(value), 0, 6); }
        }
        public String F_anime5
        {
            get { return GetHelper("_morphingData", 0, 7, Interface.MainWindow.window.FaceIcon_Slider_F_anime5); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_anime5", "_morphingData", float.Parse(value), 0, 7); }
        }
        public String F_anime6
        {
            get { return GetHelper("_morphingData", 0, 8, Interface.MainWindow.window.FaceIcon_Slider_F_anime6); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_anime6", "_morphingData", float.Parse(value), 0, 8); }
        }
        public String F_anime7
        {
            get { return GetHelper("_morphingData", 0, 9, Interface.MainWindow.window.FaceIcon_Slider_F_anime7); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_anime7", "_morphingData", float.Parse(value), 0, 9); }
        }
        public String F_maru
        {
            get { return GetHelper("_morphingData", 0, 10, Interface.MainWindow.window.FaceIcon_Slider_F_maru); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_maru", "_morphingData", float.Parse(value), 0, 10); }
        }
        public String F_female1
        {
            get { return GetHelper("_morphingData", 0, 11, Interface.MainWindow.window.FaceIcon_Slider_F_female1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_female1", "_morphingData", float.Parse(value), 0, 11); }
        }
        public String F_majo
        {
            get { return GetHelper("_morphingData", 0, 12, Interface.MainWindow.window.FaceIcon_Slider_F_majo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_majo", "_morphingData", float.Parse(value), 0, 12); }
        }
        public String F_sankaku
        {
            get { return GetHelper("_morphingData", 0, 13, Interface.MainWindow.window.FaceIcon_Slider_F_sankaku); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_sankaku", "_morphingData", float.Parse(value), 0, 13); }
        }
        public String F_era
        {
            get { return GetHelper("_morphingData", 0, 14, Interface.MainWindow.window.FaceIcon_Slider_F_era); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_era", "_morphingData", float.Parse(value), 0, 14); }
        }
        public String F_ikemen
        {
            get { return GetHelper("_morphingData", 0, 15, Interface.MainWindow.window.FaceIcon_Slider_F_ikemen); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_ikemen", "_morphingData", float.Parse(value), 0, 15); }
        }
        public String F_debu
        {
            get { return GetHelper("_morphingData", 0, 16, Interface.MainWindow.window.FaceIcon_Slider_F_debu); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_debu", "_morphingData", float.Parse(value), 0, 16); }
        }
        public String F_realchild
        {
            get { return GetHelper("_morphingData", 0, 17, Interface.MainWindow.window.FaceIcon_Slider_F_realchild); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_realchild", "_morphingData", float.Parse(value), 0, 17); }
        }
        public String F_gaikotu
        {
            get { return GetHelper("_morphingData", 0, 18, Interface.MainWindow.window.FaceIcon_Slider_F_gaikotu); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_gaikotu", "_morphingData", float.Parse(value), 0, 18); }
        }
        public String F_kyuu
        {
            get { return GetHelper("_morphingData", 0, 19, Interface.MainWindow.window.FaceIcon_Slider_F_kyuu); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_kyuu", "_morphingData", float.Parse(value), 0, 19); }
        }
        public String F_kirei
        {
            get { return GetHelper("_morphingData", 0, 20, Interface.MainWindow.window.FaceIcon_Slider_F_kirei); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_kirei", "_morphingData", float.Parse(value), 0, 20); }
        }
        public String F_yokonaga
        {
            get { return GetHelper("_morphingData", 0, 21, Interface.MainWindow.window.FaceIcon_Slider_F_yokonaga); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_yokonaga", "_morphingData", float.Parse(value), 0, 21); }
        }
        public String F_tubure
        {
            get { return GetHelper("_morphingData", 0, 22, Interface.MainWindow.window.FaceIcon_Slider_F_tubure); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_tubure", "_morphingData", float.Parse(value), 0, 22); }
        }
        public String F_nendo
        {
            get { return GetHelper("_morphingData", 0, 23, Interface.MainWindow.window.FaceIcon_Slider_F_nendo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_nendo", "_morphingData", float.Parse(value), 0, 23); }
        }
        public String F_hosonaga
        {
            get { return GetHelper("_morphingData", 0, 24, Interface.MainWindow.window.FaceIcon_Slider_F_hosonaga); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_hosonaga", "_morphingData", float.Parse(value), 0, 24); }
        }
        public String F_realfemale1
        {
            get { return GetHelper("_morphingData", 0, 25, Interface.MainWindow.window.FaceIcon_Slider_F_realfemale1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "F_realfemale1", "_morphingData", float.Parse(value), 0, 25); }
        }
        /// <summary>
        /// Body weights are laid out by shape rather than by part: each shape keeps one column
        /// index across rows 1 to 4, so AnimeFemale is column 0 in the chest, stomach, arm and leg
        /// rows and Bou is column 1 in all of them. The slider comes from the Chest, Stomach, Arm
        /// or Leg icon group to match the row.
        /// </summary>
        public String AnimeFemale_Chest
        {
            get { return GetHelper("_morphingData", 1, 0, Interface.MainWindow.window.ChestIcon_Slider_AnimeFemale); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeFemale_Chest", "_morphingData", float.Parse(value), 1, 0); }
        }
        public String AnimeFemale_Stomach
        {
            get { return GetHelper("_morphingData", 2, 0, Interface.MainWindow.window.StomachIcon_Slider_AnimeFemale); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeFemale_Stomach", "_morphingData", float.Parse(value), 2, 0); }
        }
        public String AnimeFemale_Arm
        {
            get { return GetHelper("_morphingData", 3, 0, Interface.MainWindow.window.ArmIcon_Slider_AnimeFemale); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeFemale_Arm", "_morphingData", float.Parse(value), 3, 0); }
        }
        public String AnimeFemale_Leg
        {
            get { return GetHelper("_morphingData", 4, 0, Interface.MainWindow.window.LegIcon_Slider_AnimeFemale); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeFemale_Leg", "_morphingData", float.Parse(value), 4, 0); }
        }
        public String Bou_Chest
        {
            get { return GetHelper("_morphingData", 1, 1, Interface.MainWindow.window.ChestIcon_Slider_Bou); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Bou_Chest", "_morphingData", float.Parse(value), 1, 1); }
        }
        public String Bou_Stomach
        {
            get { return GetHelper("_morphingData", 2, 1, Interface.MainWindow.window.StomachIcon_Slider_Bou); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Bou_Stomach", "_morphingData", float.Parse(value), 2, 1); }
        }
        public String Bou_Arm
        {
            get { return GetHelper("_morphingData", 3, 1, Interface.MainWindow.window.ArmIcon_Slider_Bou); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Bou_Arm", "_morphingData", float.Parse(value), 3, 1); }
        }
        public String Bou_Leg
        {
            get { return GetHelper("_morphingData", 4, 1, Interface.MainWindow.window.LegIcon_Slider_Bou); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Bou_Leg", "_morphingData", float.Parse(value), 4, 1); }
        }
        public String Zundo_Chest
        {
            get { return GetHelper("_morphingData", 1, 2, Interface.MainWindow.window.ChestIcon_Slider_Zundo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Zundo_Chest", "_morphingData", float.Parse(value), 1, 2); }
        }
        public String Zundo_Stomach
        {
            get { return GetHelper("_morphingData", 2, 2, Interface.MainWindow.window.StomachIcon_Slider_Zundo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Zundo_Stomach", "_morphingData", float.Parse(value), 2, 2); }
        }
        public String Zundo_Arm
        {
            get { return GetHelper("_morphingData", 3, 2, Interface.MainWindow.window.ArmIcon_Slider_Zundo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Zundo_Arm", "_morphingData", float.Parse(value), 3, 2); }
        }
        public String Zundo_Leg
        {
            get { return GetHelper("_morphingData", 4, 2, Interface.MainWindow.window.LegIcon_Slider_Zundo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Zundo_Leg", "_morphingData", float.Parse(value), 4, 2); }
        }
        public String Male_Chest
        {
            get { return GetHelper("_morphingData", 1, 3, Interface.MainWindow.window.ChestIcon_Slider_Male); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Male_Chest", "_morphingData", float.Parse(value), 1, 3); }
        }
        public String Male_Stomach
        {
            get { return GetHelper("_morphingData", 2, 3, Interface.MainWindow.window.StomachIcon_Slider_Male); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Male_Stomach", "_morphingData", float.Parse(value), 2, 3); }
        }
        public String Male_Arm
        {
            get { return GetHelper("_morphingData", 3, 3, Interface.MainWindow.window.ArmIcon_Slider_Male); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Male_Arm", "_morphingData", float.Parse(value), 3, 3); }
        }
        public String Male_Leg
        {
            get { return GetHelper("_morphingData", 4, 3, Interface.MainWindow.window.LegIcon_Slider_Male); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Male_Leg", "_morphingData", float.Parse(value), 4, 3); }
        }
        public String Female_Chest
        {
            get { return GetHelper("_morphingData", 1, 4, Interface.MainWindow.window.ChestIcon_Slider_Female); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Female_Chest", "_morphingData", float.Parse(value), 1, 4); }
        }
        public String Female_Stomach
        {
            get { return GetHelper("_morphingData", 2, 4, Interface.MainWindow.window.StomachIcon_Slider_Female); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Female_Stomach", "_morphingData", float.Parse(value), 2, 4); }
        }
        public String Female_Arm
        {
            get { return GetHelper("_morphingData", 3, 4, Interface.MainWindow.window.ArmIcon_Slider_Female); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Female_Arm", "_morphingData", float.Parse(value), 3, 4); }
        }
        public String Female_Leg
        {
            get { return GetHelper("_morphingData", 4, 4, Interface.MainWindow.window.LegIcon_Slider_Female); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Female_Leg", "_morphingData", float.Parse(value), 4, 4); }
        }
        public String Hosomacho_Chest
        {
            get { return GetHelper("_morphingData", 1, 5, Interface.MainWindow.window.ChestIcon_Slider_Hosomacho); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Hosomacho_Chest", "_morphingData", float.Parse(value), 1, 5); }
        }
        public String Hosomacho_Stomach
        {
            get { return GetHelper("_morphingData", 2, 5, Interface.MainWindow.window.StomachIcon_Slider_Hosomacho); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Hosomacho_Stomach", "_morphingData", float.Parse(value), 2, 5); }
        }
        public String Hosomacho_Arm
        {
            get { return GetHelper("_morphingData", 3, 5, Interface.MainWindow.window.ArmIcon_Slider_Hosomacho); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Hosomacho_Arm", "_morphingData", float.Parse(value), 3, 5); }
        }
        public String Hosomacho_Leg
        {
            get { return GetHelper("_morphingData", 4, 5, Interface.MainWindow.window.LegIcon_Slider_Hosomacho); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Hosomacho_Leg", "_morphingData", float.Parse(value), 4, 5); }
        }
        public String AnimeMale1_Chest
        {
            get { return GetHelper("_morphingData", 1, 6, Interface.MainWindow.window.ChestIcon_Slider_AnimeMale1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeMale1_Chest", "_morphingData", float.Parse(value), 1, 6); }
        }
        public String AnimeMale1_Stomach
        {
            get { return GetHelper("_morphingData", 2, 6, Interface.MainWindow.window.StomachIcon_Slider_AnimeMale1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeMale1_Stomach", "_morphingData", float.Parse(value), 2, 6); }
        }
        public String AnimeMale1_Arm
        {
            get { return GetHelper("_morphingData", 3, 6, Interface.MainWindow.window.ArmIcon_Slider_AnimeMale1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeMale1_Arm", "_morphingData", float.Parse(value), 3, 6); }
        }
        public String AnimeMale1_Leg
        {
            get { return GetHelper("_morphingData", 4, 6, Interface.MainWindow.window.LegIcon_Slider_AnimeMale1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeMale1_Leg", "_morphingData", float.Parse(value), 4, 6); }
        }
        public String Macho_Chest
        {
            get { return GetHelper("_morphingData", 1, 7, Interface.MainWindow.window.ChestIcon_Slider_Macho); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Macho_Chest", "_morphingData", float.Parse(value), 1, 7); }
        }
        public String Macho_Stomach
        {
            get { return GetHelper("_morphingData", 2, 7, Interface.MainWindow.window.StomachIcon_Slider_Macho); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Macho_Stomach", "_morphingData", float.Parse(value), 2, 7); }
        }
        public String Macho_Arm
        {
            get { return GetHelper("_morphingData", 3, 7, Interface.MainWindow.window.ArmIcon_Slider_Macho); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Macho_Arm", "_morphingData", float.Parse(value), 3, 7); }
        }
        public String Macho_Leg
        {
            get { return GetHelper("_morphingData", 4, 7, Interface.MainWindow.window.LegIcon_Slider_Macho); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Macho_Leg", "_morphingData", float.Parse(value), 4, 7); }
        }
        public String MachoFemale_Chest
        {
            get { return GetHelper("_morphingData", 1, 8, Interface.MainWindow.window.ChestIcon_Slider_MachoFemale); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "MachoFemale_Chest", "_morphingData", float.Parse(value), 1, 8); }
        }
        public String MachoFemale_Stomach
        {
            get { return GetHelper("_morphingData", 2, 8, Interface.MainWindow.window.StomachIcon_Slider_MachoFemale); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "MachoFemale_Stomach", "_morphingData", float.Parse(value), 2, 8); }
        }
        public String MachoFemale_Arm
        {
            get { return GetHelper("_morphingData", 3, 8, Interface.MainWindow.window.ArmIcon_Slider_MachoFemale); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "MachoFemale_Arm", "_morphingData", float.Parse(value), 3, 8); }
        }
        public String MachoFemale_Leg
        {
            get { return GetHelper("_morphingData", 4, 8, Interface.MainWindow.window.LegIcon_Slider_MachoFemale); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "MachoFemale_Leg", "_morphingData", float.Parse(value), 4, 8); }
        }
        public String Orc_Chest
        {
            get { return GetHelper("_morphingData", 1, 9, Interface.MainWindow.window.ChestIcon_Slider_Orc); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Orc_Chest", "_morphingData", float.Parse(value), 1, 9); }
        }
        public String Orc_Stomach
        {
            get { return GetHelper("_morphingData", 2, 9, Interface.MainWindow.window.StomachIcon_Slider_Orc); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Orc_Stomach", "_morphingData", float.Parse(value), 2, 9); }
        }
        public String Orc_Arm
        {
            get { return GetHelper("_morphingData", 3, 9, Interface.MainWindow.window.ArmIcon_Slider_Orc); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Orc_Arm", "_morphingData", float.Parse(value), 3, 9); }
        }
        public String Orc_Leg
        {
            get { return GetHelper("_morphingData", 4, 9, Interface.MainWindow.window.LegIcon_Slider_Orc); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Orc_Leg", "_morphingData", float.Parse(value), 4, 9); }
        }
        public String Garigari_Chest
        {
            get { return GetHelper("_morphingData", 1, 10, Interface.MainWindow.window.ChestIcon_Slider_Garigari); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Garigari_Chest", "_morphingData", float.Parse(value), 1, 10); }
        }
        public String Garigari_Stomach
        {
            get { return GetHelper("_morphingData", 2, 10, Interface.MainWindow.window.StomachIcon_Slider_Garigari); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Garigari_Stomach", "_morphingData", float.Parse(value), 2, 10); }
        }
        public String Garigari_Arm
        {
            get { return GetHelper("_morphingData", 3, 10, Interface.MainWindow.window.ArmIcon_Slider_Garigari); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Garigari_Arm", "_morphingData", float.Parse(value), 3, 10); }
        }
        public String Garigari_Leg
        {
            get { return GetHelper("_morphingData", 4, 10, Interface.MainWindow.window.LegIcon_Slider_Garigari); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Garigari_Leg", "_morphingData", float.Parse(value), 4, 10); }
        }
        public String Rozin_Chest
        {
            get { return GetHelper("_morphingData", 1, 11, Interface.MainWindow.window.ChestIcon_Slider_Rozin); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Rozin_Chest", "_morphingData", float.Parse(value), 1, 11); }
        }
        public String Rozin_Stomach
        {
            get { return GetHelper("_morphingData", 2, 11, Interface.MainWindow.window.StomachIcon_Slider_Rozin); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Rozin_Stomach", "_morphingData", float.Parse(value), 2, 11); }
        }
        public String Rozin_Arm
        {
            get { return GetHelper("_morphingData", 3, 11, Interface.MainWindow.window.ArmIcon_Slider_Rozin); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Rozin_Arm", "_morphingData", float.Parse(value), 3, 11); }
        }
        public String Rozin_Leg
        {
            get { return GetHelper("_morphingData", 4, 11, Interface.MainWindow.window.LegIcon_Slider_Rozin); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Rozin_Leg", "_morphingData", float.Parse(value), 4, 11); }
        }
        public String Goremu_Chest
        {
            get { return GetHelper("_morphingData", 1, 12, Interface.MainWindow.window.ChestIcon_Slider_Goremu); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Goremu_Chest", "_morphingData", float.Parse(value), 1, 12); }
        }
        public String Goremu_Stomach
        {
            get { return GetHelper("_morphingData", 2, 12, Interface.MainWindow.window.StomachIcon_Slider_Goremu); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Goremu_Stomach", "_morphingData", float.Parse(value), 2, 12); }
        }
        public String Goremu_Arm
        {
            get { return GetHelper("_morphingData", 3, 12, Interface.MainWindow.window.ArmIcon_Slider_Goremu); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Goremu_Arm", "_morphingData", float.Parse(value), 3, 12); }
        }
        public String Goremu_Leg
        {
            get { return GetHelper("_morphingData", 4, 12, Interface.MainWindow.window.LegIcon_Slider_Goremu); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Goremu_Leg", "_morphingData", float.Parse(value), 4, 12); }
        }
        public String AnimeMale2_Chest
        {
            get { return GetHelper("_morphingData", 1, 13, Interface.MainWindow.window.ChestIcon_Slider_AnimeMale2); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeMale2_Chest", "_morphingData", float.Parse(value), 1, 13); }
        }
        public String AnimeMale2_Stomach
        {
            get { return GetHelper("_morphingData", 2, 13, Interface.MainWindow.window.StomachIcon_Slider_AnimeMale2); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeMale2_Stomach", "_morphingData", float.Parse(value), 2, 13); }
        }
        public String AnimeMale2_Arm
        {
            get { return GetHelper("_morphingData", 3, 13, Interface.MainWindow.window.ArmIcon_Slider_AnimeMale2); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeMale2_Arm", "_morphingData", float.Parse(value), 3, 13); }
        }
        public String AnimeMale2_Leg
        {
            get { return GetHelper("_morphingData", 4, 13, Interface.MainWindow.window.LegIcon_Slider_AnimeMale2); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "AnimeMale2_Leg", "_morphingData", float.Parse(value), 4, 13); }
        }
        public String Figure1_Chest
        {
            get { return GetHelper("_morphingData", 1, 14, Interface.MainWindow.window.ChestIcon_Slider_Figure1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Figure1_Chest", "_morphingData", float.Parse(value), 1, 14); }
        }
        public String Figure1_Stomach
        {
            get { return GetHelper("_morphingData", 2, 14, Interface.MainWindow.window.StomachIcon_Slider_Figure1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Figure1_Stomach", "_morphingData", float.Parse(value), 2, 14); }
        }
        public String Figure1_Arm
        {
            get { return GetHelper("_morphingData", 3, 14, Interface.MainWindow.window.ArmIcon_Slider_Figure1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Figure1_Arm", "_morphingData", float.Parse(value), 3, 14); }
        }
        public String Figure1_Leg
        {
            get { return GetHelper("_morphingData", 4, 14, Interface.MainWindow.window.LegIcon_Slider_Figure1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Figure1_Leg", "_morphingData", float.Parse(value), 4, 14); }
        }
        public String Himan_Chest
        {
            get { return GetHelper("_morphingData", 1, 15, Interface.MainWindow.window.ChestIcon_Slider_Himan); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Himan_Chest", "_morphingData", float.Parse(value), 1, 15); }
        }
        public String Himan_Stomach
        {
            get { return GetHelper("_morphingData", 2, 15, Interface.MainWindow.window.StomachIcon_Slider_Himan); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Himan_Stomach", "_morphingData", float.Parse(value), 2, 15); }
        }
        public String Himan_Arm
        {
            get { return GetHelper("_morphingData", 3, 15, Interface.MainWindow.window.ArmIcon_Slider_Himan); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Himan_Arm", "_morphingData", float.Parse(value), 3, 15); }
        }
        public String Himan_Leg
        {
            get { return GetHelper("_morphingData", 4, 15, Interface.MainWindow.window.LegIcon_Slider_Himan); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Himan_Leg", "_morphingData", float.Parse(value), 4, 15); }
        }
        public String Figure2_Chest
        {
            get { return GetHelper("_morphingData", 1, 16, Interface.MainWindow.window.ChestIcon_Slider_Figure2); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Figure2_Chest", "_morphingData", float.Parse(value), 1, 16); }
        }
        public String Figure2_Stomach
        {
            get { return GetHelper("_morphingData", 2, 16, Interface.MainWindow.window.StomachIcon_Slider_Figure2); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Figure2_Stomach", "_morphingData", float.Parse(value), 2, 16); }
        }
        /// <summary>
        /// Figure2 binds stomach and leg at column 16 but has no arm property, so slot (3, 16) is
        /// never exposed here and the arm row ends at column 15 with Himan.
        /// </summary>
        public String Figure2_Leg
        {
            get { return GetHelper("_morphingData", 4, 16, Interface.MainWindow.window.LegIcon_Slider_Figure2); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Figure2_Leg", "_morphingData", float.Parse(value), 4, 16); }
        }
        /// <summary>
        /// From Yojo on, shapes bind only chest and stomach: Yojo, Nendo, Bust1, Bust2 and Sumo
        /// take columns 17 to 21 of rows 1 and 2, so the stomach row ends at column 21.
        /// </summary>
        public String Yojo_Chest
        {
            get { return GetHelper("_morphingData", 1, 17, Interface.MainWindow.window.ChestIcon_Slider_Yojo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Yojo_Chest", "_morphingData", float.Parse(value), 1, 17); }
        }
        public String Yojo_Stomach
        {
            get { return GetHelper("_morphingData", 2, 17, Interface.MainWindow.window.StomachIcon_Slider_Yojo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Yojo_Stomach", "_morphingData", float.Parse(value), 2, 17); }
        }
        /// <summary>
        /// Nendo_Chest sits at (1, 18) and is separate from the face slot F_nendo at (0, 23); the
        /// two write different cells.
        /// </summary>
        public String Nendo_Chest
        {
            get { return GetHelper("_morphingData", 1, 18, Interface.MainWindow.window.ChestIcon_Slider_Nendo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Nendo_Chest", "_morphingData", float.Parse(value), 1, 18); }
        }
        public String Nendo_Stomach
        {
            get { return GetHelper("_morphingData", 2, 18, Interface.MainWindow.window.StomachIcon_Slider_Nendo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Nendo_Stomach", "_morphingData", float.Parse(value), 2, 18); }
        }
        public String Bust1_Chest
        {
            get { return GetHelper("_morphingData", 1, 19, Interface.MainWindow.window.ChestIcon_Slider_Bust1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Bust1_Chest", "_morphingData", float.Parse(value), 1, 19); }
        }
        public String Bust1_Stomach
        {
            get { return GetHelper("_morphingData", 2, 19, Interface.MainWindow.window.StomachIcon_Slider_Bust1); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Bust1_Stomach", "_morphingData", float.Parse(value), 2, 19); }
        }
        public String Bust2_Chest
        {
            get { return GetHelper("_morphingData", 1, 20, Interface.MainWindow.window.ChestIcon_Slider_Bust2); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Bust2_Chest", "_morphingData", float.Parse(value), 1, 20); }
        }
        public String Bust2_Stomach
        {
            get { return GetHelper("_morphingData", 2, 20, Interface.MainWindow.window.StomachIcon_Slider_Bust2); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Bust2_Stomach", "_morphingData", float.Parse(value), 2, 20); }
        }
        public String Sumo_Chest
        {
            get { return GetHelper("_morphingData", 1, 21, Interface.MainWindow.window.ChestIcon_Slider_Sumo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Sumo_Chest", "_morphingData", float.Parse(value), 1, 21); }
        }
        public String Sumo_Stomach
        {
            get { return GetHelper("_morphingData", 2, 21, Interface.MainWindow.window.StomachIcon_Slider_Sumo); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Sumo_Stomach", "_morphingData", float.Parse(value), 2, 21); }
        }
        /// <summary>
        /// Bust3 and Bust4 are chest-only, at columns 22 and 23, which makes row 1 the longest body
        /// row with 24 slots against 26 for the face.
        /// </summary>
        public String Bust3_Chest
        {
            get { return GetHelper("_morphingData", 1, 22, Interface.MainWindow.window.ChestIcon_Slider_Bust3); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Bust3_Chest", "_morphingData", float.Parse(value), 1, 22); }
        }
        public String Bust4_Chest
        {
            get { return GetHelper("_morphingData", 1, 23, Interface.MainWindow.window.ChestIcon_Slider_Bust4); }
            set { SetAllProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "Bust4_Chest", "_morphingData", float.Parse(value), 1, 23); }
        }
        #endregion

        /// <summary>
        /// The fixed MORPHING type is handed to the base constructor, which is the same value Reset
        /// and ResetData_to_Clipboard compare against when picking tags.
        /// </summary>
        public PropertyWindow_Morphing() : base(PropertyWindowType.MORPHING) { }

        /// <summary>
        /// Writes blended positions and normals into setVB for only those vertices whose entry in
        /// ModelParts.MorphPartsList equals morphParts; vertices of other parts keep whatever setVB
        /// already held. vb2 may be null to apply a single target, but vb1, setVB and
        /// MorphPartsList must each hold at least as many entries as the base model's first mesh
        /// part has vertices.
        /// </summary>
        public static void MakeVertex(ModelParts.MorphParts morphParts, VertexC4D_baseModel[] vb1, float range1, VertexC4D_baseModel[] vb2, float range2, VertexC4D_baseModel[] setVB)
        {
            // Only the first mesh part of the first mesh is consulted, and its vertex count alone
            // sets the loop bound, so the arrays are indexed by that part's vertex order.
            ModelMeshPart meshPart = Contents.baseModel.Meshes[0].MeshParts[0];
            for (int i = 0; i < meshPart.NumVertices; i++)
            {
                // MorphPartsList is a per-vertex tag indexed in step with the vertex arrays; a
                // vertex is blended only when its tag equals the requested part.
                if (ModelParts.MorphPartsList[i] == morphParts)
                {
                    // Positions are summed with the weights as given, without dividing by their
                    // total. For example, with vb1 position (2, 0, 0) at range1 0.5 and no vb2 the
                    // result is (1, 0, 0); adding vb2 position (0, 4, 0) at range2 0.25 gives (1,
                    // 1, 0).
                    Vector3 position = vb1[i].Position * range1;
                    if (vb2 != null)
                    {
                        position += vb2[i].Position * range2;
                    }
                    // The result replaces the earlier position of that vertex in setVB; nothing
                    // from the previous value is kept.
                    setVB[i].Position = position;

                    // Unlike the position, the normal starts from vb1 unscaled, so range1 does not
                    // affect it; with vb2 null the normal is simply vb1's.
                    Vector3 normal = vb1[i].Normal;
                    if (vb2 != null)
                    {
                        // This is a linear interpolation from the vb1 normal toward the vb2 normal
                        // by range2: at 0.25 the result is 0.75 of the first plus 0.25 of the
                        // second, at 0 it stays the first and at 1 it becomes the second. The
                        // result is not renormalised, so between the two ends it can be shorter
                        // than unit length.
                        normal += (vb2[i].Normal - normal) * range2;
                    }
                    setVB[i].Normal = normal;
                }
            }
        }

        /// <summary>
        /// Loads the fixed default weights into one tag's morphing data. mode of -1 writes every
        /// row; any other value writes only that row and must be a valid row index of
        /// ModelParts.targetModel, or the array access throws.
        /// </summary>
        public static void InitializeTag(UC_Tag tag, int mode = -1)
        {
            // The table is jagged and shaped exactly like ModelParts.targetModel, so any slot the
            // code below does not set stays 0 and is still written in the all-rows loop.
            float[][] targetSetData = new float[ModelParts.targetModel.Length][];
            for (int i = 0; i < ModelParts.targetModel.Length; i++)
            {
                targetSetData[i] = new float[ModelParts.targetModel[i].Length];
            }

            // The hard-coded writes require targetModel to have at least five rows holding at
            // least 26, 24, 22, 16 and 17 entries; a shorter row throws IndexOutOfRangeException
            // here. In the face row only columns 0, 3, 4, 5, 7, 9, 13 and 23 are nonzero, so for
            // example F_base reads back as 4.5 after a reset.
            targetSetData[0][0] = 4.5f;
            targetSetData[0][1] = 0f;
            targetSetData[0][2] = 0f;
            targetSetData[0][3] = 3f;
            targetSetData[0][4] = 3.5f;
            targetSetData[0][5] = 6f;
            targetSetData[0][6] = 0f;
            targetSetData[0][7] = 2.5f;
            targetSetData[0][8] = 0f;
            targetSetData[0][9] = 1f;
            targetSetData[0][10] = 0f;
            targetSetData[0][11] = 0f;
            targetSetData[0][12] = 0f;
            targetSetData[0][13] = 2f;
            targetSetData[0][14] = 0f;
            targetSetData[0][15] = 0f;
            targetSetData[0][16] = 0f;
            targetSetData[0][17] = 0f;
            targetSetData[0][18] = 0f;
            targetSetData[0][19] = 0f;
            targetSetData[0][20] = 0f;
            targetSetData[0][21] = 0f;
            targetSetData[0][22] = 0f;
            targetSetData[0][23] = 2f;
            targetSetData[0][24] = 0f;
            targetSetData[0][25] = 0f;

            // Chest defaults: only Zundo (column 2, value 5) and Male (column 3, value 0.5) are
            // nonzero.
            targetSetData[1][0] = 0f;
            targetSetData[1][1] = 0f;
            targetSetData[1][2] = 5f;
            targetSetData[1][3] = 0.5f;
            targetSetData[1][4] = 0f;
            targetSetData[1][5] = 0f;
            targetSetData[1][6] = 0f;
            targetSetData[1][7] = 0f;
            targetSetData[1][8] = 0f;
            targetSetData[1][9] = 0f;
            targetSetData[1][10] = 0f;
            targetSetData[1][11] = 0f;
            targetSetData[1][12] = 0f;
            targetSetData[1][13] = 0f;
            targetSetData[1][14] = 0f;
            targetSetData[1][15] = 0f;
            targetSetData[1][16] = 0f;
            targetSetData[1][17] = 0f;
            targetSetData[1][18] = 0f;
            targetSetData[1][19] = 0f;
            targetSetData[1][20] = 0f;
            targetSetData[1][21] = 0f;
            targetSetData[1][22] = 0f;
            targetSetData[1][23] = 0f;

            // Stomach defaults: AnimeFemale 4, Zundo 3, AnimeMale1 1.5 and Bust2 2 are the only
            // nonzero columns.
            targetSetData[2][0] = 4f;
            targetSetData[2][1] = 0f;
            targetSetData[2][2] = 3f;
            targetSetData[2][3] = 0f;
            targetSetData[2][4] = 0f;
            targetSetData[2][5] = 0f;
            targetSetData[2][6] = 1.5f;
            targetSetData[2][7] = 0f;
            targetSetData[2][8] = 0f;
            targetSetData[2][9] = 0f;
            targetSetData[2][10] = 0f;
            targetSetData[2][11] = 0f;
            targetSetData[2][12] = 0f;
            targetSetData[2][13] = 0f;
            targetSetData[2][14] = 0f;
            targetSetData[2][15] = 0f;
            targetSetData[2][16] = 0f;
            targetSetData[2][17] = 0f;
            targetSetData[2][18] = 0f;
            targetSetData[2][19] = 0f;
            targetSetData[2][20] = 2f;
            targetSetData[2][21] = 0f;

            // Arm defaults: AnimeFemale 5, Female 1 and Orc 0.5; the row is filled up to column
            // 15, matching the arm properties.
            targetSetData[3][0] = 5f;
            targetSetData[3][1] = 0f;
            targetSetData[3][2] = 0f;
            targetSetData[3][3] = 0f;
            targetSetData[3][4] = 1f;
            targetSetData[3][5] = 0f;
            targetSetData[3][6] = 0f;
            targetSetData[3][7] = 0f;
            targetSetData[3][8] = 0f;
            targetSetData[3][9] = 0.5f;
            targetSetData[3][10] = 0f;
            targetSetData[3][11] = 0f;
            targetSetData[3][12] = 0f;
            targetSetData[3][13] = 0f;
            targetSetData[3][14] = 0f;
            targetSetData[3][15] = 0f;

            // Leg defaults fill columns 0 to 16, including Figure2 at column 16, which has no arm
            // counterpart above.
            targetSetData[4][0] = 5f;
            targetSetData[4][1] = 0f;
            targetSetData[4][2] = 0f;
            targetSetData[4][3] = 0f;
            targetSetData[4][4] = 1.5f;
            targetSetData[4][5] = 0f;
            targetSetData[4][6] = 0f;
            targetSetData[4][7] = 0f;
            targetSetData[4][8] = 1f;
            targetSetData[4][9] = 1f;
            targetSetData[4][10] = 0f;
            targetSetData[4][11] = 0f;
            targetSetData[4][12] = 0f;
            targetSetData[4][13] = 1f;
            targetSetData[4][14] = 0f;
            targetSetData[4][15] = 1f;
            targetSetData[4][16] = 0f;

            // The as-cast leaves data null when the tag's data is not MorphingTagData; callers
            // pick tags by their MORPHING type first so that the cast matches.
            MorphingTagData data = AllData.GetData(tag.DataKey) as MorphingTagData;
            // The per-slot calls below carry only indices and a value, not a data object or field
            // name, so they come after this call, which is the one given both the target data and
            // "_morphingData".
            AllData.SpeedSettingListReady(data, "_morphingData");

            // Even when one row is requested the whole default table has already been built, so
            // the row chosen is read from the same values as a full reset.
            if (mode == -1)
            {
                for (int i = 0; i < ModelParts.targetModel.Length; i++)
                {
                    for (int j = 0; j < ModelParts.targetModel[i].Length; j++)
                    {
                        // Every slot of targetModel is written, including ones no property
                        // exposes, such as (3, 16), which receive 0.
                        AllData.SpeedSettingList<Single>(i, j, targetSetData[i][j]);
                    }
                }
            }
            else
            {
                // Only columns of the chosen row are touched; the other rows keep their current
                // weights, so a reset of row 4 leaves face, chest, stomach and arm as they were.
                for (int j = 0; j < ModelParts.targetModel[mode].Length; j++)
                {
                    AllData.SpeedSettingList<Single>(mode, j, targetSetData[mode][j]);
                }
            }
        }

        /// <summary>
        /// Resets every selected morphing tag under any object node, whether or not the node itself
        /// is selected, then refreshes the property windows once. mode is passed through to
        /// InitializeTag unchanged, so -1 resets all rows and a row index resets just that row.
        /// </summary>
        public static void Reset(int mode = -1)
        {
            // The foreach casts each child to UC_ObjectListNode and each tag child to UC_Tag, so
            // every child in those panels must be of that type or the loop throws
            // InvalidCastException.
            foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in objNode.TagPanel.Children)
                {
                    // Selection is checked on the tag only; a selected morphing tag under an
                    // unselected model is still reset.
                    if (tag.IsSelected)
                    {
                        Data data = AllData.GetData(tag.DataKey);
                        // The type is read from the stored data rather than from the tag, and only
                        // MORPHING data goes on to InitializeTag, whose as-cast relies on this
                        // check.
                        if (data.BaseDataType == PropertyWindowType.MORPHING)
                        {
                            // Each matching tag is reset in turn, so with several selected, all of
                            // them receive the same defaults.
                            InitializeTag(tag, mode);
                        }
                    }
                }
            }
            // The refresh happens once after the loop, not per tag, so windows see the final state
            // of all reset tags together; it runs even when no tag matched.
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        /// <summary>全表情データをクリップボードにコピー</summary>
        public static void ResetData_to_Clipboard()
        {
            // Stays null unless a selected MODEL node has a selected MORPHING tag, which the guard
            // below uses to skip the clipboard entirely.
            MorphingTagData data = null;
            foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
            {
                // Here both the model node and the tag must be selected and their types are read
                // from the list controls, unlike Reset, which looks only at tags and at the stored
                // data type.
                if (objNode.type == PropertyWindowType.MODEL && objNode.IsSelected == true)
                {
                    foreach (UC_Tag tag in objNode.TagPanel.Children)
                    {
                        if (tag.type == PropertyWindowType.MORPHING && tag.IsSelected == true)
                        {
                            data = AllData.GetData(tag.DataKey) as MorphingTagData;
                            // The break leaves only the tag loop, so within one node the first
                            // selected morphing tag wins, but the node loop keeps going and a
                            // later selected model with a selected morphing tag replaces data.
                            break;
                        }
                    }
                }
            }

            // With nothing found the method returns before building text, so the clipboard keeps
            // its previous contents.
            if (data == null)
            {
                return;
            }

            // The text walks every slot in targetModel row by row, so its line count equals the
            // total number of slots, exposed or not.
            String str = "";
            for (int i = 0; i < ModelParts.targetModel.Length; i++)
            {
                for (int j = 0; j < ModelParts.targetModel[i].Length; j++)
                {
                    // Each line is written as a C# array assignment, for example
                    // "setMorphing[1][2] = 5;" followed by CR LF, which lets the dump be pasted
                    // back as source; the value is converted by string concatenation, so its text
                    // follows the current culture.
                    str += "setMorphing[" + i + "][" + j + "] = " + data.GetMorphingData(i, j) + ";\r\n";
                }
            }

            // This uses the WPF clipboard, which must be called from an STA thread such as the UI
            // thread, and it replaces whatever the clipboard held.
            System.Windows.Clipboard.SetDataObject(str);
        }
    }
}
