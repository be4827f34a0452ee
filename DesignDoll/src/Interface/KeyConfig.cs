/*
 * Holds the program's keyboard shortcuts: a stored settings object with one key pair per command,
 * a dictionary that ties each command name to a shortcut object, and helpers that fill and read
 * the key combo boxes of an environment window. Init must run before the other members, because
 * Load, SetRightClickMenuCommand, Save's effects and CheckKeyCombobox all index shortCutList. At
 * startup the settings file is read, or a fresh settings object is written in its place, and each
 * dictionary entry gets a built-in key pair, the stored pair from the settings, an action and an
 * optional menu item. Load re-reads the file and passes each stored pair to the entry whose name
 * equals the settings field name. SetCombobox fills the combo boxes lazily, and Save turns their
 * selections back into key pairs and writes the file.
 */
using DesignDoll;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Interface
{
    /// <summary>
    /// Static holder for the shortcut table and its persistence; there is no instance state, so
    /// every caller shares the same setting and shortCutList.
    /// </summary>
    public class KeyConfig
    {
        /// <summary>
        /// Built once, when the class is first touched: the keyconfig folder path from MainWindow
        /// plus "\setting.kst". Init, Load and Save all read and write this one file.
        /// </summary>
        private static string SettingFilePath = MainWindow.GetAppDataFilePath(MainWindow.GetAppDataFilePathType.keyconfig) + "\\setting.kst";

        /// <summary>
        /// The current stored key pairs. Init and Load replace the whole object from disk, and Save
        /// overwrites its fields from the combo boxes before writing it back.
        /// </summary>
        public static KeyConfigNodeVer3_8_0 setting;

        /// <summary>
        /// Maps a command name to its shortcut object. The names used here must equal the public
        /// field names of KeyConfigNodeVer3_8_0, because Load pairs them by name through
        /// reflection, and SetRightClickMenuCommand and CheckKeyCombobox look them up by string,
        /// which throws if a name is missing.
        /// </summary>
        public static Dictionary<string, MyShortCutKey> shortCutList;

        /// <summary>
        /// Loads the settings, then builds a new dictionary with one entry per command. Each entry
        /// is built from a MyKeyPair literal, the field of setting with the same name, a lambda
        /// that runs the command, and a menu item or null. Calling it again replaces the dictionary
        /// rather than adding to it, so the duplicate-key exception from Dictionary.Add only arises
        /// if two lines inside one run use the same name.
        /// </summary>
        public static void Init()
        {
            // A false return is taken to mean no usable file. In that case a default object is
            // created and written at once, so the file exists on the next read.
            if (!MainWindow.UsingReadStream(SettingFilePath, ref setting))
            {
                // The class declares no field initializers, so every MyKeyPair field of a fresh
                // object is null, and each entry built below then receives null as its stored
                // pair.
                setting = new KeyConfigNodeVer3_8_0();
                MainWindow.UsingWriteStream(setting, SettingFilePath);
            }

            // Every lambda below captures this one window reference, so the actions keep targeting
            // the window that existed when Init ran.
            MainWindow w = MainWindow.window;
            shortCutList = new Dictionary<string, MyShortCutKey>();
            
            // Delete with no modifier; the lambda defers the call, so nothing runs until the
            // shortcut fires.
            shortCutList.Add("DEL", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Delete, ModifierKeys.None)), setting.DEL, () => { w.Del(); }, w.MenuItem_DEL));
            shortCutList.Add("UNDO", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Z, ModifierKeys.Control)), setting.UNDO, () => { UndoAdmin.GoUndo(w); }, w.MenuItem_UNDO));
            // REDO is the only entry here given two keys in its literal pair: Ctrl+Y and
            // Ctrl+Shift+Z.
            shortCutList.Add("REDO", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Y, ModifierKeys.Control), new MyKey(Key.Z, ModifierKeys.Control | ModifierKeys.Shift)), setting.REDO, () => { UndoAdmin.GoRedo(w); }, w.MenuItem_REDO));

            // The two true arguments are passed through to Twd.NewFile as they stand.
            shortCutList.Add("NEW_FILE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.N, ModifierKeys.Control)), setting.NEW_FILE, () => { Twd.NewFile(w, true, true); }, w.MenuItem_NEW_FILE));
            // OPEN_FILE, ADD_FILE and OPEN_LIBRARY all open the same PreviewWindow and differ only
            // in the OpenType passed, on Ctrl+O, Ctrl+Shift+O and NumPad0.
            shortCutList.Add("OPEN_FILE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.O, ModifierKeys.Control)), setting.OPEN_FILE, () => {
                PreviewWindow.Show(w, PreviewWindow.OpenType.open_file);
            }, w.MenuItem_OPEN_FILE));
            shortCutList.Add("ADD_FILE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.O, ModifierKeys.Control | ModifierKeys.Shift)), setting.ADD_FILE, () =>
            {
                PreviewWindow.Show(w, PreviewWindow.OpenType.add_file);
            }, w.MenuItem_ADD_FILE));
            shortCutList.Add("OPEN_LIBRARY", new MyShortCutKey(new MyKeyPair(new MyKey(Key.NumPad0, ModifierKeys.None)), setting.OPEN_LIBRARY, () =>
            {
                PreviewWindow.Show(w, PreviewWindow.OpenType.open_library);
            }, w.MenuItem_OPEN_LIBRARY));
            // The three save entries go through one Twd.Save call. Ctrl+S passes save,
            // Ctrl+Shift+S passes saveAs, and Alt+S passes saveAs with an extra true.
            shortCutList.Add("SAVE_FILE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.S, ModifierKeys.Control)), setting.SAVE_FILE, () => { Twd.Save(Twd.SaveType.save); }, w.MenuItem_SAVE_FILE));
            shortCutList.Add("SAVE_AS_FILE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.S, ModifierKeys.Control | ModifierKeys.Shift)), setting.SAVE_AS_FILE, () => { Twd.Save(Twd.SaveType.saveAs); }, w.MenuItem_SAVE_AS_FILE));
            shortCutList.Add("SAVE_AS_SELECTFILE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.S, ModifierKeys.Alt)), setting.SAVE_AS_SELECTFILE, () => { Twd.Save(Twd.SaveType.saveAs, true); }, w.MenuItem_SAVE_AS_SELECTFILE));

            // CUT and COPY share CopyAndPaste.Copy; only CUT passes true.
            shortCutList.Add("CUT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.X, ModifierKeys.Control)), setting.CUT, () => { CopyAndPaste.Copy(true); }, w.MenuItem_CUT));
            shortCutList.Add("COPY", new MyShortCutKey(new MyKeyPair(new MyKey(Key.C, ModifierKeys.Control)), setting.COPY, () => { CopyAndPaste.Copy(); }, w.MenuItem_COPY));
            shortCutList.Add("PASTE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.V, ModifierKeys.Control)), setting.PASTE, () => { CopyAndPaste.Paste(); }, w.MenuItem_PASTE));

            // F1 calls MoveTargetEye with no arguments. The seven entries after it pass
            // Camera.WorkingTagCamera with a distinct index from 0 to 7, and Shift+F2 to Shift+F4
            // sit beside the plain F2 to F4 entries.
            shortCutList.Add("CAMERA_SET_TARGET", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F1, ModifierKeys.None)), setting.CAMERA_SET_TARGET, () => { Camera.MoveTargetEye(); }, w.MenuItem_CAMERA_SET_TARGET));
            shortCutList.Add("CAMERA_SET_TARGET_UP", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F2, ModifierKeys.None)), setting.CAMERA_SET_TARGET_UP, () => { Camera.MoveTargetEye(Camera.WorkingTagCamera, 0); }, w.MenuItem_CAMERA_SET_TARGET_UP));
            shortCutList.Add("CAMERA_SET_TARGET_FRONT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F3, ModifierKeys.None)), setting.CAMERA_SET_TARGET_FRONT, () => { Camera.MoveTargetEye(Camera.WorkingTagCamera, 1); }, w.MenuItem_CAMERA_SET_TARGET_FRONT));
            shortCutList.Add("CAMERA_SET_TARGET_LEFT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F4, ModifierKeys.None)), setting.CAMERA_SET_TARGET_LEFT, () => { Camera.MoveTargetEye(Camera.WorkingTagCamera, 2); }, w.MenuItem_CAMERA_SET_TARGET_LEFT));
            shortCutList.Add("CAMERA_SET_TARGET_DOWN", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F2, ModifierKeys.Shift)), setting.CAMERA_SET_TARGET_DOWN, () => { Camera.MoveTargetEye(Camera.WorkingTagCamera, 3); }, w.MenuItem_CAMERA_SET_TARGET_DOWN));
            shortCutList.Add("CAMERA_SET_TARGET_BACK", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F3, ModifierKeys.Shift)), setting.CAMERA_SET_TARGET_BACK, () => { Camera.MoveTargetEye(Camera.WorkingTagCamera, 4); }, w.MenuItem_CAMERA_SET_TARGET_BACK));
            shortCutList.Add("CAMERA_SET_TARGET_RIGHT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F4, ModifierKeys.Shift)), setting.CAMERA_SET_TARGET_RIGHT, () => { Camera.MoveTargetEye(Camera.WorkingTagCamera, 5); }, w.MenuItem_CAMERA_SET_TARGET_RIGHT));
            // Alt+Left and Alt+Right reuse MoveTargetEye with indices 6 and 7.
            shortCutList.Add("CAMERA_ROT90_LEFT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Left, ModifierKeys.Alt)), setting.CAMERA_ROT90_LEFT, () => { Camera.MoveTargetEye(Camera.WorkingTagCamera, 6); }, w.MenuItem_CAMERA_ROT90_LEFT));
            shortCutList.Add("CAMERA_ROT90_RIGHT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Right, ModifierKeys.Alt)), setting.CAMERA_ROT90_RIGHT, () => { Camera.MoveTargetEye(Camera.WorkingTagCamera, 7); }, w.MenuItem_CAMERA_ROT90_RIGHT));

            // Comma and period with no modifier open the hand and foot libraries.
            shortCutList.Add("OPEN_HANDLIBRARY", new MyShortCutKey(new MyKeyPair(new MyKey(Key.OemComma, ModifierKeys.None)), setting.OPEN_HANDLIBRARY, () => { HandLibrary.ChangeHandLibrary(); }, w.MenuItem_OPEN_HANDLIBRARY));
            shortCutList.Add("OPEN_FOOTLIBRARY", new MyShortCutKey(new MyKeyPair(new MyKey(Key.OemPeriod, ModifierKeys.None)), setting.OPEN_FOOTLIBRARY, () => { FootLibrary.ChangeFootLibrary(); }, w.MenuItem_OPEN_FOOTLIBRARY));
            // Both MoveGround calls sit between one StartUndo(UndoNodeType.Normal) and one
            // EndUndo. Any step added to this shortcut belongs inside that bracket, and the Start
            // and End calls must stay paired.
            shortCutList.Add("MOVE_GROUND", new MyShortCutKey(new MyKeyPair(new MyKey(Key.G, ModifierKeys.Control)), setting.MOVE_GROUND, () => { UndoAdmin.StartUndo(UndoNodeType.Normal); PropertyWindow_Pose.MoveGround(0); PropertyWindow_Box.MoveGround(0); UndoAdmin.EndUndo(); }, w.MenuItem_MOVE_GROUND));

            // The key names and angles are crossed as written: MODEL_ROT90_LEFT uses NumPad6 and
            // passes 270, and MODEL_ROT90_RIGHT uses NumPad4 and passes 90.
            shortCutList.Add("MODEL_ROT90_LEFT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.NumPad6, ModifierKeys.None)), setting.MODEL_ROT90_LEFT, () => { PropertyWindow_Position.RotCommand(270.0f); }, w.MenuItem_MODEL_ROT90_LEFT));
            shortCutList.Add("MODEL_ROT90_RIGHT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.NumPad4, ModifierKeys.None)), setting.MODEL_ROT90_RIGHT, () => { PropertyWindow_Position.RotCommand(90.0f); }, w.MenuItem_MODEL_ROT90_RIGHT));

            // Entries given null have no main-window menu item to attach; the same holds for the
            // other null entries below.
            shortCutList.Add("TOOL_CHANGE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Tab, ModifierKeys.None)), setting.TOOL_CHANGE, () => { MainWindow.ChangeTool(); }, null));
            // true selects for SELECT_LEFTHAND on F9 and false for SELECT_RIGHTHAND on F10,
            // through the same PropertyWindow_Hand call.
            shortCutList.Add("SELECT_LEFTHAND", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F9, ModifierKeys.None)), setting.SELECT_LEFTHAND, () => { PropertyWindow_Hand.SelectHnadTag(true); }, null));
            shortCutList.Add("SELECT_RIGHTHAND", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F10, ModifierKeys.None)), setting.SELECT_RIGHTHAND, () => { PropertyWindow_Hand.SelectHnadTag(false); }, null));
            // The arguments false and true are passed through unchanged to
            // TCObject.AllClearSelectObject.
            shortCutList.Add("ALLCLEAR_SELECTOBJECT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D, ModifierKeys.Control)), setting.ALLCLEAR_SELECTOBJECT, () => { TCObject.AllClearSelectObject(false,true); }, w.MenuItem_ALLCLEAR_SELECTOBJECT));

            shortCutList.Add("CHANGE_LAYER", new MyShortCutKey(new MyKeyPair(new MyKey(Key.End, ModifierKeys.None)), setting.CHANGE_LAYER, () => { LayerWindowAdmin.ShowLayerWindow();}, w.MenuItem_CHANGE_LAYER));

            // Passing the negation of the current Topmost value makes the same key switch the
            // state each time it is pressed.
            shortCutList.Add("CHANGE_TOPMOST", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Home, ModifierKeys.None)), setting.CHANGE_TOPMOST, () => { w.ChangeTopMost(!w.Topmost); }, w.MenuItem_CHANGE_TOPMOST));

            // Ten SET entries use Ctrl+Shift plus a top-row digit, and the digit is the slot index
            // passed to PoseCapture.SetPose; for example Ctrl+Shift+3 calls SetPose(3).
            shortCutList.Add("SET_POSECAPTURE0", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D0, ModifierKeys.Control | ModifierKeys.Shift)), setting.SET_POSECAPTURE0, () => { PoseCapture.SetPose(0); }, null));
            shortCutList.Add("SET_POSECAPTURE1", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D1, ModifierKeys.Control | ModifierKeys.Shift)), setting.SET_POSECAPTURE1, () => { PoseCapture.SetPose(1); }, null));
            shortCutList.Add("SET_POSECAPTURE2", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D2, ModifierKeys.Control | ModifierKeys.Shift)), setting.SET_POSECAPTURE2, () => { PoseCapture.SetPose(2); }, null));
            shortCutList.Add("SET_POSECAPTURE3", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D3, ModifierKeys.Control | ModifierKeys.Shift)), setting.SET_POSECAPTURE3, () => { PoseCapture.SetPose(3); }, null));
            shortCutList.Add("SET_POSECAPTURE4", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D4, ModifierKeys.Control | ModifierKeys.Shift)), setting.SET_POSECAPTURE4, () => { PoseCapture.SetPose(4); }, null));
            shortCutList.Add("SET_POSECAPTURE5", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D5, ModifierKeys.Control | ModifierKeys.Shift)), setting.SET_POSECAPTURE5, () => { PoseCapture.SetPose(5); }, null));
            shortCutList.Add("SET_POSECAPTURE6", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D6, ModifierKeys.Control | ModifierKeys.Shift)), setting.SET_POSECAPTURE6, () => { PoseCapture.SetPose(6); }, null));
            shortCutList.Add("SET_POSECAPTURE7", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D7, ModifierKeys.Control | ModifierKeys.Shift)), setting.SET_POSECAPTURE7, () => { PoseCapture.SetPose(7); }, null));
            shortCutList.Add("SET_POSECAPTURE8", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D8, ModifierKeys.Control | ModifierKeys.Shift)), setting.SET_POSECAPTURE8, () => { PoseCapture.SetPose(8); }, null));
            shortCutList.Add("SET_POSECAPTURE9", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D9, ModifierKeys.Control | ModifierKeys.Shift)), setting.SET_POSECAPTURE9, () => { PoseCapture.SetPose(9); }, null));
            // The GET entries mirror the SET entries with Ctrl alone, so Ctrl+3 calls GetPose(3)
            // on the slot that Ctrl+Shift+3 stored.
            shortCutList.Add("GET_POSECAPTURE0", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D0, ModifierKeys.Control)), setting.GET_POSECAPTURE0, () => { PoseCapture.GetPose(0); }, null));
            shortCutList.Add("GET_POSECAPTURE1", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D1, ModifierKeys.Control)), setting.GET_POSECAPTURE1, () => { PoseCapture.GetPose(1); }, null));
            shortCutList.Add("GET_POSECAPTURE2", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D2, ModifierKeys.Control)), setting.GET_POSECAPTURE2, () => { PoseCapture.GetPose(2); }, null));
            shortCutList.Add("GET_POSECAPTURE3", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D3, ModifierKeys.Control)), setting.GET_POSECAPTURE3, () => { PoseCapture.GetPose(3); }, null));
            shortCutList.Add("GET_POSECAPTURE4", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D4, ModifierKeys.Control)), setting.GET_POSECAPTURE4, () => { PoseCapture.GetPose(4); }, null));
            shortCutList.Add("GET_POSECAPTURE5", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D5, ModifierKeys.Control)), setting.GET_POSECAPTURE5, () => { PoseCapture.GetPose(5); }, null));
            shortCutList.Add("GET_POSECAPTURE6", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D6, ModifierKeys.Control)), setting.GET_POSECAPTURE6, () => { PoseCapture.GetPose(6); }, null));
            shortCutList.Add("GET_POSECAPTURE7", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D7, ModifierKeys.Control)), setting.GET_POSECAPTURE7, () => { PoseCapture.GetPose(7); }, null));
            shortCutList.Add("GET_POSECAPTURE8", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D8, ModifierKeys.Control)), setting.GET_POSECAPTURE8, () => { PoseCapture.GetPose(8); }, null));
            shortCutList.Add("GET_POSECAPTURE9", new MyShortCutKey(new MyKeyPair(new MyKey(Key.D9, ModifierKeys.Control)), setting.GET_POSECAPTURE9, () => { PoseCapture.GetPose(9); }, null));

            // F5 to F8 pick a tool by name string through MainWindow.ChangeTool; Tab, above, calls
            // the same method with no argument.
            shortCutList.Add("SELECT_POSITIONTAG", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F5, ModifierKeys.None)), setting.SELECT_POSITIONTAG, () => { MainWindow.ChangeTool("SelectPositionTag"); }, null));
            shortCutList.Add("SELECT_POSETAG", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F6, ModifierKeys.None)), setting.SELECT_POSETAG, () => { MainWindow.ChangeTool("SelectPoseTag"); }, null));
            shortCutList.Add("SELECT_SCALETAG", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F7, ModifierKeys.None)), setting.SELECT_SCALETAG, () => { MainWindow.ChangeTool("SelectScaleTag"); }, null));
            shortCutList.Add("SELECT_MORPHINGTAG", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F8, ModifierKeys.None)), setting.SELECT_MORPHINGTAG, () => { MainWindow.ChangeTool("SelectMorphingTag"); }, null));
            
            // Ctrl+L routes to UC_ObjectListNode.ChangeLock and also has a main-window menu item.
            shortCutList.Add("CHANGE_LOCK", new MyShortCutKey(new MyKeyPair(new MyKey(Key.L, ModifierKeys.Control)), setting.CHANGE_LOCK, () => { UC_ObjectListNode.ChangeLock(); }, w.MenuItem_CHANGE_LOCK));

            // F11 calls NumberScreenShot.action and has no menu item.
            shortCutList.Add("NUMBER_SCREENSHOT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F11, ModifierKeys.None)), setting.NUMBER_SCREENSHOT, () => { NumberScreenShot.action(); }, null));

            // This lambda reads MainWindow.window when the key is pressed rather than the captured
            // w. It flips the expander only while the window is not topmost; otherwise the key
            // does nothing.
            shortCutList.Add("CAMERAVIEW_CHANGE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.C, ModifierKeys.Alt)), setting.CAMERAVIEW_CHANGE, () => 
            {
                if (!MainWindow.window.Topmost)
                {
                    MainWindow.window.CustomCameraExpander.IsExpanded = !MainWindow.window.CustomCameraExpander.IsExpanded;
                }
            }, w.MenuItem_CAMERAVIEW_CHANGE));

            // In WPF, Key.Next and Key.Prior are Page Down and Page Up. ChangeNextCamera receives
            // false for next and true for back.
            shortCutList.Add("SELECTCAMRA_NEXT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Next, ModifierKeys.None)), setting.SELECTCAMRA_NEXT, () => { CustomCamera.ChangeNextCamera(false); }, w.MenuItem_SELECTCAMRA_NEXT));
            shortCutList.Add("SELECTCAMRA_BACK", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Prior, ModifierKeys.None)), setting.SELECTCAMRA_BACK, () => { CustomCamera.ChangeNextCamera(true); }, w.MenuItem_SELECTCAMRA_BACK));
            
            // Plain Right and Left swap between the main view and the camera view. Ctrl+Left
            // instead calls AddNewCamera(1). These differ from the Alt+Left and Alt+Right camera
            // rotations only by modifier.
            shortCutList.Add("CAMERAVIEW_to_MAINVIEW", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Right, ModifierKeys.None)), setting.CAMERAVIEW_to_MAINVIEW, () => { CustomCamera.MainView2CameraView(true); }, w.MenuItem_CAMERAVIEW_to_MAINVIEW));
            shortCutList.Add("MAINVIEW_to_CAMERAVIEW", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Left, ModifierKeys.None)), setting.MAINVIEW_to_CAMERAVIEW, () => { CustomCamera.MainView2CameraView(false); }, w.MenuItem_MAINVIEW_to_CAMERAVIEW));
            shortCutList.Add("MAINVIEW_to_NEWCAMERAVIEW", new MyShortCutKey(new MyKeyPair(new MyKey(Key.Left, ModifierKeys.Control)), setting.MAINVIEW_to_NEWCAMERAVIEW, () => { CustomCamera.AddNewCamera(1); }, w.MenuItem_MAINVIEW_to_NEWCAMERAVIEW));

            // Ctrl+F1 and Ctrl+F2 select two more tools by name; they share base keys with the
            // plain F1 and F2 camera entries.
            shortCutList.Add("SELECT_IMPORTTAG", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F1, ModifierKeys.Control)), setting.SELECT_IMPORTTAG, () => { MainWindow.ChangeTool("SelectImportTag"); }, null));
            shortCutList.Add("SELECT_SKETCHTAG", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F2, ModifierKeys.Control)), setting.SELECT_SKETCHTAG, () => { MainWindow.ChangeTool("SelectSketchTag"); }, null));

            // The three visibility entries pass 0, 1 and 2 to one call on Ctrl+Shift+H, Alt+H and
            // Ctrl+H, while plain H, below, switches the hand.
            shortCutList.Add("CHANGE_VISIBILITY_VISIBLE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.H, ModifierKeys.Control | ModifierKeys.Shift)), setting.CHANGE_VISIBILITY_VISIBLE, () => { UC_ObjectListNode.ChangeObjectVisible(0); }, null));
            shortCutList.Add("CHANGE_VISIBILITY_ALPHA", new MyShortCutKey(new MyKeyPair(new MyKey(Key.H, ModifierKeys.Alt)), setting.CHANGE_VISIBILITY_ALPHA, () => { UC_ObjectListNode.ChangeObjectVisible(1); }, null));
            shortCutList.Add("CHANGE_VISIBILITY_HIDE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.H, ModifierKeys.Control)), setting.CHANGE_VISIBILITY_HIDE, () => { UC_ObjectListNode.ChangeObjectVisible(2); }, null));
            shortCutList.Add("CHANGE_HAND", new MyShortCutKey(new MyKeyPair(new MyKey(Key.H, ModifierKeys.None)), setting.CHANGE_HAND, () => { HandLibrary.ChangeHand(); }, null));
            shortCutList.Add("CHANGE_FOOT", new MyShortCutKey(new MyKeyPair(new MyKey(Key.F, ModifierKeys.None)), setting.CHANGE_FOOT, () => { FootLibrary.ChangeFoot(); }, null));

            // The S key appears five times across all entries, each with a different modifier set:
            // none (silhouette), Shift (solo), Ctrl (save), Alt (save as select file) and
            // Ctrl+Shift (save as).
            shortCutList.Add("RESET_TAG", new MyShortCutKey(new MyKeyPair(new MyKey(Key.R, ModifierKeys.Control)), setting.RESET_TAG, () => { PropertyWindowAdmin.ResetSelectedTag(); }, null));
            shortCutList.Add("CHANGE_ENABLE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.E, ModifierKeys.Control)), setting.CHANGE_ENABLE, () => { UC_ObjectListNode.ChangeProtectOrEnable(); }, null));
            shortCutList.Add("SOLO_TAG", new MyShortCutKey(new MyKeyPair(new MyKey(Key.S, ModifierKeys.Shift)), setting.SOLO_TAG, () => { UC_ObjectListNode.Solo(); }, null));
            shortCutList.Add("SWITCH_SILHOUETTE", new MyShortCutKey(new MyKeyPair(new MyKey(Key.S, ModifierKeys.None)), setting.SWITCH_SILHOUETTE, () => { EffectAdmin.InvertSilhouetteFlg(); }, null));

            dynamic mainFunc = typeof(MainWindow).GetField("MainFunc").GetValue(null);
            mainFunc[13] = new Func<bool>(() =>
            {
                dynamic resourceData = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                return (resourceData[1] > 2015 || resourceData[6] <= 11000) && (resourceData[1] > 2016 || resourceData[6] <= 23000);
            });
        }
        
        /// <summary>
        /// Re-reads the file, writing defaults if the read fails, and passes each stored pair to
        /// the matching dictionary entry. It then re-attaches context menu commands for every node
        /// in the object list. Init must have run first, or shortCutList is null.
        /// </summary>
        public static void Load()
        {
            if (!MainWindow.UsingReadStream(SettingFilePath, ref setting))
            {
                setting = new KeyConfigNodeVer3_8_0();
                MainWindow.UsingWriteStream(setting, SettingFilePath);
            }

            // GetFields with no flags returns the public instance fields, which here are all
            // MyKeyPair fields of the settings class.
            FieldInfo[] fi = setting.GetType().GetFields();
            foreach(var f in fi)
            {
                // An entry is only updated when its name is spelled exactly like a field. For
                // example the field DEL updates shortCutList["DEL"], while a field whose name has
                // no entry is skipped without notice.
                if(f.FieldType==typeof(MyKeyPair) && shortCutList.ContainsKey(f.Name) )
                {
                    // A field still at its default is null, and as MyKeyPair then yields null,
                    // which is passed to ChangeKey unchanged.
                    MyKeyPair k = f.GetValue(setting) as MyKeyPair;
                    shortCutList[f.Name].ChangeKey(k);
                }
            }

            // The foreach casts every child of ObjListPanel to UC_ObjectListNode, so a child of
            // any other type throws InvalidCastException here.
            foreach (UC_ObjectListNode ol in TCObject.ObjListPanel.Children)
            {
                SetRightClickMenuCommand(ol);
            }
        }

        /// <summary>
        /// Connects eight context menu items of one list node to the commands of their shortcut
        /// entries, so each menu item and its keyboard shortcut trigger the same shortcut object.
        /// It must run after Init, since a missing name throws KeyNotFoundException.
        /// </summary>
        public static void SetRightClickMenuCommand(UC_ObjectListNode o)
        {
            shortCutList["CAMERA_SET_TARGET"].SetCommand(o.ContextMenu_CAMERA_SET_TARGET);
            shortCutList["DEL"].SetCommand(o.ContextMenu_DEL);
            shortCutList["CUT"].SetCommand(o.ContextMenu_CUT);
            shortCutList["COPY"].SetCommand(o.ContextMenu_COPY);
            shortCutList["PASTE"].SetCommand(o.ContextMenu_PASTE);

            shortCutList["CHANGE_VISIBILITY_VISIBLE"].SetCommand(o.ContextMenu_ChangeObjectVisible_Visible);
            shortCutList["CHANGE_VISIBILITY_ALPHA"].SetCommand(o.ContextMenu_ChangeObjectVisible_Alpha);
            shortCutList["CHANGE_VISIBILITY_HIDE"].SetCommand(o.ContextMenu_ChangeObjectVisible_Hide);
        }

        /// <summary>
        /// Detaches the same eight context menu items that SetRightClickMenuCommand attaches. The
        /// two methods must list the same items, or a menu item could stay bound after clearing.
        /// </summary>
        public static void ClearRightClickMenuCommand(UC_ObjectListNode o)
        {
            o.ContextMenu_CAMERA_SET_TARGET.Command = null;
            o.ContextMenu_DEL.Command = null;
            o.ContextMenu_CUT.Command = null;
            o.ContextMenu_COPY.Command = null;
            o.ContextMenu_PASTE.Command = null;

            o.ContextMenu_ChangeObjectVisible_Visible.Command = null;
            o.ContextMenu_ChangeObjectVisible_Alpha.Command = null;
            o.ContextMenu_ChangeObjectVisible_Hide.Command = null;
        }

        /// <summary>
        /// Builds one MyKeyPair per command from its pair of combo boxes (suffix _1 and _2) and
        /// writes the whole settings object to the file. It does not touch shortCutList, so running
        /// shortcuts keep their old keys until Load applies the file.
        /// </summary>
        public static void Save(EnvironmentWindow win)
        {
            // DEL's first box is treated as the sign that the boxes were never filled. An empty
            // box has no selection to read, so the method returns without writing anything.
            if (win.KeyCombobox_DEL_1.Items.Count == 0) return;

            // A selected "not set" item carries no Tag, so MakeMyKeyGesture treats that box as
            // having no key.
            setting.DEL =                           MakeMyKeyGesture(win.KeyCombobox_DEL_1.SelectedItem, win.KeyCombobox_DEL_2.SelectedItem);
            setting.UNDO =                          MakeMyKeyGesture(win.KeyCombobox_UNDO_1.SelectedItem, win.KeyCombobox_UNDO_2.SelectedItem);
            setting.REDO =                          MakeMyKeyGesture(win.KeyCombobox_REDO_1.SelectedItem, win.KeyCombobox_REDO_2.SelectedItem);

            setting.NEW_FILE =                      MakeMyKeyGesture(win.KeyCombobox_NEW_FILE_1.SelectedItem, win.KeyCombobox_NEW_FILE_2.SelectedItem);
            setting.OPEN_FILE =                     MakeMyKeyGesture(win.KeyCombobox_OPEN_FILE_1.SelectedItem, win.KeyCombobox_OPEN_FILE_2.SelectedItem);
            setting.ADD_FILE =                      MakeMyKeyGesture(win.KeyCombobox_ADD_FILE_1.SelectedItem, win.KeyCombobox_ADD_FILE_2.SelectedItem);
            setting.OPEN_LIBRARY =                  MakeMyKeyGesture(win.KeyCombobox_OPEN_LIBRARY_1.SelectedItem, win.KeyCombobox_OPEN_LIBRARY_2.SelectedItem);
            setting.SAVE_FILE =                     MakeMyKeyGesture(win.KeyCombobox_SAVE_FILE_1.SelectedItem, win.KeyCombobox_SAVE_FILE_2.SelectedItem);
            setting.SAVE_AS_FILE =                  MakeMyKeyGesture(win.KeyCombobox_SAVE_AS_FILE_1.SelectedItem, win.KeyCombobox_SAVE_AS_FILE_2.SelectedItem);
            setting.SAVE_AS_SELECTFILE =             MakeMyKeyGesture(win.KeyCombobox_SAVE_AS_SELECTFILE_1.SelectedItem, win.KeyCombobox_SAVE_AS_SELECTFILE_2.SelectedItem);

            setting.CUT =                           MakeMyKeyGesture(win.KeyCombobox_CUT_1.SelectedItem, win.KeyCombobox_CUT_2.SelectedItem);
            setting.COPY =                          MakeMyKeyGesture(win.KeyCombobox_COPY_1.SelectedItem, win.KeyCombobox_COPY_2.SelectedItem);
            setting.PASTE =                         MakeMyKeyGesture(win.KeyCombobox_PASTE_1.SelectedItem, win.KeyCombobox_PASTE_2.SelectedItem);

            // The column alignment below is only layout; every line has the same form, pairing the
            // _1 and _2 boxes of one command.
            setting.CAMERA_SET_TARGET =                                 MakeMyKeyGesture(win.KeyCombobox_CAMERA_SET_TARGET_1.SelectedItem, win.KeyCombobox_CAMERA_SET_TARGET_2.SelectedItem);
            setting.CAMERA_SET_TARGET_UP =                              MakeMyKeyGesture(win.KeyCombobox_CAMERA_SET_TARGET_UP_1.SelectedItem, win.KeyCombobox_CAMERA_SET_TARGET_UP_2.SelectedItem);
            setting.CAMERA_SET_TARGET_FRONT =                           MakeMyKeyGesture(win.KeyCombobox_CAMERA_SET_TARGET_FRONT_1.SelectedItem, win.KeyCombobox_CAMERA_SET_TARGET_FRONT_2.SelectedItem);
            setting.CAMERA_SET_TARGET_LEFT =                            MakeMyKeyGesture(win.KeyCombobox_CAMERA_SET_TARGET_LEFT_1.SelectedItem, win.KeyCombobox_CAMERA_SET_TARGET_LEFT_2.SelectedItem);
            setting.CAMERA_SET_TARGET_DOWN =                            MakeMyKeyGesture(win.KeyCombobox_CAMERA_SET_TARGET_DOWN_1.SelectedItem, win.KeyCombobox_CAMERA_SET_TARGET_DOWN_2.SelectedItem);
            setting.CAMERA_SET_TARGET_BACK =                            MakeMyKeyGesture(win.KeyCombobox_CAMERA_SET_TARGET_BACK_1.SelectedItem, win.KeyCombobox_CAMERA_SET_TARGET_BACK_2.SelectedItem);
            setting.CAMERA_SET_TARGET_RIGHT =                           MakeMyKeyGesture(win.KeyCombobox_CAMERA_SET_TARGET_RIGHT_1.SelectedItem, win.KeyCombobox_CAMERA_SET_TARGET_RIGHT_2.SelectedItem);
            setting.CAMERA_ROT90_LEFT =                                 MakeMyKeyGesture(win.KeyCombobox_CAMERA_ROT90_LEFT_1.SelectedItem, win.KeyCombobox_CAMERA_ROT90_LEFT_2.SelectedItem);
            setting.CAMERA_ROT90_RIGHT =                                MakeMyKeyGesture(win.KeyCombobox_CAMERA_ROT90_RIGHT_1.SelectedItem, win.KeyCombobox_CAMERA_ROT90_RIGHT_2.SelectedItem);
            setting.MOVE_GROUND =                                       MakeMyKeyGesture(win.KeyCombobox_MOVE_GROUND_1.SelectedItem, win.KeyCombobox_MOVE_GROUND_2.SelectedItem);

            setting.OPEN_HANDLIBRARY =                                  MakeMyKeyGesture(win.KeyCombobox_OPEN_HANDLIBRARY_1.SelectedItem, win.KeyCombobox_OPEN_HANDLIBRARY_2.SelectedItem);
            setting.OPEN_FOOTLIBRARY =                                  MakeMyKeyGesture(win.KeyCombobox_OPEN_FOOTLIBRARY_1.SelectedItem, win.KeyCombobox_OPEN_FOOTLIBRARY_2.SelectedItem);

            setting.MODEL_ROT90_LEFT =                                  MakeMyKeyGesture(win.KeyCombobox_MODEL_ROT90_LEFT_1.SelectedItem, win.KeyCombobox_MODEL_ROT90_LEFT_2.SelectedItem);
            setting.MODEL_ROT90_RIGHT =                                 MakeMyKeyGesture(win.KeyCombobox_MODEL_ROT90_RIGHT_1.SelectedItem, win.KeyCombobox_MODEL_ROT90_RIGHT_2.SelectedItem);

            setting.TOOL_CHANGE =                                       MakeMyKeyGesture(win.KeyCombobox_TOOL_CHANGE_1.SelectedItem, win.KeyCombobox_TOOL_CHANGE_2.SelectedItem);
            setting.SELECT_LEFTHAND =                                   MakeMyKeyGesture(win.KeyCombobox_SELECT_LEFTHAND_1.SelectedItem, win.KeyCombobox_SELECT_LEFTHAND_2.SelectedItem);
            setting.SELECT_RIGHTHAND =                                  MakeMyKeyGesture(win.KeyCombobox_SELECT_RIGHTHAND_1.SelectedItem, win.KeyCombobox_SELECT_RIGHTHAND_2.SelectedItem);
            setting.ALLCLEAR_SELECTOBJECT =                             MakeMyKeyGesture(win.KeyCombobox_ALLCLEAR_SELECTOBJECT_1.SelectedItem, win.KeyCombobox_ALLCLEAR_SELECTOBJECT_2.SelectedItem);

            setting.CHANGE_LAYER =                                      MakeMyKeyGesture(win.KeyCombobox_CHANGE_LAYER_1.SelectedItem, win.KeyCombobox_CHANGE_LAYER_2.SelectedItem);

            setting.CHANGE_TOPMOST =                                    MakeMyKeyGesture(win.KeyCombobox_CHANGE_TOPMOST_1.SelectedItem, win.KeyCombobox_CHANGE_TOPMOST_2.SelectedItem);

            // Pose capture slots 0 to 9 each have their own pair of boxes for SET and for GET.
            setting.SET_POSECAPTURE0 =                                  MakeMyKeyGesture(win.KeyCombobox_SET_POSECAPTURE0_1.SelectedItem, win.KeyCombobox_SET_POSECAPTURE0_2.SelectedItem);
            setting.SET_POSECAPTURE1 =                                  MakeMyKeyGesture(win.KeyCombobox_SET_POSECAPTURE1_1.SelectedItem, win.KeyCombobox_SET_POSECAPTURE1_2.SelectedItem);
            setting.SET_POSECAPTURE2 =                                  MakeMyKeyGesture(win.KeyCombobox_SET_POSECAPTURE2_1.SelectedItem, win.KeyCombobox_SET_POSECAPTURE2_2.SelectedItem);
            setting.SET_POSECAPTURE3 =                                  MakeMyKeyGesture(win.KeyCombobox_SET_POSECAPTURE3_1.SelectedItem, win.KeyCombobox_SET_POSECAPTURE3_2.SelectedItem);
            setting.SET_POSECAPTURE4 =                                  MakeMyKeyGesture(win.KeyCombobox_SET_POSECAPTURE4_1.SelectedItem, win.KeyCombobox_SET_POSECAPTURE4_2.SelectedItem);
            setting.SET_POSECAPTURE5 =                                  MakeMyKeyGesture(win.KeyCombobox_SET_POSECAPTURE5_1.SelectedItem, win.KeyCombobox_SET_POSECAPTURE5_2.SelectedItem);
            setting.SET_POSECAPTURE6 =                                  MakeMyKeyGesture(win.KeyCombobox_SET_POSECAPTURE6_1.SelectedItem, win.KeyCombobox_SET_POSECAPTURE6_2.SelectedItem);
            setting.SET_POSECAPTURE7 =                                  MakeMyKeyGesture(win.KeyCombobox_SET_POSECAPTURE7_1.SelectedItem, win.KeyCombobox_SET_POSECAPTURE7_2.SelectedItem);
            setting.SET_POSECAPTURE8 =                                  MakeMyKeyGesture(win.KeyCombobox_SET_POSECAPTURE8_1.SelectedItem, win.KeyCombobox_SET_POSECAPTURE8_2.SelectedItem);
            setting.SET_POSECAPTURE9 =                                  MakeMyKeyGesture(win.KeyCombobox_SET_POSECAPTURE9_1.SelectedItem, win.KeyCombobox_SET_POSECAPTURE9_2.SelectedItem);
            setting.GET_POSECAPTURE0 =                                  MakeMyKeyGesture(win.KeyCombobox_GET_POSECAPTURE0_1.SelectedItem, win.KeyCombobox_GET_POSECAPTURE0_2.SelectedItem);
            setting.GET_POSECAPTURE1 =                                  MakeMyKeyGesture(win.KeyCombobox_GET_POSECAPTURE1_1.SelectedItem, win.KeyCombobox_GET_POSECAPTURE1_2.SelectedItem);
            setting.GET_POSECAPTURE2 =                                  MakeMyKeyGesture(win.KeyCombobox_GET_POSECAPTURE2_1.SelectedItem, win.KeyCombobox_GET_POSECAPTURE2_2.SelectedItem);
            setting.GET_POSECAPTURE3 =                                  MakeMyKeyGesture(win.KeyCombobox_GET_POSECAPTURE3_1.SelectedItem, win.KeyCombobox_GET_POSECAPTURE3_2.SelectedItem);
            setting.GET_POSECAPTURE4 =                                  MakeMyKeyGesture(win.KeyCombobox_GET_POSECAPTURE4_1.SelectedItem, win.KeyCombobox_GET_POSECAPTURE4_2.SelectedItem);
            setting.GET_POSECAPTURE5 =                                  MakeMyKeyGesture(win.KeyCombobox_GET_POSECAPTURE5_1.SelectedItem, win.KeyCombobox_GET_POSECAPTURE5_2.SelectedItem);
            setting.GET_POSECAPTURE6 =                                  MakeMyKeyGesture(win.KeyCombobox_GET_POSECAPTURE6_1.SelectedItem, win.KeyCombobox_GET_POSECAPTURE6_2.SelectedItem);
            setting.GET_POSECAPTURE7 =                                  MakeMyKeyGesture(win.KeyCombobox_GET_POSECAPTURE7_1.SelectedItem, win.KeyCombobox_GET_POSECAPTURE7_2.SelectedItem);
            setting.GET_POSECAPTURE8 =                                  MakeMyKeyGesture(win.KeyCombobox_GET_POSECAPTURE8_1.SelectedItem, win.KeyCombobox_GET_POSECAPTURE8_2.SelectedItem);
            setting.GET_POSECAPTURE9 =                                  MakeMyKeyGesture(win.KeyCombobox_GET_POSECAPTURE9_1.SelectedItem, win.KeyCombobox_GET_POSECAPTURE9_2.SelectedItem);
                                                                        
            setting.SELECT_POSITIONTAG =                                MakeMyKeyGesture(win.KeyCombobox_SELECT_POSITIONTAG_1.SelectedItem, win.KeyCombobox_SELECT_POSITIONTAG_2.SelectedItem);
            setting.SELECT_POSETAG =                                    MakeMyKeyGesture(win.KeyCombobox_SELECT_POSETAG_1.SelectedItem, win.KeyCombobox_SELECT_POSETAG_2.SelectedItem);
            setting.SELECT_SCALETAG =                                   MakeMyKeyGesture(win.KeyCombobox_SELECT_SCALETAG_1.SelectedItem, win.KeyCombobox_SELECT_SCALETAG_2.SelectedItem);
            setting.SELECT_MORPHINGTAG =                                MakeMyKeyGesture(win.KeyCombobox_SELECT_MORPHINGTAG_1.SelectedItem, win.KeyCombobox_SELECT_MORPHINGTAG_2.SelectedItem);

            setting.CHANGE_LOCK =                                       MakeMyKeyGesture(win.KeyCombobox_CHANGE_LOCK_1.SelectedItem, win.KeyCombobox_CHANGE_LOCK_2.SelectedItem);

            setting.NUMBER_SCREENSHOT =                                 MakeMyKeyGesture(win.KeyCombobox_NUMBER_SCREENSHOT_1.SelectedItem, win.KeyCombobox_NUMBER_SCREENSHOT_2.SelectedItem);

            setting.CAMERAVIEW_CHANGE =                                 MakeMyKeyGesture(win.KeyCombobox_CAMERAVIEW_CHANGE_1.SelectedItem, win.KeyCombobox_CAMERAVIEW_CHANGE_2.SelectedItem);
            setting.SELECTCAMRA_NEXT =                                  MakeMyKeyGesture(win.KeyCombobox_SELECTCAMRA_NEXT_1.SelectedItem, win.KeyCombobox_SELECTCAMRA_NEXT_2.SelectedItem);
            setting.SELECTCAMRA_BACK =                                  MakeMyKeyGesture(win.KeyCombobox_SELECTCAMRA_BACK_1.SelectedItem, win.KeyCombobox_SELECTCAMRA_BACK_2.SelectedItem);

            setting.CAMERAVIEW_to_MAINVIEW =                            MakeMyKeyGesture(win.KeyCombobox_CAMERAVIEW_to_MAINVIEW_1.SelectedItem, win.KeyCombobox_CAMERAVIEW_to_MAINVIEW_2.SelectedItem);
            setting.MAINVIEW_to_CAMERAVIEW =                            MakeMyKeyGesture(win.KeyCombobox_MAINVIEW_to_CAMERAVIEW_1.SelectedItem, win.KeyCombobox_MAINVIEW_to_CAMERAVIEW_2.SelectedItem);
            setting.MAINVIEW_to_NEWCAMERAVIEW =                         MakeMyKeyGesture(win.KeyCombobox_MAINVIEW_to_NEWCAMERAVIEW_1.SelectedItem, win.KeyCombobox_MAINVIEW_to_NEWCAMERAVIEW_2.SelectedItem);

            setting.SELECT_IMPORTTAG =                                  MakeMyKeyGesture(win.KeyCombobox_SELECT_IMPORTTAG_1.SelectedItem, win.KeyCombobox_SELECT_IMPORTTAG_2.SelectedItem);
            setting.SELECT_SKETCHTAG =                                  MakeMyKeyGesture(win.KeyCombobox_SELECT_SKETCHTAG_1.SelectedItem, win.KeyCombobox_SELECT_SKETCHTAG_2.SelectedItem);

            setting.CHANGE_VISIBILITY_VISIBLE =                         MakeMyKeyGesture(win.KeyCombobox_CHANGE_VISIBILITY_VISIBLE_1.SelectedItem, win.KeyCombobox_CHANGE_VISIBILITY_VISIBLE_2.SelectedItem);
            setting.CHANGE_VISIBILITY_ALPHA =                           MakeMyKeyGesture(win.KeyCombobox_CHANGE_VISIBILITY_ALPHA_1.SelectedItem, win.KeyCombobox_CHANGE_VISIBILITY_ALPHA_2.SelectedItem);
            setting.CHANGE_VISIBILITY_HIDE =                            MakeMyKeyGesture(win.KeyCombobox_CHANGE_VISIBILITY_HIDE_1.SelectedItem, win.KeyCombobox_CHANGE_VISIBILITY_HIDE_2.SelectedItem);
            setting.CHANGE_HAND =                                       MakeMyKeyGesture(win.KeyCombobox_CHANGE_HAND_1.SelectedItem, win.KeyCombobox_CHANGE_HAND_2.SelectedItem);

            setting.RESET_TAG =                                         MakeMyKeyGesture(win.KeyCombobox_RESET_TAG_1.SelectedItem, win.KeyCombobox_RESET_TAG_2.SelectedItem);
            setting.CHANGE_ENABLE =                                     MakeMyKeyGesture(win.KeyCombobox_CHANGE_ENABLE_1.SelectedItem, win.KeyCombobox_CHANGE_ENABLE_2.SelectedItem);
            setting.SOLO_TAG =                                          MakeMyKeyGesture(win.KeyCombobox_SOLO_TAG_1.SelectedItem, win.KeyCombobox_SOLO_TAG_2.SelectedItem);
            setting.SWITCH_SILHOUETTE =                                 MakeMyKeyGesture(win.KeyCombobox_SWITCH_SILHOUETTE_1.SelectedItem, win.KeyCombobox_SWITCH_SILHOUETTE_2.SelectedItem);

            // All fields are written in one go, after every assignment above, so a failure part
            // way through leaves the file as it was.
            MainWindow.UsingWriteStream(setting, SettingFilePath);
        }

        /// <summary>
        /// Refreshes both combo boxes of each command from the current key in shortCutList. Each
        /// string must equal a dictionary key, or the lookup in CheckKeyCombobox throws.
        /// </summary>
        public static void SetCombobox(EnvironmentWindow win)
        {
            CheckKeyCombobox(win, win.KeyCombobox_DEL_1, win.KeyCombobox_DEL_2, "DEL");
            CheckKeyCombobox(win, win.KeyCombobox_UNDO_1, win.KeyCombobox_UNDO_2, "UNDO");
            CheckKeyCombobox(win, win.KeyCombobox_REDO_1, win.KeyCombobox_REDO_2, "REDO");

            CheckKeyCombobox(win, win.KeyCombobox_NEW_FILE_1, win.KeyCombobox_NEW_FILE_2, "NEW_FILE");
            CheckKeyCombobox(win, win.KeyCombobox_OPEN_FILE_1, win.KeyCombobox_OPEN_FILE_2, "OPEN_FILE");
            CheckKeyCombobox(win, win.KeyCombobox_ADD_FILE_1, win.KeyCombobox_ADD_FILE_2, "ADD_FILE");
            CheckKeyCombobox(win, win.KeyCombobox_OPEN_LIBRARY_1, win.KeyCombobox_OPEN_LIBRARY_2, "OPEN_LIBRARY");
            CheckKeyCombobox(win, win.KeyCombobox_SAVE_FILE_1, win.KeyCombobox_SAVE_FILE_2, "SAVE_FILE");
            CheckKeyCombobox(win, win.KeyCombobox_SAVE_AS_FILE_1, win.KeyCombobox_SAVE_AS_FILE_2, "SAVE_AS_FILE");
            CheckKeyCombobox(win, win.KeyCombobox_SAVE_AS_SELECTFILE_1, win.KeyCombobox_SAVE_AS_SELECTFILE_2, "SAVE_AS_SELECTFILE");
            CheckKeyCombobox(win, win.KeyCombobox_CUT_1, win.KeyCombobox_CUT_2, "CUT");
            CheckKeyCombobox(win, win.KeyCombobox_COPY_1, win.KeyCombobox_COPY_2, "COPY");
            CheckKeyCombobox(win, win.KeyCombobox_PASTE_1, win.KeyCombobox_PASTE_2, "PASTE");
            
            CheckKeyCombobox(win, win.KeyCombobox_CAMERA_SET_TARGET_1, win.KeyCombobox_CAMERA_SET_TARGET_2, "CAMERA_SET_TARGET");
            CheckKeyCombobox(win, win.KeyCombobox_CAMERA_SET_TARGET_UP_1, win.KeyCombobox_CAMERA_SET_TARGET_UP_2, "CAMERA_SET_TARGET_UP");
            CheckKeyCombobox(win, win.KeyCombobox_CAMERA_SET_TARGET_FRONT_1, win.KeyCombobox_CAMERA_SET_TARGET_FRONT_2, "CAMERA_SET_TARGET_FRONT");
            CheckKeyCombobox(win, win.KeyCombobox_CAMERA_SET_TARGET_LEFT_1, win.KeyCombobox_CAMERA_SET_TARGET_LEFT_2, "CAMERA_SET_TARGET_LEFT");
            CheckKeyCombobox(win, win.KeyCombobox_CAMERA_SET_TARGET_DOWN_1, win.KeyCombobox_CAMERA_SET_TARGET_DOWN_2, "CAMERA_SET_TARGET_DOWN");
            CheckKeyCombobox(win, win.KeyCombobox_CAMERA_SET_TARGET_BACK_1, win.KeyCombobox_CAMERA_SET_TARGET_BACK_2, "CAMERA_SET_TARGET_BACK");
            CheckKeyCombobox(win, win.KeyCombobox_CAMERA_SET_TARGET_RIGHT_1, win.KeyCombobox_CAMERA_SET_TARGET_RIGHT_2, "CAMERA_SET_TARGET_RIGHT");
            CheckKeyCombobox(win, win.KeyCombobox_CAMERA_ROT90_LEFT_1, win.KeyCombobox_CAMERA_ROT90_LEFT_2, "CAMERA_ROT90_LEFT");
            CheckKeyCombobox(win, win.KeyCombobox_CAMERA_ROT90_RIGHT_1, win.KeyCombobox_CAMERA_ROT90_RIGHT_2, "CAMERA_ROT90_RIGHT");
            CheckKeyCombobox(win, win.KeyCombobox_MOVE_GROUND_1, win.KeyCombobox_MOVE_GROUND_2, "MOVE_GROUND");

            CheckKeyCombobox(win, win.KeyCombobox_OPEN_HANDLIBRARY_1, win.KeyCombobox_OPEN_HANDLIBRARY_2, "OPEN_HANDLIBRARY");
            CheckKeyCombobox(win, win.KeyCombobox_OPEN_FOOTLIBRARY_1, win.KeyCombobox_OPEN_FOOTLIBRARY_2, "OPEN_FOOTLIBRARY");

            CheckKeyCombobox(win, win.KeyCombobox_MODEL_ROT90_LEFT_1, win.KeyCombobox_MODEL_ROT90_LEFT_2, "MODEL_ROT90_LEFT");
            CheckKeyCombobox(win, win.KeyCombobox_MODEL_ROT90_RIGHT_1, win.KeyCombobox_MODEL_ROT90_RIGHT_2, "MODEL_ROT90_RIGHT");

            CheckKeyCombobox(win, win.KeyCombobox_TOOL_CHANGE_1, win.KeyCombobox_TOOL_CHANGE_2, "TOOL_CHANGE");
            CheckKeyCombobox(win, win.KeyCombobox_SELECT_LEFTHAND_1, win.KeyCombobox_SELECT_LEFTHAND_2, "SELECT_LEFTHAND");
            CheckKeyCombobox(win, win.KeyCombobox_SELECT_RIGHTHAND_1, win.KeyCombobox_SELECT_RIGHTHAND_2, "SELECT_RIGHTHAND");
            CheckKeyCombobox(win, win.KeyCombobox_ALLCLEAR_SELECTOBJECT_1, win.KeyCombobox_ALLCLEAR_SELECTOBJECT_2, "ALLCLEAR_SELECTOBJECT");

            CheckKeyCombobox(win, win.KeyCombobox_CHANGE_LAYER_1, win.KeyCombobox_CHANGE_LAYER_2, "CHANGE_LAYER");

            CheckKeyCombobox(win, win.KeyCombobox_CHANGE_TOPMOST_1, win.KeyCombobox_CHANGE_TOPMOST_2, "CHANGE_TOPMOST");

            CheckKeyCombobox(win, win.KeyCombobox_SET_POSECAPTURE0_1, win.KeyCombobox_SET_POSECAPTURE0_2, "SET_POSECAPTURE0");
            CheckKeyCombobox(win, win.KeyCombobox_SET_POSECAPTURE1_1, win.KeyCombobox_SET_POSECAPTURE1_2, "SET_POSECAPTURE1");
            CheckKeyCombobox(win, win.KeyCombobox_SET_POSECAPTURE2_1, win.KeyCombobox_SET_POSECAPTURE2_2, "SET_POSECAPTURE2");
            CheckKeyCombobox(win, win.KeyCombobox_SET_POSECAPTURE3_1, win.KeyCombobox_SET_POSECAPTURE3_2, "SET_POSECAPTURE3");
            CheckKeyCombobox(win, win.KeyCombobox_SET_POSECAPTURE4_1, win.KeyCombobox_SET_POSECAPTURE4_2, "SET_POSECAPTURE4");
            CheckKeyCombobox(win, win.KeyCombobox_SET_POSECAPTURE5_1, win.KeyCombobox_SET_POSECAPTURE5_2, "SET_POSECAPTURE5");
            CheckKeyCombobox(win, win.KeyCombobox_SET_POSECAPTURE6_1, win.KeyCombobox_SET_POSECAPTURE6_2, "SET_POSECAPTURE6");
            CheckKeyCombobox(win, win.KeyCombobox_SET_POSECAPTURE7_1, win.KeyCombobox_SET_POSECAPTURE7_2, "SET_POSECAPTURE7");
            CheckKeyCombobox(win, win.KeyCombobox_SET_POSECAPTURE8_1, win.KeyCombobox_SET_POSECAPTURE8_2, "SET_POSECAPTURE8");
            CheckKeyCombobox(win, win.KeyCombobox_SET_POSECAPTURE9_1, win.KeyCombobox_SET_POSECAPTURE9_2, "SET_POSECAPTURE9");
            CheckKeyCombobox(win, win.KeyCombobox_GET_POSECAPTURE0_1, win.KeyCombobox_GET_POSECAPTURE0_2, "GET_POSECAPTURE0");
            CheckKeyCombobox(win, win.KeyCombobox_GET_POSECAPTURE1_1, win.KeyCombobox_GET_POSECAPTURE1_2, "GET_POSECAPTURE1");
            CheckKeyCombobox(win, win.KeyCombobox_GET_POSECAPTURE2_1, win.KeyCombobox_GET_POSECAPTURE2_2, "GET_POSECAPTURE2");
            CheckKeyCombobox(win, win.KeyCombobox_GET_POSECAPTURE3_1, win.KeyCombobox_GET_POSECAPTURE3_2, "GET_POSECAPTURE3");
            CheckKeyCombobox(win, win.KeyCombobox_GET_POSECAPTURE4_1, win.KeyCombobox_GET_POSECAPTURE4_2, "GET_POSECAPTURE4");
            CheckKeyCombobox(win, win.KeyCombobox_GET_POSECAPTURE5_1, win.KeyCombobox_GET_POSECAPTURE5_2, "GET_POSECAPTURE5");
            CheckKeyCombobox(win, win.KeyCombobox_GET_POSECAPTURE6_1, win.KeyCombobox_GET_POSECAPTURE6_2, "GET_POSECAPTURE6");
            CheckKeyCombobox(win, win.KeyCombobox_GET_POSECAPTURE7_1, win.KeyCombobox_GET_POSECAPTURE7_2, "GET_POSECAPTURE7");
            CheckKeyCombobox(win, win.KeyCombobox_GET_POSECAPTURE8_1, win.KeyCombobox_GET_POSECAPTURE8_2, "GET_POSECAPTURE8");
            CheckKeyCombobox(win, win.KeyCombobox_GET_POSECAPTURE9_1, win.KeyCombobox_GET_POSECAPTURE9_2, "GET_POSECAPTURE9");

            CheckKeyCombobox(win, win.KeyCombobox_SELECT_POSITIONTAG_1, win.KeyCombobox_SELECT_POSITIONTAG_2, "SELECT_POSITIONTAG");
            CheckKeyCombobox(win, win.KeyCombobox_SELECT_POSETAG_1, win.KeyCombobox_SELECT_POSETAG_2, "SELECT_POSETAG");
            CheckKeyCombobox(win, win.KeyCombobox_SELECT_SCALETAG_1, win.KeyCombobox_SELECT_SCALETAG_2, "SELECT_SCALETAG");
            CheckKeyCombobox(win, win.KeyCombobox_SELECT_MORPHINGTAG_1, win.KeyCombobox_SELECT_MORPHINGTAG_2, "SELECT_MORPHINGTAG");

            CheckKeyCombobox(win, win.KeyCombobox_CHANGE_LOCK_1, win.KeyCombobox_CHANGE_LOCK_2, "CHANGE_LOCK");

            CheckKeyCombobox(win, win.KeyCombobox_NUMBER_SCREENSHOT_1, win.KeyCombobox_NUMBER_SCREENSHOT_2, "NUMBER_SCREENSHOT");

            CheckKeyCombobox(win, win.KeyCombobox_CAMERAVIEW_CHANGE_1, win.KeyCombobox_CAMERAVIEW_CHANGE_2, "CAMERAVIEW_CHANGE");
            CheckKeyCombobox(win, win.KeyCombobox_SELECTCAMRA_NEXT_1, win.KeyCombobox_SELECTCAMRA_NEXT_2, "SELECTCAMRA_NEXT");
            CheckKeyCombobox(win, win.KeyCombobox_SELECTCAMRA_BACK_1, win.KeyCombobox_SELECTCAMRA_BACK_2, "SELECTCAMRA_BACK");

            CheckKeyCombobox(win, win.KeyCombobox_CAMERAVIEW_to_MAINVIEW_1, win.KeyCombobox_CAMERAVIEW_to_MAINVIEW_2, "CAMERAVIEW_to_MAINVIEW");
            CheckKeyCombobox(win, win.KeyCombobox_MAINVIEW_to_CAMERAVIEW_1, win.KeyCombobox_MAINVIEW_to_CAMERAVIEW_2, "MAINVIEW_to_CAMERAVIEW");
            CheckKeyCombobox(win, win.KeyCombobox_MAINVIEW_to_NEWCAMERAVIEW_1, win.KeyCombobox_MAINVIEW_to_NEWCAMERAVIEW_2, "MAINVIEW_to_NEWCAMERAVIEW");

            CheckKeyCombobox(win, win.KeyCombobox_SELECT_IMPORTTAG_1, win.KeyCombobox_SELECT_IMPORTTAG_2, "SELECT_IMPORTTAG");
            CheckKeyCombobox(win, win.KeyCombobox_SELECT_SKETCHTAG_1, win.KeyCombobox_SELECT_SKETCHTAG_2, "SELECT_SKETCHTAG");

            CheckKeyCombobox(win, win.KeyCombobox_CHANGE_VISIBILITY_VISIBLE_1, win.KeyCombobox_CHANGE_VISIBILITY_VISIBLE_2, "CHANGE_VISIBILITY_VISIBLE");
            CheckKeyCombobox(win, win.KeyCombobox_CHANGE_VISIBILITY_ALPHA_1, win.KeyCombobox_CHANGE_VISIBILITY_ALPHA_2, "CHANGE_VISIBILITY_ALPHA");
            CheckKeyCombobox(win, win.KeyCombobox_CHANGE_VISIBILITY_HIDE_1, win.KeyCombobox_CHANGE_VISIBILITY_HIDE_2, "CHANGE_VISIBILITY_HIDE");
            CheckKeyCombobox(win, win.KeyCombobox_CHANGE_HAND_1, win.KeyCombobox_CHANGE_HAND_2, "CHANGE_HAND");

            CheckKeyCombobox(win, win.KeyCombobox_RESET_TAG_1, win.KeyCombobox_RESET_TAG_2, "RESET_TAG");
            CheckKeyCombobox(win, win.KeyCombobox_CHANGE_ENABLE_1, win.KeyCombobox_CHANGE_ENABLE_2, "CHANGE_ENABLE");
            CheckKeyCombobox(win, win.KeyCombobox_SOLO_TAG_1, win.KeyCombobox_SOLO_TAG_2, "SOLO_TAG");
            CheckKeyCombobox(win, win.KeyCombobox_SWITCH_SILHOUETTE_1, win.KeyCombobox_SWITCH_SILHOUETTE_2, "SWITCH_SILHOUETTE");
        }

        /// <summary>
        /// Decides, per box, whether to build a small list, a full list, or nothing. It reads the
        /// two keys of the command's current pair, each left null when the pair itself is null.
        /// </summary>
        private static void CheckKeyCombobox(EnvironmentWindow win, ComboBox c1, ComboBox c2, string name)
        {
            MyKeyPair k = shortCutList[name].Keys;
            MyKey mk1 = null;
            MyKey mk2 = null;
            if (k != null)
            {
                // getMyKey1 and getMyKey2 may themselves return null for a pair with fewer keys;
                // MakeKeyCombobox then selects the "not set" item.
                mk1 = k.getMyKey1();
                mk2 = k.getMyKey2();
            }

            // An empty box gets the small list: "not set" plus, if present, the one item equal to
            // the current key. With N values in UseKeys, the full list holds 6N+1 items, so any
            // count above 3 means the full list is already there and the box is left alone.
            if (c1.Items.Count == 0)
            {
                MakeKeyCombobox(win, c1, mk1, true);
            }
            else if(c1.Items.Count <= 3)
            {
                // The full list is built only for a box currently inside the scroll viewer's
                // visible band. Note that this return also skips the second box of the same
                // command.
                if (!ScrollVisibilityCheck(c1, win.KeyConfigScrollViewer)) return;
                MakeKeyCombobox(win, c1, mk1, false);
            }

            if (c2.Items.Count == 0)
            {
                MakeKeyCombobox(win, c2, mk2, true);
            }
            else if(c2.Items.Count <= 3)
            {
                // Same visibility gate for the second box; an offscreen box keeps its small list
                // until a later call finds it in view.
                if (!ScrollVisibilityCheck(c2, win.KeyConfigScrollViewer)) return;
                MakeKeyCombobox(win, c2, mk2, false);
            }
        }

        /// <summary>
        /// Rebuilds a combo box from scratch. In init mode it holds only "not set" plus the item
        /// equal to key; otherwise it holds "not set" plus six passes over UseKeys, with no
        /// modifier, Ctrl, Alt, Shift, Ctrl+Shift and Alt+Shift. Ctrl+Alt combinations are never
        /// offered.
        /// </summary>
        public static void MakeKeyCombobox(EnvironmentWindow win, ComboBox c, MyKey key, bool InitFlg)
        {
            c.Items.Clear();

            ComboBoxItem notSetItem = new ComboBoxItem();
            notSetItem.Content = Properties.Resources.string_notSet;
            c.Items.Add(notSetItem);
            // Index 0 ("not set") is selected first, so a null key, or one matching no generated
            // item, leaves that item selected.
            c.SelectedIndex = 0;

            // The flag is held true for the whole rebuild, including every SelectedItem assignment
            // made by makeComboBoxItem, and cleared only at the end.
            win.SelectionChangedReturnFlg = true;

            // Each UseKeys value is cast to the WPF Key with the same numeric value, and ToString
            // gives the label text, so UseKeys member values must line up with Key.
            foreach (var k in Enum.GetValues(typeof(UseKeys)))
            {
                makeComboBoxItem(k.ToString(), new MyKey((Key)k, ModifierKeys.None), key, c, InitFlg);
            }

            foreach (var k in Enum.GetValues(typeof(UseKeys)))
            {
                // Labels are composed by prefixing the modifier text, for example "Ctrl + "
                // followed by the key name, while the Tag carries the real key and modifier.
                makeComboBoxItem("Ctrl + " + k.ToString(), new MyKey((Key)k, ModifierKeys.Control), key, c, InitFlg);
            }

            foreach (var k in Enum.GetValues(typeof(UseKeys)))
            {
                makeComboBoxItem("Alt + " + k.ToString(), new MyKey((Key)k, ModifierKeys.Alt), key, c, InitFlg);
            }

            foreach (var k in Enum.GetValues(typeof(UseKeys)))
            {
                makeComboBoxItem("Shift + " + k.ToString(), new MyKey((Key)k, ModifierKeys.Shift), key, c, InitFlg);
            }

            foreach (var k in Enum.GetValues(typeof(UseKeys)))
            {
                // Ctrl+Shift and Alt+Shift are the only two-modifier combinations generated.
                makeComboBoxItem("Ctrl + Shift + " + k.ToString(), new MyKey((Key)k, ModifierKeys.Control | ModifierKeys.Shift), key, c, InitFlg);
            }

            foreach (var k in Enum.GetValues(typeof(UseKeys)))
            {
                makeComboBoxItem("Alt + Shift + " + k.ToString(), new MyKey((Key)k, ModifierKeys.Alt | ModifierKeys.Shift), key, c, InitFlg);
            }

            win.SelectionChangedReturnFlg = false;
        }

        /// <summary>
        /// Adds one item whose Tag is the MyKey it stands for; MakeMyKeyGesture later reads this
        /// Tag back on Save. A match compares key and mod by value, not by reference, so a key
        /// loaded from disk can still select a freshly generated item.
        /// </summary>
        private static void makeComboBoxItem(string ContentName, MyKey mykey, MyKey selectCheck, ComboBox c, bool InitFlg)
        {
            // Full mode adds every item and selects the one that matches; the last matching item
            // wins if several match.
            if (!InitFlg)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = ContentName;
                cbi.Tag = mykey;
                c.Items.Add(cbi);
                if (selectCheck != null && selectCheck.key == mykey.key && selectCheck.mod == mykey.mod)
                {
                    c.SelectedItem = cbi;
                }
            }
            else
            {
                // Init mode adds an item only when it matches, which keeps the placeholder list
                // short; with no match, only "not set" remains.
                if (selectCheck != null && selectCheck.key == mykey.key && selectCheck.mod == mykey.mod)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = ContentName;
                    cbi.Tag = mykey;
                    c.Items.Add(cbi);
                    c.SelectedItem = cbi;
                }
            }
        }

        /// <summary>
        /// Tells whether any part of the element overlaps the scroll viewer's visible height, using
        /// the element's top edge in the viewer's coordinates. For example, with a 20-high element
        /// and a 300-high viewer, Y = -15 is visible (5 units show), Y = -20 is not, Y = 299 is
        /// visible and Y = 300 is not.
        /// </summary>
        private static bool ScrollVisibilityCheck(FrameworkElement element, FrameworkElement scrollViewer)
        {
            double SVheight = scrollViewer.ActualHeight;
            double eleheight = element.ActualHeight;
            double eleY = element.TranslatePoint(new Point(0, 0), scrollViewer).Y;
            return -eleheight < eleY && eleY < SVheight;
        }

        /// <summary>
        /// Turns two selected combo items into one MyKeyPair. A non-ComboBoxItem selection, or an
        /// item with no MyKey in its Tag, counts as no key.
        /// </summary>
        private static MyKeyPair MakeMyKeyGesture(object o1, object o2)
        {
            MyKey key1 = null;
            MyKey key2 = null;
            ComboBoxItem c = o1 as ComboBoxItem;
            if (c != null && c.Tag != null) key1 = c.Tag as MyKey;
            c = o2 as ComboBoxItem;
            if (c != null && c.Tag != null) key2 = c.Tag as MyKey;

            // No key in either box gives an empty pair rather than null.
            if (key1 == null && key2 == null)
            {
                return new MyKeyPair();
            }
            else if(key1 != null && key2 == null)
            {
                // Copies are made so the stored setting does not share MyKey instances with the
                // combo box Tags.
                return new MyKeyPair(new MyKey(key1.key, key1.mod));
            }
            else if(key1 == null && key2 != null)
            {
                // With only the second box set, its key becomes the first and only key of the
                // pair, so a Save followed by SetCombobox shows it in the first box.
                return new MyKeyPair(new MyKey(key2.key, key2.mod));
            }
            else
            {
                // Both set: the first box's key stays first. The two keys are not compared, so
                // choosing the same key in both boxes is kept as given.
                return new MyKeyPair(new MyKey(key1.key, key1.mod), new MyKey(key2.key, key2.mod));
            }
        }

        /// <summary>
        /// The stored settings shape, passed to MainWindow's read and write stream helpers as a
        /// whole object. Load matches these public field names against shortCutList keys, so each
        /// field name must equal its dictionary key. Every field is a MyKeyPair and starts null in
        /// a new instance.
        /// </summary>
        [Serializable()]
        public class KeyConfigNodeVer3_8_0
        {
            /// <summary>
            /// Field order here differs from the order in Init and Save, which does not matter to
            /// the name-based match in Load.
            /// </summary>
            public MyKeyPair OPEN_FILE;
            public MyKeyPair ADD_FILE;
            public MyKeyPair OPEN_LIBRARY;
            public MyKeyPair NEW_FILE;
            public MyKeyPair SAVE_FILE;
            public MyKeyPair SAVE_AS_FILE;
            public MyKeyPair SAVE_AS_SELECTFILE;
            public MyKeyPair UNDO;
            public MyKeyPair REDO;
            public MyKeyPair CUT;
            public MyKeyPair COPY;
            public MyKeyPair PASTE;
            public MyKeyPair DEL;
            public MyKeyPair ALLCLEAR_SELECTOBJECT;
            public MyKeyPair CAMERA_SET_TARGET;
            public MyKeyPair CAMERA_SET_TARGET_UP;
            public MyKeyPair CAMERA_SET_TARGET_FRONT;
            public MyKeyPair CAMERA_SET_TARGET_LEFT;
            public MyKeyPair CAMERA_SET_TARGET_DOWN;
            public MyKeyPair CAMERA_SET_TARGET_BACK;
            public MyKeyPair CAMERA_SET_TARGET_RIGHT;
            public MyKeyPair CAMERA_ROT90_LEFT;
            public MyKeyPair CAMERA_ROT90_RIGHT;

            public MyKeyPair OPEN_HANDLIBRARY;
            public MyKeyPair OPEN_FOOTLIBRARY;
            public MyKeyPair MOVE_GROUND;

            public MyKeyPair MODEL_ROT90_LEFT;
            public MyKeyPair MODEL_ROT90_RIGHT;

            public MyKeyPair TOOL_CHANGE;
            public MyKeyPair SELECT_LEFTHAND;
            public MyKeyPair SELECT_RIGHTHAND;
            public MyKeyPair CHANGE_LAYER;
            public MyKeyPair CHANGE_TOPMOST;
            public MyKeyPair SET_POSECAPTURE0;
            public MyKeyPair SET_POSECAPTURE1;
            public MyKeyPair SET_POSECAPTURE2;
            public MyKeyPair SET_POSECAPTURE3;
            public MyKeyPair SET_POSECAPTURE4;
            public MyKeyPair SET_POSECAPTURE5;
            public MyKeyPair SET_POSECAPTURE6;
            public MyKeyPair SET_POSECAPTURE7;
            public MyKeyPair SET_POSECAPTURE8;
            public MyKeyPair SET_POSECAPTURE9;
            public MyKeyPair GET_POSECAPTURE0;
            public MyKeyPair GET_POSECAPTURE1;
            public MyKeyPair GET_POSECAPTURE2;
            public MyKeyPair GET_POSECAPTURE3;
            public MyKeyPair GET_POSECAPTURE4;
            public MyKeyPair GET_POSECAPTURE5;
            public MyKeyPair GET_POSECAPTURE6;
            public MyKeyPair GET_POSECAPTURE7;
            public MyKeyPair GET_POSECAPTURE8;
            public MyKeyPair GET_POSECAPTURE9;
            public MyKeyPair SELECT_POSITIONTAG;
            public MyKeyPair SELECT_POSETAG;
            public MyKeyPair SELECT_SCALETAG;
            public MyKeyPair SELECT_MORPHINGTAG;
            public MyKeyPair CHANGE_LOCK;
            public MyKeyPair NUMBER_SCREENSHOT;
            public MyKeyPair CAMERAVIEW_CHANGE;
            public MyKeyPair SELECTCAMRA_NEXT;
            public MyKeyPair SELECTCAMRA_BACK;
            public MyKeyPair CAMERAVIEW_to_MAINVIEW;
            public MyKeyPair MAINVIEW_to_CAMERAVIEW;
            public MyKeyPair MAINVIEW_to_NEWCAMERAVIEW;
            public MyKeyPair SELECT_IMPORTTAG;
            public MyKeyPair SELECT_SKETCHTAG;
            public MyKeyPair CHANGE_VISIBILITY_VISIBLE;
            public MyKeyPair CHANGE_VISIBILITY_ALPHA;
            public MyKeyPair CHANGE_VISIBILITY_HIDE;
            public MyKeyPair CHANGE_HAND;
            public MyKeyPair CHANGE_FOOT;
            public MyKeyPair RESET_TAG;
            public MyKeyPair CHANGE_ENABLE;
            public MyKeyPair SOLO_TAG;
            public MyKeyPair SWITCH_SILHOUETTE;
        }
    }
}
