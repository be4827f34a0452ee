/*
 * Keeps the tag property panels in step with the scene and turns the tags attached to each listed
 * object into that object's drawn state. Init builds a fixed array of panel view models and binds
 * them to grids of the main window. SelectPropertyWindow shows one of them, or none at -1, and
 * ChangePropertyWindow picks that index from the current tag selection. Update's delay counter
 * assumes it is called again and again; each call refreshes tag icons, chooses the active tool,
 * then blends every object's enabled scale, position, morph, pose, hand, foot and import tags into
 * world matrices, vertex buffers and bone matrices. Previous inputs are cached on each node so the
 * costly rebuilds run only when those inputs change, and the camera zoom and draw hooks share the
 * same static state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VertexC4D_baseModel = DesignDoll.VertexC4D_baseModel;
using Matrix = Microsoft.Xna.Framework.Matrix;

using Interface;

namespace DesignDoll
{
    /// <summary>
    /// Holds no instance state: every member is static, so all callers share one selected window,
    /// one tool and one zoom state.
    /// </summary>
    public class PropertyWindowAdmin
    {
        /// <summary>
        /// Indexed by (int)PropertyWindowType. Update casts the entries at POSE, BOX, IMPORT and
        /// SKETCH to their concrete window classes, so Init must keep each class in its enum slot.
        /// Every one of the 15 slots is filled because AfterDraw and the SelectPropertyWindow
        /// setter walk the whole array.
        /// </summary>
        public static BasePropertyWindow[] propertyWindowList;

        /// <summary>
        /// Backing value of SelectPropertyWindow; it is 0 until Init sets it to -1.
        /// </summary>
        private static int _SelectPropertyWindow;
        public static int SelectPropertyWindow
        {
            get
            {
                return _SelectPropertyWindow;
            }
            set
            {
                // Reacts only to a real change, so assigning the current index does not touch
                // visibility. On a change the slot at value becomes Visible and every other slot
                // Hidden. A value of -1, or any index outside 0–14, matches no slot and so hides
                // all windows. Init must have built the array first, or the loop fails.
                if (_SelectPropertyWindow != value)
                {
                    for (int i = 0; i < propertyWindowList.Length; i++)
                    {
                        if (i == value)
                        {
                            propertyWindowList[i].visibility = Visibility.Visible;
                        }
                        else
                        {
                            propertyWindowList[i].visibility = Visibility.Hidden;
                        }
                    }
                    // Stored after the loop, so the getter still returns the old index while the
                    // loop runs.
                    _SelectPropertyWindow = value;
                }
            }
        }

        /// <summary>
        /// Must run once before Update, BeforeDraw, AfterDraw or any selection change, since all of
        /// them index propertyWindowList. It also needs MainWindow.window and its named property
        /// grids to exist already.
        /// </summary>
        public static void Init()
        {
            propertyWindowList = new BasePropertyWindow[15];
            // Each real window becomes the DataContext of its grid in the main window, so that
            // grid's bindings read from it; its slot index equals its PropertyWindowType value.
            propertyWindowList[0] = new PropertyWindow_Scale();
            MainWindow.window.ScalePropertyGrid.DataContext = propertyWindowList[0];
            propertyWindowList[1] = new PropertyWindow_Morphing();
            MainWindow.window.MorphingPropertyGrid.DataContext = propertyWindowList[1];
            propertyWindowList[2] = new PropertyWindow_Pose();
            MainWindow.window.PosePropertyGrid.DataContext = propertyWindowList[2];
            propertyWindowList[3] = new PropertyWindow_Position();
            MainWindow.window.PositionPropertyGrid.DataContext = propertyWindowList[3];
            propertyWindowList[12] = new PropertyWindow_Box();
            MainWindow.window.BoxPropertyGrid.DataContext = propertyWindowList[12];
            propertyWindowList[8] = new PropertyWindow_Hand();
            MainWindow.window.HandPropertyGrid.DataContext = propertyWindowList[8];
            propertyWindowList[13] = new PropertyWindow_Import();
            MainWindow.window.ImportPropertyGrid.DataContext = propertyWindowList[13];
            propertyWindowList[6] = new PropertyWindow_Sketch();
            MainWindow.window.SketchPropertyGrid.DataContext = propertyWindowList[6];
            propertyWindowList[14] = new PropertyWindow_Foot();
            MainWindow.window.FootPropertyGrid.DataContext = propertyWindowList[14];
            // Slots 4, 5, 7, 9, 10 and 11 get extra PropertyWindow_Scale objects with no grid
            // bound to them, so no entry is null when the whole array is walked.
            propertyWindowList[4] = new PropertyWindow_Scale();
            propertyWindowList[5] = new PropertyWindow_Scale();
            propertyWindowList[7] = new PropertyWindow_Scale();
            propertyWindowList[9] = new PropertyWindow_Scale();
            propertyWindowList[10] = new PropertyWindow_Scale();
            propertyWindowList[11] = new PropertyWindow_Scale();

            // _SelectPropertyWindow is still 0 here, so -1 counts as a change and the setter hides
            // every window, leaving none shown at start-up.
            SelectPropertyWindow = -1;

            // MainWindow.MainFunc is read by reflection as a static field and handled as dynamic,
            // so its element type and the indexing are only checked at run time; if the field does
            // not exist, GetField returns null and the call throws.
            dynamic mainFunc = typeof(MainWindow).GetField("MainFunc").GetValue(null);
            // Slot 10 receives a predicate that reads the static XNAObject.ResourceData field,
            // again by reflection. It returns true only when entries 2 to 5 all fall within the
            // fixed bounds written below.
            mainFunc[10] = new Func<bool>(() =>
            {
                dynamic resourceData = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                return 2011 <= resourceData[2] && resourceData[2] <= 2046
                    && 24 <= resourceData[3] && resourceData[3] <= 60
                    && resourceData[4] <= 1
                    && resourceData[5] <= 31;
            });
        }

        /// <summary>
        /// The body part the working camera is zoomed onto; none means it holds its saved, unzoomed
        /// values.
        /// </summary>
        private enum ZoomMode
        {
            leftHand,
            rightHand,
            leftFoot,
            rightFoot,
            none,
        }

        /// <summary>
        /// Mode applied on the last ChangeZoomCamera call; it is compared with the newly chosen
        /// mode to detect transitions.
        /// </summary>
        private static ZoomMode zoomMode = ZoomMode.none;
        /// <summary>
        /// Model last zoomed onto while the mode stayed the same, so that selecting another model
        /// re-aims the camera without a mode change.
        /// </summary>
        private static UC_ObjectListNode BeforeZoomTargetObj = null;


        /// <summary>
        /// Eye position, angles and distance of the working camera, copied when leaving
        /// ZoomMode.none and written back when returning to none.
        /// </summary>
        public static Vector3 beforeEye;
        public static float beforeW;
        public static float beforeH;
        public static float beforeLen;


        /// <summary>
        /// When true, the morph loop in Update keeps handling changed parts until none differ; when
        /// false, it handles at most one part per object per Update call.
        /// </summary>
        public static bool OneUpdateMorphSuccessFlg = false;
        /// <summary>
        /// Counts Update calls; the icon and panel-layout block runs once the count passes 10 and
        /// then resets it.
        /// </summary>
        public static int UpdateDelayCount = 0;

        /// <summary>
        /// Runs in a fixed order: a throttled UI refresh, then tool selection, then the blend for
        /// each object, then camera zoom and the window updates. The tag-type pass inside the
        /// per-object loop sets disabled tags to PropertyWindowType.NONE, and that is what keeps
        /// them out of every later blend, which all test tagNode.type.
        /// </summary>
        public static void Update()
        {
            ++UpdateDelayCount;

            // The counter goes 1, 2, …, 11; on the 11th call it exceeds 10, is reset to 0 and the
            // block runs, so the block fires on every 11th Update.
            if (UpdateDelayCount > 10)
            {
                UpdateDelayCount = 0;
                // foreach casts each child of the object list to UC_ObjectListNode and each child
                // of a tag panel to UC_Tag, so any other child type there would throw.
                foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
                {
                    //物体
                    foreach (UC_Tag tagNode in objNode.TagPanel.Children)
                    {
                        // A tag node keeps only its DataKey; the tag's state lives in AllData and
                        // is fetched for each tag.
                        Data data = AllData.GetData(tagNode.DataKey);
                        //鍵マークの設定
                        if (data._protect)
                        {
                            tagNode.LockEffect.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            tagNode.LockEffect.Visibility = Visibility.Hidden;
                        }

                        //チェックボックスの設定
                        if (data._enable)
                        {
                            // Enabled tags get a full-opacity icon and disabled ones 0.3. The
                            // overlay step below can set 0.3 again in the same pass.
                            tagNode.IconGrid.Opacity = 1;
                        }
                        else
                        {
                            tagNode.IconGrid.Opacity = 0.3f;
                        }

                        //有効化設定
                        bool disableFlg = false;
                        // The flag is true when the tag is disabled, or when its type is listed
                        // for its object's type: CAMERA objects list CAMERA tags, BOXMODEL objects
                        // list BOX, POSITION and IMPORT, and MODEL objects list POSITION, POSE,
                        // SCALE, MORPHING, HAND, FOOT, IMPORT and SKETCH. Any other object type
                        // leaves the flag false for enabled tags.
                        if (!data._enable)
                        {
                            disableFlg = true;
                        }
                        else
                        {
                            switch (objNode.type)
                            {
                                case PropertyWindowType.CAMERA:
                                    disableFlg = tagNode.type == PropertyWindowType.CAMERA;
                                    break;
                                case PropertyWindowType.BOXMODEL:
                                    disableFlg = tagNode.type == PropertyWindowType.BOX
                                        || tagNode.type == PropertyWindowType.POSITION
                                        || tagNode.type == PropertyWindowType.IMPORT;
                                                            
                                    break;
                                case PropertyWindowType.MODEL:
                                    disableFlg = tagNode.type == PropertyWindowType.POSITION
                                        || tagNode.type == PropertyWindowType.POSE
                                        || tagNode.type == PropertyWindowType.SCALE
                                        || tagNode.type == PropertyWindowType.MORPHING
                                        || tagNode.type == PropertyWindowType.HAND
                                        || tagNode.type == PropertyWindowType.FOOT
                                        || tagNode.type == PropertyWindowType.IMPORT
                                        || tagNode.type == PropertyWindowType.SKETCH;
                                    break;
                                default:
                                    break;
                            }
                        }
                        // A false flag means an enabled tag whose type its object does not list,
                        // so the overlay is shown and the icon dimmed. A true flag hides the
                        // overlay; for a disabled tag the dimming comes from the opacity step
                        // above.
                        if (disableFlg)
                        {
                            tagNode.DisableEffect.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            tagNode.DisableEffect.Visibility = Visibility.Visible;
                            tagNode.IconGrid.Opacity = 0.3f;
                        }
                    }
                }
                //スケッチ属性よみこみ
                if (SelectPropertyWindow == (int)PropertyWindowType.SKETCH)
                {
                    // Each UI write in these blocks sits behind a compare, so once the controls
                    // match the tool the refresh assigns nothing. The pen tool restores the pen
                    // drawing attributes, an opaque clickable colour picker and the pen thickness
                    // slider. The delete tool fades the picker to 0.2, stops it taking clicks and
                    // shows the delete slider instead.
                    if (SelectedToolType == TOOLTYPE.SKETCHTOOL_PEN)
                    {
                        if (MainWindow.window.SketchCanvas.DefaultDrawingAttributes != PropertyWindow_Sketch.DrawingAttributes_Pen)
                        {
                            MainWindow.window.SketchCanvas.DefaultDrawingAttributes = PropertyWindow_Sketch.DrawingAttributes_Pen;
                        }
                        if (MainWindow.window.SketchColorPicker.Opacity != 1)
                        {
                            MainWindow.window.SketchColorPicker.Opacity = 1;
                            MainWindow.window.SketchColorPicker.IsHitTestVisible = true;
                        }
                        if (MainWindow.window.SketchThicknessSlider_Pen.Visibility != Visibility.Visible)
                        {
                            MainWindow.window.SketchThicknessSlider_Pen.Visibility = Visibility.Visible;
                        }
                        if (MainWindow.window.SketchThicknessSlider_Del.Visibility != Visibility.Collapsed)
                        {
                            MainWindow.window.SketchThicknessSlider_Del.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (SelectedToolType == TOOLTYPE.SKETCHTOOL_DEL)
                    {
                        if (MainWindow.window.SketchCanvas.DefaultDrawingAttributes != PropertyWindow_Sketch.DrawingAttributes_Del)
                        {
                            MainWindow.window.SketchCanvas.DefaultDrawingAttributes = PropertyWindow_Sketch.DrawingAttributes_Del;
                        }
                        if (MainWindow.window.SketchColorPicker.Opacity != 0.2f)
                        {
                            MainWindow.window.SketchColorPicker.Opacity = 0.2f;
                            MainWindow.window.SketchColorPicker.IsHitTestVisible = false;
                        }
                        if (MainWindow.window.SketchThicknessSlider_Pen.Visibility != Visibility.Collapsed)
                        {
                            MainWindow.window.SketchThicknessSlider_Pen.Visibility = Visibility.Collapsed;
                        }
                        if (MainWindow.window.SketchThicknessSlider_Del.Visibility != Visibility.Visible)
                        {
                            MainWindow.window.SketchThicknessSlider_Del.Visibility = Visibility.Visible;
                        }
                    }
                }

                //手プロパティ
                if (SelectPropertyWindow == (int)PropertyWindowType.HAND)
                {
                    // While the library is open, the library grid replaces the main hand grid.
                    // When the main grid becomes visible again, the selected window and both
                    // camera windows are refreshed, so values changed while it was hidden appear.
                    if (PropertyWindow_Hand.LibraryWindowOpenFlg)
                    {
                        if (MainWindow.window.HandLibraryPropertyGrid.Visibility != Visibility.Visible)
                        {
                            MainWindow.window.HandLibraryPropertyGrid.Visibility = Visibility.Visible;
                        }

                        if (MainWindow.window.HandMainPropertyGrid.Visibility != Visibility.Collapsed)
                        {
                            MainWindow.window.HandMainPropertyGrid.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        if (MainWindow.window.HandLibraryPropertyGrid.Visibility != Visibility.Collapsed)
                        {
                            MainWindow.window.HandLibraryPropertyGrid.Visibility = Visibility.Collapsed;
                        }

                        if (MainWindow.window.HandMainPropertyGrid.Visibility != Visibility.Visible)
                        {
                            MainWindow.window.HandMainPropertyGrid.Visibility = Visibility.Visible;
                            SelectPropertyWindowAllChanged();
                        }
                    }
                }

                //足プロパティ
                if (SelectPropertyWindow == (int)PropertyWindowType.FOOT)
                {
                    // The same switch as for the hand panel, driven by
                    // PropertyWindow_Foot.LibraryWindowOpenFlg and the foot grids.
                    if (PropertyWindow_Foot.LibraryWindowOpenFlg)
                    {
                        if (MainWindow.window.FootLibraryPropertyGrid.Visibility != Visibility.Visible)
                        {
                            MainWindow.window.FootLibraryPropertyGrid.Visibility = Visibility.Visible;
                        }

                        if (MainWindow.window.FootMainPropertyGrid.Visibility != Visibility.Collapsed)
                        {
                            MainWindow.window.FootMainPropertyGrid.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        if (MainWindow.window.FootLibraryPropertyGrid.Visibility != Visibility.Collapsed)
                        {
                            MainWindow.window.FootLibraryPropertyGrid.Visibility = Visibility.Collapsed;
                        }

                        if (MainWindow.window.FootMainPropertyGrid.Visibility != Visibility.Visible)
                        {
                            MainWindow.window.FootMainPropertyGrid.Visibility = Visibility.Visible;
                            SelectPropertyWindowAllChanged();
                        }
                    }
                }
            

                //表情切替
                if (SelectPropertyWindow == (int)PropertyWindowType.MORPHING)
                {
                    // Picks the icon list for the body region of the current morph tool. Any other
                    // tool leaves sv null and all lists as they are.
                    ScrollViewer sv = null;
                    switch (SelectedToolType)
                    {
                        case TOOLTYPE.MORPHING_FACE:
                            sv = MainWindow.window.MorphIconScrollViewer1;
                            break;
                        case TOOLTYPE.MORPHING_CHEST:
                            sv = MainWindow.window.MorphIconScrollViewer2;
                            break;
                        case TOOLTYPE.MORPHING_STOMACH:
                            sv = MainWindow.window.MorphIconScrollViewer3;
                            break;
                        case TOOLTYPE.MORPHING_ARM:
                            sv = MainWindow.window.MorphIconScrollViewer4;
                            break;
                        case TOOLTYPE.MORPHING_LEG:
                            sv = MainWindow.window.MorphIconScrollViewer5;
                            break;
                        default:
                            break;
                    }


                    // Only when the chosen list is not yet visible are all five collapsed and the
                    // chosen one shown, which leaves exactly one list visible.
                    if (sv != null && sv.Visibility != Visibility.Visible)
                    {
                        MainWindow.window.MorphIconScrollViewer1.Visibility = Visibility.Collapsed;
                        MainWindow.window.MorphIconScrollViewer2.Visibility = Visibility.Collapsed;
                        MainWindow.window.MorphIconScrollViewer3.Visibility = Visibility.Collapsed;
                        MainWindow.window.MorphIconScrollViewer4.Visibility = Visibility.Collapsed;
                        MainWindow.window.MorphIconScrollViewer5.Visibility = Visibility.Collapsed;
                        sv.Visibility = Visibility.Visible;
                    }
                }
            }

            //レイアウトの変更時にボタンの有効無効を切り替え
            BackGroundTexture.CheckButtonVisibility();

            // Tool selection runs on every call, not only every 11th. The one-click
            // perspective-centre tool stays active while the custom camera's perspective type is
            // Fake and drops to Non otherwise. The two screenshot tools are left alone, and any
            // other tool is rebuilt from the selected window and its checked toggle buttons.
            if (SelectedToolType == TOOLTYPE.PERSCENTER_CLICKONCE)
            {
                if (CustomCamera.SelectPerspectiveType != CameraTagData.PerspectiveType.Fake)
                {
                    SelectedToolType = TOOLTYPE.Non;
                }
            }
            else if (SelectedToolType != TOOLTYPE.SCREENSHOT_MAINVIEW && SelectedToolType != TOOLTYPE.SCREENSHOT_CUSTOMCAMERAVIEW)
            {
                // Reset first, so a window with no matching case, or a toggle group with nothing
                // checked, leaves the tool at Non. The brief Non has no side effect, because the
                // setter only changes the cursor around PERSCENTER_CLICKONCE, which this branch
                // neither leaves nor enters.
                SelectedToolType = TOOLTYPE.Non;
                switch (SelectPropertyWindow)
                {
                    case (int)PropertyWindowType.SCALE:
                        SelectedToolType = TOOLTYPE.SCALE;
                        break;
                    case (int)PropertyWindowType.MORPHING:
                        if (MainWindow.window.MorphToolButton_face.IsChecked == true)
                        {
                            SelectedToolType = TOOLTYPE.MORPHING_FACE;
                        }
                        else if (MainWindow.window.MorphToolButton_chest.IsChecked == true)
                        {
                            SelectedToolType = TOOLTYPE.MORPHING_CHEST;
                        }
                        else if (MainWindow.window.MorphToolButton_stomach.IsChecked == true)
                        {
                            SelectedToolType = TOOLTYPE.MORPHING_STOMACH;
                        }
                        else if (MainWindow.window.MorphToolButton_arm.IsChecked == true)
                        {
                            SelectedToolType = TOOLTYPE.MORPHING_ARM;
                        }
                        else if (MainWindow.window.MorphToolButton_leg.IsChecked == true)
                        {
                            SelectedToolType = TOOLTYPE.MORPHING_LEG;
                        }
                        break;
                    case (int)PropertyWindowType.POSE:
                        SelectedToolType = TOOLTYPE.POSE;
                        break;
                    case (int)PropertyWindowType.POSITION:
                        SelectedToolType = TOOLTYPE.POSITION;
                        break;
                    case (int)PropertyWindowType.SKETCH:
                        if (MainWindow.window.SketchToolButton_Pen.IsChecked == true)
                        {
                            SelectedToolType = TOOLTYPE.SKETCHTOOL_PEN;
                        }
                        else if (MainWindow.window.SketchToolButton_Del.IsChecked == true)
                        {
                            SelectedToolType = TOOLTYPE.SKETCHTOOL_DEL;
                        }
                        break;
                    case (int)PropertyWindowType.HAND:
                        SelectedToolType = TOOLTYPE.HAND;
                        break;
                    case (int)PropertyWindowType.BOX:
                        if (MainWindow.window.BoxToolButton_Pen.IsChecked == true)
                        {
                            SelectedToolType = TOOLTYPE.BOXTOOL_PEN;
                        }
                        else if (MainWindow.window.BoxToolButton_Move.IsChecked == true)
                        {
                            SelectedToolType = TOOLTYPE.BOXTOOL_MOVE;
                        }
                        else if (MainWindow.window.BoxToolButton_Del.IsChecked == true)
                        {
                            SelectedToolType = TOOLTYPE.BOXTOOL_DEL;
                        }
                        break;
                    case (int)PropertyWindowType.IMPORT:
                        SelectedToolType = TOOLTYPE.IMPORT;
                        break;
                    case (int)PropertyWindowType.FOOT:
                        SelectedToolType = TOOLTYPE.FOOT;
                        break;
                    default:
                        break;
                }
            }

            // TCObject and the pose window are updated before the per-object pass reads tag counts
            // and poses.
            TCObject.Update();
            ((PropertyWindow_Pose)propertyWindowList[(int)PropertyWindowType.POSE]).Update();

            //全物体の更新
            foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
            {
                // objNode.Update runs first, so the TagCount values read next come after it.
                objNode.Update();

                int positionCount = objNode.TagCount[(int)PropertyWindowType.POSITION];
                int handCount = objNode.TagCount[(int)PropertyWindowType.HAND];
                int footCount = objNode.TagCount[(int)PropertyWindowType.FOOT];

                // For non-camera objects, tag types are rewritten from their data on every call:
                // enabled tags take their data's BaseDataType and disabled ones NONE.
                if (objNode.type != PropertyWindowType.CAMERA)
                {
                    foreach (UC_Tag tagNode in objNode.TagPanel.Children)
                    {
                        Data tagData = AllData.GetData(tagNode.DataKey);
                        if (tagData._enable)
                        {
                            tagNode.type = tagData.BaseDataType;
                        }
                        else
                        {
                            tagNode.type = PropertyWindowType.NONE;
                        }
                    }
                }
                // Averages the per-bone scale and the start and end offsets of all SCALE tags with
                // equal weight 1/n; for example, two tags scaling a bone by 1 and by 2 give 1.5.
                // With no SCALE tags, every bone gets scale 1 and zero offsets.
                if (objNode.type == PropertyWindowType.MODEL)
                {//サイズ変更どうりく
                    Vector3 defaultScale = new Vector3(1f, 1f, 1f);
                    Vector3[] scaleList = new Vector3[Contents.baseBoneData.BoneCount];
                    Vector3[] startOffsetList = new Vector3[Contents.baseBoneData.BoneCount];
                    Vector3[] endOffsetList = new Vector3[Contents.baseBoneData.BoneCount];
                    for (int i = 0; i < Contents.baseBoneData.BoneCount; i++)
                    {
                        scaleList[i] = Vector3.Zero;
                        startOffsetList[i] = Vector3.Zero;
                        endOffsetList[i] = Vector3.Zero;
                    }

                    // Kept as a float so that 1.0 / scaleCount below yields a float weight.
                    float scaleCount = objNode.TagCount[(int)PropertyWindowType.SCALE];
                    if (scaleCount == 0)
                    {
                        for (int i = 0; i < Contents.baseBoneData.BoneCount; i++)
                        {
                            scaleList[i] = defaultScale;
                        }
                    }
                    else
                    {
                        // Each tag's values are multiplied by this weight and summed, so the three
                        // arrays end up as plain means.
                        float scaleWeight = (float)(1.0 / scaleCount);
                        foreach (UC_Tag tagNode in objNode.TagPanel.Children)
                        {
                            if (tagNode.type == PropertyWindowType.SCALE)
                            {
                                ScaleTagData scaleTag = (ScaleTagData)AllData.GetData(tagNode.DataKey);
                                for (int i = 0; i < Contents.baseBoneData.BoneCount; i++)
                                {
                                    scaleList[i] += scaleTag.scaleData[i] * scaleWeight;

                                    startOffsetList[i] += scaleTag.startOffsetData[i] * scaleWeight;
                                    endOffsetList[i] += scaleTag.endOffsetData[i] * scaleWeight;
                                }
                            }
                        }
                    }
                    // Compared bone by bone. On the first difference, all three node arrays are
                    // replaced with copies, PropertyWindow_Pose.ChangeScaleAction is called once
                    // and the loop stops. When nothing differs, the node keeps its arrays and no
                    // scale action runs.
                    for (int i = 0; i < Contents.baseBoneData.BoneCount; i++)
                    {
                        if (objNode.scaleData[i] != scaleList[i] || objNode.scaleStartOffsetData[i] != startOffsetList[i]
                            || objNode.scaleEndOffsetData[i] != endOffsetList[i])
                        {
                            objNode.scaleData = (Vector3[])scaleList.Clone();
                            objNode.scaleStartOffsetData = (Vector3[])startOffsetList.Clone();
                            objNode.scaleEndOffsetData = (Vector3[])endOffsetList.Clone();
                            PropertyWindow_Pose.ChangeScaleAction(objNode);
                            break;
                        }
                    }
                }
                // MODEL and BOXMODEL objects take their world matrix from their POSITION tags, or
                // the identity when there are none. Positions are averaged with weight 1/n. Each
                // rotation is slerped from the identity by 1/n and multiplied onto the running
                // result, so two tags turning 90° about the same axis add 45° each for 90°, and
                // one 90° tag plus one unrotated tag give 45°.
                if (objNode.type == PropertyWindowType.MODEL || objNode.type == PropertyWindowType.BOXMODEL)
                {//移動どうりく
                    Vector3 pos = Vector3.Zero;
                    Quaternion rot = Quaternion.Identity;
                    if (positionCount == 0)
                    {
                        objNode.worldMatrix = Matrix.Identity;
                    }
                    else
                    {
                        float posWeight = (float)(1.0 / positionCount);

                        foreach (UC_Tag cn in objNode.TagPanel.Children)
                        {
                            if (cn.type == PropertyWindowType.POSITION)
                            {
                                PositionTagData posTag = (PositionTagData)AllData.GetData(cn.DataKey);
                                pos.X += posTag.Pos_X * posWeight;
                                pos.Y += posTag.Pos_Y * posWeight;
                                pos.Z += posTag.Pos_Z * posWeight;

                                rot = Quaternion.Slerp(Quaternion.Identity, posTag.RotQua, posWeight) * rot;
                            }
                        }
                        // Rotation comes before translation, so the object turns about its own
                        // origin and is then moved to pos.
                        objNode.worldMatrix = Matrix.CreateFromQuaternion(rot) * Matrix.CreateTranslation(pos);
                    }
                }
                if (objNode.type == PropertyWindowType.MODEL)
                {//表情
                    // morphData has the same shape as ModelParts.targetModel, one row per body
                    // part and one weight per target model, starting at zero.
                    float[][] morphData = new float[ModelParts.targetModel.Length][];
                    for (int i = 0; i < morphData.Count(); i++)
                    {
                        morphData[i] = new float[ModelParts.targetModel[i].Length];
                    }
                    // Weights of all MORPHING tags are summed here, not averaged.
                    foreach (UC_Tag cn in objNode.TagPanel.Children)
                    {
                        if (cn.type == PropertyWindowType.MORPHING)
                        {
                            MorphingTagData morphTag = (MorphingTagData)AllData.GetData(cn.DataKey);
                            for (int i = 0; i < morphData.Count(); i++)
                            {
                                for (int i2 = 0; i2 < morphData[i].Count(); i2++)
                                {
                                    morphData[i][i2] += morphTag.GetMorphingData(i, i2);
                                }
                            }
                        }
                    }
                    int changeCount;
                    // Each pass finds the first part whose summed weights differ from the weights
                    // last applied, rebuilds that part's vertices and records the new weights.
                    // changeCount is the number of differing models in that part, and partIndex
                    // and modelIndex point at the last differing one. Later parts wait for another
                    // pass or the next Update.
                    do
                    {
                        int partIndex = -1;
                        int modelIndex = -1;
                        changeCount = 0;
                        // Iterates beforeMorphingData, so its part and model counts must match
                        // morphData for the indexing to stay in range.
                        for (int i = 0; i < objNode.beforeMorphingData.Length; i++)
                        {
                            for (int i2 = 0; i2 < objNode.beforeMorphingData[i].Length; i2++)
                            {
                                if (objNode.beforeMorphingData[i][i2] != morphData[i][i2])
                                {
                                    changeCount++;
                                    partIndex = i;
                                    modelIndex = i2;
                                }
                            }
                            if (changeCount != 0)
                            {
                                break;
                            }
                        }

                        if (changeCount != 0)
                        {
                            // otherTotal sums the weights of every model in the part except the
                            // changed one.
                            int modelCount = ModelParts.targetModel[partIndex].Count();
                            float otherTotal = 0f;
                            for (int i = 0; i < modelCount; i++)
                            {
                                if (i != modelIndex)
                                {
                                    otherTotal += morphData[partIndex][i];
                                }
                            }
                            // When every weight of the part is zero, MakeVertex gets the part's
                            // first target model at weight 1 and no second source, and the cached
                            // blend is dropped because it no longer matches.
                            if (otherTotal == 0 && morphData[partIndex][modelIndex] == 0)
                            {
                                PropertyWindow_Morphing.MakeVertex((ModelParts.MorphParts)partIndex,
                                    ModelParts.vertexList[ModelParts.targetModel[partIndex][0]], 1f, null, 0f, objNode.GetVertexData_write());
                                objNode.tempVertexData = null;
                            }
                            else
                            {
                                //一個だけ変更している場合は高速化処理
                                if (changeCount == 1 && partIndex == objNode.beforeIndex1 && modelIndex == objNode.beforeIndex2 && objNode.tempVertexData != null)
                                {
                                    // Fast path, taken when the only change is the same model that
                                    // changed on the previous pass and a cache exists.
                                    // tempVertexData then holds the normalised blend of the other
                                    // models, so one MakeVertex call is enough. With the others
                                    // summing to 0.6 and the changed weight at 0.4, the target
                                    // gets changedRate 0.4 and the cache tempRate 0.6. A changed
                                    // weight of 0 copies the cache straight back.
                                    otherTotal += morphData[partIndex][modelIndex];
                                    float changedValue = morphData[partIndex][modelIndex];
                                    if (changedValue == 0)
                                    {
                                        objNode.tempVertexData.CopyTo(objNode.GetVertexData_write(), 0);
                                    }
                                    else
                                    {
                                        float changedRate = changedValue / otherTotal;
                                        float tempRate = 1f - changedRate;
                                        PropertyWindow_Morphing.MakeVertex((ModelParts.MorphParts)partIndex,
                                                ModelParts.vertexList[ModelParts.targetModel[partIndex][modelIndex]],
                                                changedRate, objNode.tempVertexData, tempRate, objNode.GetVertexData_write());
                                    }
                                }
                                else
                                {
                                    // Slow path: when other models carry weight, their vertices
                                    // are blended into the write buffer using shares of
                                    // otherTotal. The first is written with no second source; each
                                    // later one is added to the running buffer, which keeps weight
                                    // 1. The result is copied into tempVertexData for the fast
                                    // path on later passes. With otherTotal 0 this block is
                                    // skipped.
                                    if (otherTotal != 0)
                                    {
                                        bool firstFlg = true;
                                        for (int i = 0; i < modelCount; i++)
                                        {
                                            if (i != modelIndex)
                                            {
                                                // Each share is the model's weight over otherTotal,
                                                // so the shares add up to 1; weights 0.2 and 0.6
                                                // give 0.25 and 0.75.
                                                float partRate = morphData[partIndex][i] / otherTotal;
                                                VertexC4D_baseModel[] srcVertex = ModelParts.vertexList[ModelParts.targetModel[partIndex][i]];
                                                VertexC4D_baseModel[] dstVertex = objNode.GetVertexData_write();
                                                if (firstFlg)
                                                {
                                                    PropertyWindow_Morphing.MakeVertex((ModelParts.MorphParts)partIndex,
                                                            srcVertex, partRate, null, 0, dstVertex);
                                                }
                                                else
                                                {
                                                    PropertyWindow_Morphing.MakeVertex((ModelParts.MorphParts)partIndex,
                                                            dstVertex, 1f, srcVertex, partRate, dstVertex);
                                                }
                                                firstFlg = false;
                                            }
                                        }
                                        if (objNode.tempVertexData == null)
                                        {
                                            // The cache is allocated once per node, sized like the
                                            // read buffer, and refilled on every slow pass.
                                            objNode.tempVertexData = new VertexC4D_baseModel[objNode.GetVertexData_read().Length];
                                        }
                                        objNode.GetVertexData_read().CopyTo(objNode.tempVertexData, 0);
                                    }
                                    {
                                        // The changed model is then mixed in at addRate = w /
                                        // (others + w), while the buffer keeps 1 − addRate. With
                                        // no other weight, addRate is 1 and the buffer becomes the
                                        // changed model alone; a zero weight leaves the buffer as
                                        // the others' blend.
                                        float irekae = morphData[partIndex][modelIndex];
                                        if (irekae != 0)
                                        {
                                            float addRate = irekae / (otherTotal + irekae);
                                            float baseRate = 1f - addRate;
                                            VertexC4D_baseModel[] vertex = objNode.GetVertexData_write();
                                            PropertyWindow_Morphing.MakeVertex((ModelParts.MorphParts)partIndex,
                                                ModelParts.vertexList[ModelParts.targetModel[partIndex][modelIndex]],
                                                addRate, vertex, baseRate, vertex);
                                        }
                                    }
                                }

                                // A weighted sum of normals is generally not unit length, so each
                                // normal is rescaled over the vertex count of the base model's
                                // first mesh part. A zero normal normalises to NaN and is replaced
                                // with Vector3.Backward.
                                VertexC4D_baseModel[] vertexData = objNode.GetVertexData_write();
                                for (int i = 0; i < Contents.baseModel.Meshes[0].MeshParts[0].NumVertices; i++)
                                {
                                    vertexData[i].Normal = Vector3.Normalize(vertexData[i].Normal);
                                    if (float.IsNaN(vertexData[i].Normal.X))
                                    {
                                        vertexData[i].Normal = Vector3.Backward;
                                    }
                                }
                            }
                            // Only the processed part's weights are recorded, which makes the next
                            // pass move on to the next differing part. beforeIndex1 and
                            // beforeIndex2 let the following pass recognise a repeat change of the
                            // same model for the fast path.
                            objNode.beforeMorphingData[partIndex] = (float[])morphData[partIndex].Clone();
                            objNode.beforeIndex1 = partIndex;
                            objNode.beforeIndex2 = modelIndex;
                        }

                    } while (OneUpdateMorphSuccessFlg && (changeCount != 0));

                }
                // Every ControlObject of every enabled POSE tag updates the node. PoseUpdate then
                // runs for each object, whatever its type.
                if (objNode.type == PropertyWindowType.MODEL)
                {
                    foreach (UC_Tag cn in objNode.TagPanel.Children)
                    {
                        if (cn.type == PropertyWindowType.POSE)
                        {
                            PoseTagData poseData = (PoseTagData)AllData.GetData(cn.DataKey);
                            foreach (ControlObject cs in poseData.ControlList)
                            {
                                cs.Update(objNode, poseData);
                            }
                        }
                    }
                }
                objNode.PoseUpdate();
                // Default hand geometry is hidden while at least one HAND tag is active; draw
                // indices are rebuilt only when that state flips.
                if (objNode.type == PropertyWindowType.MODEL && objNode.HideDefaultHandFlg != handCount > 0)
                {
                    objNode.HideDefaultHandFlg = handCount > 0;
                    objNode.RemakeDrawIndices();
                }
                // HAND tag bend values are averaged with weight 1/n into one array for both hands.
                // makeHandUserTransform reads the left hand from its first half and the right hand
                // from the half after it.
                if (objNode.type == PropertyWindowType.MODEL && handCount > 0)
                {//手作成
                    float[] handData = new float[HandTagData.HAND_BEND_COUNT];
                    float handWeight = (float)(1.0 / handCount);
                    foreach (UC_Tag cn in objNode.TagPanel.Children)
                    {
                        if (cn.type == PropertyWindowType.HAND)
                        {
                            HandTagData handTag = (HandTagData)AllData.GetData(cn.DataKey);
                            for (int i = 0; i < HandTagData.HAND_BEND_COUNT; i++)
                            {
                                handData[i] += handTag.bendRangeList[i] * handWeight;
                            }
                        }
                    }

                    bool changedFlg = false;
                    for (int i = 0; i < HandTagData.HAND_BEND_COUNT; i++)
                    {
                        if (objNode.beforeHandData[i] != handData[i])
                        {
                            changedFlg = true;
                            break;
                        }
                    }
                    // Bone transforms are rebuilt only when the averaged bends differ from those
                    // last used, or when the matrix arrays do not exist yet, as on the first call.
                    // The root takes the bind pose moved 0.7 along −Z. Each later bone combines
                    // its user rotation, its bind pose and its parent's accumulated transform
                    // found through SkeletonHierarchy, so each parent index must be lower than its
                    // child's to be filled first.
                    if (changedFlg || objNode.leftHandMat == null || objNode.rightHandMat == null)
                    {
                        objNode.beforeHandData = (float[])handData.Clone();
                        // New arrays are sized to the hand skeleton on each rebuild; the
                        // skin-matrix step below fills the two matrix arrays.
                        objNode.leftHandMat = new Matrix[Contents.handBoneData.BoneCount];
                        objNode.rightHandMat = new Matrix[Contents.handBoneData.BoneCount];
                        objNode.leftHandRT = new PipelineLibrary.QuatTransform[Contents.handBoneData.BoneCount];
                        objNode.rightHandRT = new PipelineLibrary.QuatTransform[Contents.handBoneData.BoneCount];
                        PipelineLibrary.QuatTransform[] temp = makeHandUserTransform(handData, false);
                        PipelineLibrary.QuatTransform[] temp2 = makeHandUserTransform(handData, true);
                        PipelineLibrary.QuatTransform startPose = Contents.handBoneData.BindPose[0];
                        startPose.Translation.Z -= 0.7f;
                        objNode.leftHandRT[0] = temp[0] * startPose;
                        objNode.rightHandRT[0] = temp2[0] * startPose;
                        for (int i = 1; i < Contents.handBoneData.BoneCount; i++)
                        {
                            objNode.leftHandRT[i] = temp[i] * Contents.handBoneData.BindPose[i] * objNode.leftHandRT[Contents.handBoneData.SkeletonHierarchy[i]];
                            objNode.rightHandRT[i] = temp2[i] * Contents.handBoneData.BindPose[i] * objNode.rightHandRT[Contents.handBoneData.SkeletonHierarchy[i]];
                        }
                    }

                    // Placing the hands needs the body's reverse transforms; until
                    // AfterReverseTransform exists, the hand world matrices keep their previous
                    // values. Each hand sits at the body bone given by leftIndex or rightIndex.
                    // Its rotation is the object rotation (worldMatrix without translation) times
                    // the bone rotation times the hand's start rotation, its position is the
                    // scale-offset bone position taken into world space, and its scale is the
                    // bone's blended scale times HandStartScale.
                    if (objNode.AfterReverseTransform != null)
                    {
                        int leftIndex = 12;
                        int rightIndex = 17;

                        Matrix rotMat = objNode.worldMatrix;
                        rotMat.Translation = Vector3.Zero;
                        Quaternion leftRot = Quaternion.CreateFromRotationMatrix(rotMat) * objNode.AfterReverseTransform[leftIndex].Rotation * PropertyWindow_Hand.leftHandStartQT;
                        Vector3 leftPos = Vector3.Transform(objNode.AfterScaleOffsetReverseTransform[leftIndex].Translation, objNode.worldMatrix);
                        Vector3 leftScale = objNode.scaleData[leftIndex] * PropertyWindow_Hand.HandStartScale;
                        objNode.leftHandWorld = Matrix.CreateScale(leftScale) * Matrix.CreateFromQuaternion(leftRot) * Matrix.CreateTranslation(leftPos);

                        Quaternion rightRot = Quaternion.CreateFromRotationMatrix(rotMat) * objNode.AfterReverseTransform[rightIndex].Rotation * PropertyWindow_Hand.rightHandStartQT;
                        Vector3 rightPos = Vector3.Transform(objNode.AfterScaleOffsetReverseTransform[rightIndex].Translation, objNode.worldMatrix);
                        Vector3 rightScale = objNode.scaleData[rightIndex] * PropertyWindow_Hand.HandStartScale;
                        // Negating X mirrors the right hand, which is built from the same hand
                        // bone data as the left.
                        rightScale.X *= -1;
                        objNode.rightHandWorld = Matrix.CreateScale(rightScale) * Matrix.CreateFromQuaternion(rightRot) * Matrix.CreateTranslation(rightPos);
                    }
                }
                // Skin matrices are recomputed on every call from the cached transforms: the
                // inverse bind pose, then the bone's rotation, then its translation.
                if (objNode.type == PropertyWindowType.MODEL && handCount > 0)
                {
                    for (int i = 0; i < Contents.handBoneData.BoneCount; i++)
                    {
                        objNode.leftHandMat[i] = Contents.handInverseBindPoseMatrix[i] * (Matrix.CreateFromQuaternion(objNode.leftHandRT[i].Rotation)
                            * Matrix.CreateTranslation(objNode.leftHandRT[i].Translation));
                        objNode.rightHandMat[i] = Contents.handInverseBindPoseMatrix[i] * (Matrix.CreateFromQuaternion(objNode.rightHandRT[i].Rotation)
                            * Matrix.CreateTranslation(objNode.rightHandRT[i].Translation));
                    }
                }
                // The same hide-and-rebuild switch as for the hands, driven by the FOOT tag count.
                if (objNode.type == PropertyWindowType.MODEL && objNode.HideDefaultFootFlg != footCount > 0)
                {
                    objNode.HideDefaultFootFlg = footCount > 0;
                    objNode.RemakeDrawIndices();
                }
                // Foot bends are averaged like hand bends. Each tag's AnkleScale text goes through
                // DeepCopy.floatParse with 100f, then is multiplied by 0.01 and the tag weight, so
                // one tag with 150 gives 1.5, and two tags with 100 and 50 give 0.75.
                if (objNode.type == PropertyWindowType.MODEL && footCount > 0)
                {//足作成
                    float[] footData = new float[FootTagData.FOOT_BEND_COUNT];
                    float ankleScale = 0;
                    
                    float footWeight = (float)(1.0 / footCount);
                    foreach (UC_Tag cn in objNode.TagPanel.Children)
                    {
                        if (cn.type == PropertyWindowType.FOOT)
                        {
                            FootTagData footTag = (FootTagData)AllData.GetData(cn.DataKey);
                            for (int i = 0; i < FootTagData.FOOT_BEND_COUNT; i++)
                            {
                                footData[i] += footTag.bendRangeList[i] * footWeight;
                            }
                            ankleScale += DeepCopy.floatParse(footTag.AnkleScale, 100f) * 0.01f * footWeight;
                        }
                    }

                    bool changedFlg = false;
                    for (int i = 0; i < FootTagData.FOOT_BEND_COUNT; i++)
                    {
                        if (objNode.beforeFootData[i] != footData[i])
                        {
                            changedFlg = true;
                            break;
                        }
                    }
                    // A changed ankle scale alone also counts as a change, so the stored inputs
                    // stay in step with it.
                    if (objNode.beforeAnkleScale != ankleScale)
                    {
                        changedFlg = true;
                    }


                    if (changedFlg || objNode.leftFootMat == null || objNode.rightFootMat == null)
                    {
                        objNode.beforeFootData = (float[])footData.Clone();

                        objNode.beforeAnkleScale = ankleScale;
                        objNode.leftFootMat = new Matrix[Contents.footBoneData.BoneCount];
                        objNode.rightFootMat = new Matrix[Contents.footBoneData.BoneCount];
                        objNode.leftFootRT = new PipelineLibrary.QuatTransform[Contents.footBoneData.BoneCount];
                        objNode.rightFootRT = new PipelineLibrary.QuatTransform[Contents.footBoneData.BoneCount];
                        PipelineLibrary.QuatTransform[] temp = makeFootUserTransform(footData, false);
                        PipelineLibrary.QuatTransform[] temp2 = makeFootUserTransform(footData, true);
                        // The foot root starts from the bind pose moved by
                        // PropertyWindow_Foot.FootStartOffset; later bones chain to their parents
                        // as for the hand.
                        PipelineLibrary.QuatTransform startPose = Contents.footBoneData.BindPose[0];
                        startPose.Translation += PropertyWindow_Foot.FootStartOffset;
                        objNode.leftFootRT[0] = temp[0] * startPose;
                        objNode.rightFootRT[0] = temp2[0] * startPose;
                        for (int i = 1; i < Contents.footBoneData.BoneCount; i++)
                        {
                            objNode.leftFootRT[i] = temp[i] * Contents.footBoneData.BindPose[i] * objNode.leftFootRT[Contents.footBoneData.SkeletonHierarchy[i]];
                            objNode.rightFootRT[i] = temp2[i] * Contents.footBoneData.BindPose[i] * objNode.rightFootRT[Contents.footBoneData.SkeletonHierarchy[i]];
                        }
                    }

                    // Placed at body bones leftIndex and rightIndex, using the same rotation,
                    // position and mirrored-X scale scheme as the hands, with the foot start
                    // rotations and FootStartScale.
                    if (objNode.AfterReverseTransform != null)
                    {
                        int leftIndex = 21;
                        int rightIndex = 25;

                        Matrix rotMat = objNode.worldMatrix;
                        rotMat.Translation = Vector3.Zero;
                        Quaternion leftRot = Quaternion.CreateFromRotationMatrix(rotMat) * objNode.AfterReverseTransform[leftIndex].Rotation * PropertyWindow_Foot.leftFootStartQT;
                        Vector3 leftPos = Vector3.Transform(objNode.AfterScaleOffsetReverseTransform[leftIndex].Translation, objNode.worldMatrix);
                        Vector3 leftScale = objNode.scaleData[leftIndex] * PropertyWindow_Foot.FootStartScale;
                        objNode.leftFootWorld = Matrix.CreateScale(leftScale) * Matrix.CreateFromQuaternion(leftRot) * Matrix.CreateTranslation(leftPos);

                        Quaternion rightRot = Quaternion.CreateFromRotationMatrix(rotMat) * objNode.AfterReverseTransform[rightIndex].Rotation * PropertyWindow_Foot.rightFootStartQT;
                        Vector3 rightPos = Vector3.Transform(objNode.AfterScaleOffsetReverseTransform[rightIndex].Translation, objNode.worldMatrix);
                        Vector3 rightScale = objNode.scaleData[rightIndex] * PropertyWindow_Foot.FootStartScale;
                        rightScale.X *= -1;
                        objNode.rightFootWorld = Matrix.CreateScale(rightScale) * Matrix.CreateFromQuaternion(rightRot) * Matrix.CreateTranslation(rightPos);
                    }

                    if (objNode.type == PropertyWindowType.MODEL && footCount > 0)
                    {
                        for (int i = 0; i < Contents.footBoneData.BoneCount; i++)
                        {
                            // Only the root bone gets an extra Y scale of FootStartAnkleScale ×
                            // beforeAnkleScale, applied before its rotation and translation. The
                            // children's matrices come from the RT chain, which does not contain
                            // this scale.
                            if (i == 0)
                            {
                                Matrix ankleScleMat = Matrix.CreateScale(1, PropertyWindow_Foot.FootStartAnkleScale * objNode.beforeAnkleScale, 1);
                                objNode.leftFootMat[i] = Contents.footInverseBindPoseMatrix[i] * (ankleScleMat * Matrix.CreateFromQuaternion(objNode.leftFootRT[i].Rotation)
                                    * Matrix.CreateTranslation(objNode.leftFootRT[i].Translation));
                                objNode.rightFootMat[i] = Contents.footInverseBindPoseMatrix[i] * (ankleScleMat * Matrix.CreateFromQuaternion(objNode.rightFootRT[i].Rotation)
                                    * Matrix.CreateTranslation(objNode.rightFootRT[i].Translation));


                            }
                            else
                            {
                                objNode.leftFootMat[i] = Contents.footInverseBindPoseMatrix[i] * (Matrix.CreateFromQuaternion(objNode.leftFootRT[i].Rotation)
                                    * Matrix.CreateTranslation(objNode.leftFootRT[i].Translation));
                                objNode.rightFootMat[i] = Contents.footInverseBindPoseMatrix[i] * (Matrix.CreateFromQuaternion(objNode.rightFootRT[i].Rotation)
                                    * Matrix.CreateTranslation(objNode.rightFootRT[i].Translation));
                            }
                        }
                    }
                }
                // Runs for IMPORT tags under objects of any type, including BOXMODEL objects; tags
                // of other types are skipped.
                foreach (UC_Tag cn in objNode.TagPanel.Children)
                {
                    if (cn.type == PropertyWindowType.IMPORT)
                    {
                        ImportTagData importData = AllData.GetData(cn.DataKey) as ImportTagData;


                        Matrix rotMat = objNode.worldMatrix;
                        rotMat.Translation = Vector3.Zero;
                        // tempFreezeFlg holds the freeze state seen on the last check, or null
                        // before the first check. When FreezeFlg flips, localOffset is converted
                        // so that the item keeps its world placement. Freezing turns an offset
                        // relative to the follow bone (MODEL) or the object origin (other types)
                        // into a world transform: position = bone position + offset rotated by the
                        // bone rotation. Unfreezing reverses this, rotating (world − bone
                        // position) by the inverse bone rotation. On the first check nothing is
                        // converted and the state is only recorded.
                        bool? tempFreeze = importData.tempFreezeFlg;
                        bool freeze = importData.FreezeFlg;
                        if (tempFreeze != freeze)
                        {
                            if (importData.tempFreezeFlg != null)
                            {
                                //貼り付け状態に切り替わったとき
                                if (importData.FreezeFlg)
                                {
                                    if (objNode.type == PropertyWindowType.MODEL)
                                    {
                                        int id = importData.FollowBone;
                                        //オフセット位置（+追従ボーンの行列で逆変換）
                                        Vector3 bonePos = Vector3.Transform(objNode.AfterScaleOffsetReverseTransform[id].Translation, objNode.worldMatrix);
                                        //回転（貼り付け位置はワールドのものに）
                                        Quaternion boneRot = Quaternion.CreateFromRotationMatrix(rotMat) * objNode.AfterScaleOffsetReverseTransform[id].Rotation;
                                        //オフセット状態の変換行列からオフセットを取り出す
                                        Vector3 offsetPos = bonePos + Vector3.Transform(importData.localOffset.Translation, boneRot);
                                        //回転
                                        Quaternion offsetRot = boneRot * importData.localOffset.Rotation;

                                        // The converted offset is written back through
                                        // AllData.SetData, passing the tag's own protect flag.
                                        AllData.SetData(importData, "localOffset", new PipelineLibrary.QuatTransform(offsetRot, offsetPos), importData._protect);
                                    }
                                    else
                                    {
                                        //オフセット位置（+追従ボーンの行列で逆変換）
                                        Vector3 bonePos = objNode.worldMatrix.Translation;
                                        //回転（貼り付け位置はワールドのものに）
                                        Quaternion boneRot = Quaternion.CreateFromRotationMatrix(rotMat);
                                        //オフセット状態の変換行列からオフセットを取り出す
                                        Vector3 offsetPos = bonePos + Vector3.Transform(importData.localOffset.Translation, boneRot);
                                        //回転
                                        Quaternion offsetRot = boneRot * importData.localOffset.Rotation;

                                        AllData.SetData(importData, "localOffset", new PipelineLibrary.QuatTransform(offsetRot, offsetPos), importData._protect);

                                    }
                                }
                                else
                                {
                                    if (objNode.type == PropertyWindowType.MODEL)
                                    {
                                        int id = importData.FollowBone;

                                        //オフセット位置（+追従ボーンの行列で逆変換）
                                        Vector3 bonePos = Vector3.Transform(objNode.AfterScaleOffsetReverseTransform[id].Translation, objNode.worldMatrix);
                                        //回転（貼り付け位置はワールドのものに）
                                        Quaternion boneRot = Quaternion.CreateFromRotationMatrix(rotMat) * objNode.AfterScaleOffsetReverseTransform[id].Rotation;
                                        Quaternion boneRotInv = Quaternion.Inverse(boneRot);

                                        //回転
                                        Quaternion offsetRot = boneRotInv * importData.localOffset.Rotation;
                                        //オフセット状態の変換行列からオフセットを取り出す
                                        Vector3 offsetPos = Vector3.Transform(importData.localOffset.Translation - bonePos, boneRotInv);
                                        AllData.SetData(importData, "localOffset", new PipelineLibrary.QuatTransform(offsetRot, offsetPos), importData._protect);
                                    }
                                    else
                                    {
                                        //オフセット位置（+追従ボーンの行列で逆変換）
                                        Vector3 bonePos = objNode.worldMatrix.Translation;
                                        //回転（貼り付け位置はワールドのものに）
                                        Quaternion boneRot = Quaternion.CreateFromRotationMatrix(rotMat);
                                        Quaternion boneRotInv = Quaternion.Inverse(boneRot);

                                        //回転
                                        Quaternion offsetRot = boneRotInv * importData.localOffset.Rotation;
                                        //オフセット状態の変換行列からオフセットを取り出す
                                        Vector3 offsetPos = Vector3.Transform(importData.localOffset.Translation - bonePos, boneRotInv);
                                        AllData.SetData(importData, "localOffset", new PipelineLibrary.QuatTransform(offsetRot, offsetPos), importData._protect);
                                    }
                                }
                            }
                            importData.tempFreezeFlg = importData.FreezeFlg;
                        }

                        // Frozen items use localOffset directly as their world transform and do
                        // not move with the object. Free items rebuild it from the follow bone or
                        // the object on each call, so they follow it.
                        Quaternion drawRot = Quaternion.Identity;
                        Vector3 drawPos = Vector3.Zero;
                        if (importData.FreezeFlg)
                        {
                            //オフセットマトリクス

                            drawPos = importData.localOffset.Translation;
                            drawRot = importData.localOffset.Rotation;

                        }
                        else
                        {
                            if (objNode.type == PropertyWindowType.MODEL)
                            {
                                int id = importData.FollowBone;

                                //オフセット位置（+追従ボーンの行列で逆変換）
                                Vector3 bonePos = Vector3.Transform(objNode.AfterScaleOffsetReverseTransform[id].Translation, objNode.worldMatrix);
                                //回転（貼り付け位置はワールドのものに）
                                Quaternion boneRot = Quaternion.CreateFromRotationMatrix(rotMat) * objNode.AfterScaleOffsetReverseTransform[id].Rotation;

                                //変換行列にオフセットを追加
                                drawPos = bonePos + Vector3.Transform(importData.localOffset.Translation, boneRot);
                                //回転
                                drawRot = boneRot * importData.localOffset.Rotation;
                            }
                            else
                            {
                                //オフセット位置（+追従ボーンの行列で逆変換）
                                Vector3 bonePos = objNode.worldMatrix.Translation;
                                //回転（貼り付け位置はワールドのものに）
                                Quaternion boneRot = Quaternion.CreateFromRotationMatrix(rotMat);

                                //変換行列にオフセットを追加
                                drawPos = bonePos + Vector3.Transform(importData.localOffset.Translation, boneRot);
                                //回転
                                drawRot = boneRot * importData.localOffset.Rotation;
                            }
                        }
                        // The item's scale is its Scale text through DeepCopy.floatParse with 1f.
                        // The manipulator treats the ImportManipuratorRange setting as a
                        // percentage, so 50 draws it at half size, with the same rotation and
                        // position.
                        importData.DrawMat = Matrix.CreateScale(DeepCopy.floatParse(importData.Scale, 1f))
                            * Matrix.CreateFromQuaternion(drawRot) * Matrix.CreateTranslation(drawPos);
                        importData.ManipulatorDrawMat =
                            Matrix.CreateScale(Interface.Properties.Settings.Default.ImportManipuratorRange / 100f)
                            * Matrix.CreateFromQuaternion(drawRot) * Matrix.CreateTranslation(drawPos);
                        // Smoothing is re-applied only when Smooth differs from tempSmooth.
                        if (importData.tempSmooth != importData.Smooth)
                        {
                            PropertyWindow_Import.SetSmooth(importData);
                        }
                    }
                }
            }
            //カメラのズーム値を更新
            ChangeZoomCamera();

            //遷移後の更新
            ((PropertyWindow_Box)propertyWindowList[(int)PropertyWindowType.BOX]).Update();
            ((PropertyWindow_Import)propertyWindowList[(int)PropertyWindowType.IMPORT]).Update();
            ((PropertyWindow_Sketch)propertyWindowList[(int)PropertyWindowType.SKETCH]).Update();

            // These run last, after every object's matrices and vertex data for this call are
            // final.
            EffectAdmin.Update();

            //アプリスタート時の最終処理
            AppStartFunction.AfterPropertyUpdate();
        }
        /// <summary>
        /// Re-evaluates only selected MODEL objects and, within them, only selected POSE tags:
        /// their controls update the node, then PropertyWindow_Pose.RecalculationReverse derives
        /// the scale-offset values. PoseUpdate then runs once for each selected model, even one
        /// with no selected pose tag.
        /// </summary>
        public static void AfterScaleOffsetReverseTransformUpdate()
        {
            foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
            {
                if (objNode.type == PropertyWindowType.MODEL && objNode.IsSelected)
                {
                    foreach (UC_Tag tagNode in objNode.TagPanel.Children)
                    {
                        if (tagNode.type == PropertyWindowType.POSE && tagNode.IsSelected)
                        {
                            PoseTagData poseData = (PoseTagData)AllData.GetData(tagNode.DataKey);
                            //スケール行列位置の取得
                            foreach (ControlObject cs in poseData.ControlList)
                            {
                                cs.Update(objNode, poseData);
                                cs.Update(objNode, poseData);
                            }
                            //スケールオフセット行列からスケールオフセット値を割り出す
                            PropertyWindow_Pose.RecalculationReverse(objNode, poseData);
                        }
                    }

                    objNode.PoseUpdate();
                }
            }
        }

        /// <summary>
        /// Leaves the camera unchanged when there is no working camera, when zoom is turned off in
        /// settings, or when more than one tag is selected.
        /// </summary>
        private static void ChangeZoomCamera()
        {
            if (Camera.WorkingTagCamera == null)
            {
                return;
            }
            if (!Interface.Properties.Settings.Default.ZoomCamera)
            {
                return;
            }


            if (TCObject.SelectedTagCount > 1)
            {
                return;
            }

            // The target is the last MODEL object in list order that has any selected tag; break
            // leaves only the inner loop, so later objects can still replace it.
            UC_ObjectListNode targetNode = null;
            foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
            {
                if (objNode.type == PropertyWindowType.MODEL)
                {
                    foreach (UC_Tag cn in objNode.TagPanel.Children)
                    {
                        if (cn.IsSelected)
                        {
                            targetNode = objNode;
                            break;
                        }
                    }
                }
            }

            // A zoom mode is chosen only with a target and the hand or foot tool. The side comes
            // from the matching left toggle button, with unchecked meaning right; every other case
            // yields none.
            ZoomMode newMode = ZoomMode.none;
            if (targetNode != null)
            {
                if (SelectedToolType == TOOLTYPE.HAND)
                {
                    bool leftFlg = (bool)MainWindow.window.ToolLeftHandToggleButton.IsChecked;
                    if (leftFlg)
                    {
                        newMode = ZoomMode.leftHand;
                    }
                    else
                    {
                        newMode = ZoomMode.rightHand;
                    }
                }
                else if (SelectedToolType == TOOLTYPE.FOOT)
                {
                    bool leftFlg = (bool)MainWindow.window.ToolLeftFootToggleButton.IsChecked;
                    if (leftFlg)
                    {
                        newMode = ZoomMode.leftFoot;
                    }
                    else
                    {
                        newMode = ZoomMode.rightFoot;
                    }
                }
            }

            // On a mode change, the camera values are saved only when coming from none, so
            // switching from hand to foot keeps the first saved values. The new mode is then
            // applied, and for none that restores them.
            if (zoomMode != newMode)
            {
                if (zoomMode == ZoomMode.none)
                {
                    beforeEye = new Vector3(Camera.WorkingTagCamera._eye_x, Camera.WorkingTagCamera._eye_y, Camera.WorkingTagCamera._eye_z);
                    beforeW = Camera.WorkingTagCamera._angleW;
                    beforeH = Camera.WorkingTagCamera._angleH;
                    beforeLen = Camera.WorkingTagCamera._len;
                }
                ZoomCameraHelper(targetNode, newMode);
                zoomMode = newMode;
            }
            else
            {
                // With the mode unchanged, the first call only records the target. Later, a
                // different target model is zoomed onto again without saving the camera.
                if (newMode != ZoomMode.none)
                {
                    if (BeforeZoomTargetObj == null)
                    {
                        BeforeZoomTargetObj = targetNode;
                        return;
                    }
                    else if (targetNode != BeforeZoomTargetObj)
                    {
                        ZoomCameraHelper(targetNode, newMode);
                        BeforeZoomTargetObj = targetNode;
                    }


                }
            }
        }
        /// <summary>
        /// Hand and foot modes call their window's GetSphereData with the side flag, true meaning
        /// left. None writes the six saved camera values back without protection, under the Etc
        /// history type. Every mode ends by setting EffectAdmin.OneDrawFlg.
        /// </summary>
        private static void ZoomCameraHelper(UC_ObjectListNode node, ZoomMode mode)
        {
            switch (mode)
            {
                case ZoomMode.leftHand:
                    PropertyWindow_Hand.GetSphereData(node, true);
                    break;
                case ZoomMode.rightHand:
                    PropertyWindow_Hand.GetSphereData(node, false);
                    break;
                case ZoomMode.leftFoot:
                    PropertyWindow_Foot.GetSphereData(node, true);
                    break;
                case ZoomMode.rightFoot:
                    PropertyWindow_Foot.GetSphereData(node, false);
                    break;
                case ZoomMode.none:
                default:
                    AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_eye_x", beforeEye.X, CameraHistoryTitle.CameraHistoryType.Etc);
                    AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_eye_y", beforeEye.Y, CameraHistoryTitle.CameraHistoryType.Etc);
                    AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_eye_z", beforeEye.Z, CameraHistoryTitle.CameraHistoryType.Etc);
                    AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_angleW", beforeW, CameraHistoryTitle.CameraHistoryType.Etc);
                    AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_angleH", beforeH, CameraHistoryTitle.CameraHistoryType.Etc);
                    AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_len", beforeLen, CameraHistoryTitle.CameraHistoryType.Etc);
                    break;
            }
            EffectAdmin.OneDrawFlg = true;
        }


        /// <summary>
        /// Copies each base bone's transform from sourRect into distRect. Bones with a non-zero
        /// start offset are moved along their own right, up and forward axes by the offset's X, Y
        /// and Z, so distRect needs at least BoneCount entries. For example, an offset of (0, 0.1,
        /// 0) on a bone turned 90° about Z moves it 0.1 along world −X.
        /// </summary>
        public static void SetScaleOffset(UC_ObjectListNode o, IList<PipelineLibrary.QuatTransform> sourRect,
                PipelineLibrary.QuatTransform[] distRect)
        {
            for (int i = 0; i < Contents.baseBoneData.BoneCount; i++)
            {
                if (o.scaleStartOffsetData[i] == Vector3.Zero)
                {
                    distRect[i] = sourRect[i];
                }
                else
                {
                    PipelineLibrary.QuatTransform boneQT = sourRect[i];


                    Vector3 offset = Vector3.Zero;
                    offset += Vector3.Transform(Vector3.Right, boneQT.Rotation) * o.scaleStartOffsetData[i].X;
                    offset += Vector3.Transform(Vector3.Up, boneQT.Rotation) * o.scaleStartOffsetData[i].Y;
                    offset += Vector3.Transform(Vector3.Forward, boneQT.Rotation) * o.scaleStartOffsetData[i].Z;
                    boneQT.Translation += offset;

                    // The direction correction applies only to a bone with exactly one child, and
                    // only when that child has children of its own. It takes the angle between the
                    // bone-to-child vector before and after adding the offset, and turns the bone
                    // by that angle about the negated cross product of the two directions.
                    int childCount = Contents.baseBoneData.ChildList[i].Count();
                    if (childCount == 1)
                    {
                        // 方向補正を行う場合は子ボーンが必ずあるので1つとれば良い
                        int childIndex = Contents.baseBoneData.ChildList[i][0];
                        if (Contents.baseBoneData.ChildList[childIndex].Count() != 0)
                        {//子の座標も移動させられている場合は補正
                            Vector3 boneVec = sourRect[childIndex].Translation - sourRect[i].Translation;
                            Vector3 beforeDir = Vector3.Normalize(boneVec);
                            Vector3 afterDir = Vector3.Normalize(boneVec + offset);
                            float angle = (float)Math.Acos(Vector3.Dot(beforeDir, afterDir));
                            // A zero angle means the direction did not change. Parallel directions
                            // give a zero cross product, which normalises to NaN, and Acos of a
                            // dot just above 1 is NaN as well; the NaN check drops such
                            // corrections.
                            if (angle != 0)
                            {
                                Vector3 qqv = Vector3.Normalize(Vector3.Cross(beforeDir, afterDir));
                                Quaternion correction = Quaternion.CreateFromAxisAngle(-qqv, angle);
                                if (!float.IsNaN(correction.X))
                                {
                                    boneQT.Rotation = correction * boneQT.Rotation;
                                }
                            }
                        }
                    }

                    distRect[i] = boneQT;
                }
            }
        }

        /// <summary>
        /// Builds local rotations for the bones of one hand from percentage values in tempHandData.
        /// The right hand reads the same layout shifted by HAND_BEND_COUNT / 2. Finger roots get a
        /// sideways spread first, with a bend multiplied onto it; the other finger joints get a
        /// bend only.
        /// </summary>
        private static PipelineLibrary.QuatTransform[] makeHandUserTransform(float[] tempHandData, bool rightHandFlg)
        {
            PipelineLibrary.QuatTransform[] ut = new PipelineLibrary.QuatTransform[Contents.handBoneData.BoneCount];

            int offsetNum = 0;
            if (rightHandFlg)
            {
                offsetNum += HandTagData.HAND_BEND_COUNT / 2;
            }
            // Fixed bend axes for each finger, tilted slightly away from the X axis. The little
            // finger bends about littleBendAxis and spreads about that axis's cross product with
            // Backward.
            Vector3 thumbCrossAxis = Vector3.Normalize(new Vector3(1, 0.18f, 0));
            Vector3 indexCrossAxis = Vector3.Normalize(new Vector3(1, 0.08f, 0));
            Vector3 middleCrossAxis = Vector3.Normalize(new Vector3(1, 0.05f, 0));
            Vector3 ringCrossAxis = Vector3.Right;
            Vector3 ringCrossAxis2 = Vector3.Normalize(new Vector3(0.7f, -0.1f, 1));
            Vector3 littleBendAxis = Vector3.Normalize(new Vector3(0.2f, -1, 0));
            Vector3 littleCrossAxis = Vector3.Cross(littleBendAxis, Vector3.Backward);
            {
                // Spread rotations are set first because the later bend calls with RotAddFlg true
                // multiply onto them. Bone 10 gets no spread, so its bend replaces whatever
                // rotation it had.
                PipelineLibrary.QuatTransform fingerQT = ut[19];
                SetFingerQT(ref fingerQT, littleCrossAxis, -25, 25, tempHandData[0 + offsetNum]);
                ut[19] = fingerQT;

            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[14];
                SetFingerQT(ref fingerQT, -Vector3.Up, -25, 12.5f, tempHandData[1 + offsetNum]);
                ut[14] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[6];
                float indexRange = tempHandData[2 + offsetNum];
                SetFingerQT(ref fingerQT, Vector3.Up, -20, +20, indexRange);
                ut[6] = fingerQT;

                PipelineLibrary.QuatTransform thumbQT = ut[2];
                // The thumb's lower spread limit follows the index spread: min runs from −20 at 0
                // to +20 at 100, and the thumb range is min − 20 up to 20. With the index at 50,
                // min is 0 and the thumb spans −20° to 20°; at 0 it spans −40° to 20°.
                float min = -20 + (20 - (-20)) / 100f * indexRange;
                SetFingerQT(ref thumbQT, Vector3.Up, min - 20, 20, tempHandData[3 + offsetNum]);
                ut[2] = thumbQT;
            }

            // Root and finger-base bones get an identity rotation and zero translation; the spread
            // block above does not touch them.
            ut[0] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[1] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[5] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[9] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[13] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[17] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[21] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);


            {
                PipelineLibrary.QuatTransform fingerQT = ut[2];
                // Bend entries run in reverse of bone order: entries 18, 17 and 16 drive thumb
                // bones 2, 3 and 4, and so on down to entries 5 and 4 for bones 19 and 20. Each
                // joint has its own degree range.
                SetFingerQT(ref fingerQT, thumbCrossAxis, -85, 70, tempHandData[18 + offsetNum], true);
                ut[2] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[3];
                SetFingerQT(ref fingerQT, thumbCrossAxis, -100, 20, tempHandData[17 + offsetNum]);
                ut[3] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[4];
                SetFingerQT(ref fingerQT, thumbCrossAxis, -100, 24, tempHandData[16 + offsetNum]);
                ut[4] = fingerQT;
            }


            {
                PipelineLibrary.QuatTransform fingerQT = ut[6];
                SetFingerQT(ref fingerQT, indexCrossAxis, -85, 70, tempHandData[15 + offsetNum], true);
                ut[6] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[7];
                SetFingerQT(ref fingerQT, indexCrossAxis, -100, 20, tempHandData[14 + offsetNum]);
                ut[7] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[8];
                SetFingerQT(ref fingerQT, indexCrossAxis, -100, 23, tempHandData[13 + offsetNum]);
                ut[8] = fingerQT;
            }

            {
                PipelineLibrary.QuatTransform fingerQT = ut[10];
                SetFingerQT(ref fingerQT, middleCrossAxis, -85, 70, tempHandData[12 + offsetNum]);
                ut[10] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[11];
                SetFingerQT(ref fingerQT, middleCrossAxis, -100, 20, tempHandData[11 + offsetNum]);
                ut[11] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[12];
                SetFingerQT(ref fingerQT, middleCrossAxis, -100, 22, tempHandData[10 + offsetNum]);
                ut[12] = fingerQT;
            }

            {
                PipelineLibrary.QuatTransform fingerQT = ut[14];
                SetFingerQT(ref fingerQT, ringCrossAxis, -85, 70, tempHandData[9 + offsetNum], true);
                ut[14] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[15];
                SetFingerQT(ref fingerQT, ringCrossAxis, -100, 20, tempHandData[8 + offsetNum]);
                ut[15] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[16];
                SetFingerQT(ref fingerQT, ringCrossAxis, -100, 21, tempHandData[7 + offsetNum]);
                ut[16] = fingerQT;
            }

            {
                PipelineLibrary.QuatTransform fingerQT = ut[18];
                SetFingerQT(ref fingerQT, ringCrossAxis2, -35, 20, tempHandData[6 + offsetNum]);
                ut[18] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[19];
                SetFingerQT(ref fingerQT, littleBendAxis, -65, 10, tempHandData[5 + offsetNum], true);
                ut[19] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[20];
                SetFingerQT(ref fingerQT, littleBendAxis, -100, 45, tempHandData[4 + offsetNum]);
                ut[20] = fingerQT;
            }
            return ut;
        }
        /// <summary>
        /// Builds local rotations for the bones of one foot from percentage values in tempFootData,
        /// with the right foot shifted by FOOT_BEND_COUNT / 2. Every bone starts as the identity,
        /// so bones given no value add no rotation. Entries 0–13 bend toe joints, entries 19 and 18
        /// act on the toe roots, and entries 14–17 spread the toes.
        /// </summary>
        private static PipelineLibrary.QuatTransform[] makeFootUserTransform(float[] tempFootData, bool rightFootFlg)
        {
            PipelineLibrary.QuatTransform[] ut = new PipelineLibrary.QuatTransform[Contents.footBoneData.BoneCount];
            int i;
            for (i = 0; i < ut.Length; i++)
            {
                ut[i] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            }
            int offsetNum = 0;
            if (rightFootFlg)
            {
                offsetNum += FootTagData.FOOT_BEND_COUNT / 2;
            }
            // The same identity values again for the root and toe-base bones, which the loop above
            // has already set.
            ut[0] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[1] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[5] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[10] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[14] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[19] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);
            ut[23] = new PipelineLibrary.QuatTransform(Quaternion.Identity, Vector3.Zero);

            {
                // Each joint maps its percentage through SetFingerQT onto the degree range of the
                // matching PropertyWindow_Foot vector, with X at 0 and Y at 100, and this replaces
                // the rotation.
                PipelineLibrary.QuatTransform fingerQT = ut[3];
                SetFingerQT(ref fingerQT, Vector3.Up,
                    PropertyWindow_Foot.ThumbFingerMinMax1.X,
                    PropertyWindow_Foot.ThumbFingerMinMax1.Y,
                    tempFootData[0 + offsetNum]);
                ut[3] = fingerQT;

                PipelineLibrary.QuatTransform fingerQT2 = ut[4];
                SetFingerQT(ref fingerQT2, Vector3.Up,
                    PropertyWindow_Foot.ThumbFingerMinMax2.X,
                    PropertyWindow_Foot.ThumbFingerMinMax2.Y,
                    tempFootData[1 + offsetNum]);
                ut[4] = fingerQT2;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[7];
                SetFingerQT(ref fingerQT, Vector3.Up,
                    PropertyWindow_Foot.IndexFingerMinMax1.X,
                    PropertyWindow_Foot.IndexFingerMinMax1.Y,
                    tempFootData[2 + offsetNum]);
                ut[7] = fingerQT;

                PipelineLibrary.QuatTransform fingerQT2 = ut[8];
                SetFingerQT(ref fingerQT2, Vector3.Up,
                    PropertyWindow_Foot.IndexFingerMinMax2.X,
                    PropertyWindow_Foot.IndexFingerMinMax2.Y,
                    tempFootData[3 + offsetNum]);
                ut[8] = fingerQT2;

                PipelineLibrary.QuatTransform fingerQT3 = ut[9];
                SetFingerQT(ref fingerQT3, Vector3.Up,
                    PropertyWindow_Foot.IndexFingerMinMax3.X,
                    PropertyWindow_Foot.IndexFingerMinMax3.Y,
                    tempFootData[4 + offsetNum]);
                ut[9] = fingerQT3;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[11];
                SetFingerQT(ref fingerQT, Vector3.Up,
                    PropertyWindow_Foot.MiddleFingerMinMax1.X,
                    PropertyWindow_Foot.MiddleFingerMinMax1.Y,
                    tempFootData[5 + offsetNum]);
                ut[11] = fingerQT;

                PipelineLibrary.QuatTransform fingerQT2 = ut[12];
                SetFingerQT(ref fingerQT2, Vector3.Up,
                    PropertyWindow_Foot.MiddleFingerMinMax2.X,
                    PropertyWindow_Foot.MiddleFingerMinMax2.Y,
                    tempFootData[6 + offsetNum]);
                ut[12] = fingerQT2;

                PipelineLibrary.QuatTransform fingerQT3 = ut[13];
                SetFingerQT(ref fingerQT3, Vector3.Up,
                    PropertyWindow_Foot.MiddleFingerMinMax3.X,
                    PropertyWindow_Foot.MiddleFingerMinMax3.Y,
                    tempFootData[7 + offsetNum]);
                ut[13] = fingerQT3;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[16];
                SetFingerQT(ref fingerQT, Vector3.Up,
                    PropertyWindow_Foot.RingFingerMinMax1.X,
                    PropertyWindow_Foot.RingFingerMinMax1.Y,
                    tempFootData[8 + offsetNum]);
                ut[16] = fingerQT;

                PipelineLibrary.QuatTransform fingerQT2 = ut[17];
                SetFingerQT(ref fingerQT2, Vector3.Up,
                    PropertyWindow_Foot.RingFingerMinMax2.X,
                    PropertyWindow_Foot.RingFingerMinMax2.Y,
                    tempFootData[9 + offsetNum]);
                ut[17] = fingerQT2;

                PipelineLibrary.QuatTransform fingerQT3 = ut[18];
                SetFingerQT(ref fingerQT3, Vector3.Up,
                    PropertyWindow_Foot.RingFingerMinMax3.X,
                    PropertyWindow_Foot.RingFingerMinMax3.Y,
                    tempFootData[10 + offsetNum]);
                ut[18] = fingerQT3;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[20];
                SetFingerQT(ref fingerQT, Vector3.Up,
                    PropertyWindow_Foot.LittleFingerMinMax1.X,
                    PropertyWindow_Foot.LittleFingerMinMax1.Y,
                    tempFootData[11 + offsetNum]);
                ut[20] = fingerQT;

                PipelineLibrary.QuatTransform fingerQT2 = ut[21];
                SetFingerQT(ref fingerQT2, Vector3.Up,
                    PropertyWindow_Foot.LittleFingerMinMax2.X,
                    PropertyWindow_Foot.LittleFingerMinMax2.Y,
                    tempFootData[12 + offsetNum]);
                ut[21] = fingerQT2;

                PipelineLibrary.QuatTransform fingerQT3 = ut[22];
                SetFingerQT(ref fingerQT3, Vector3.Up,
                    PropertyWindow_Foot.LittleFingerMinMax3.X,
                    PropertyWindow_Foot.LittleFingerMinMax3.Y,
                    tempFootData[13 + offsetNum]);
                ut[22] = fingerQT3;
            }

            //足の親指
            {
                // Entry 19 bends bones 2, 6 and 15 over FootRootMinMax: bone 6 about Up, and bones
                // 2 and 15 about axes tilted away from Up in opposite X directions. These calls
                // replace the rotation.
                PipelineLibrary.QuatTransform fingerQT = ut[2];
                SetFingerQT(ref fingerQT, Vector3.Normalize(new Vector3(-0.22f, 1, 0)),
                    PropertyWindow_Foot.FootRootMinMax.X,
                    PropertyWindow_Foot.FootRootMinMax.Y,
                    tempFootData[19 + offsetNum]);
                ut[2] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[6];
                SetFingerQT(ref fingerQT, Vector3.Up,
                    PropertyWindow_Foot.FootRootMinMax.X,
                    PropertyWindow_Foot.FootRootMinMax.Y,
                    tempFootData[19 + offsetNum]);
                ut[6] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[15];
                SetFingerQT(ref fingerQT, Vector3.Normalize(new Vector3(0.32f, 1, 0)),
                    PropertyWindow_Foot.FootRootMinMax.X,
                    PropertyWindow_Foot.FootRootMinMax.Y,
                    tempFootData[19 + offsetNum]);
                ut[15] = fingerQT;
            }
            {
                // Entry 18 then multiplies extra rotations onto bones 2 and 15: a roll about
                // Backward from −15° or 15° at 0 down to 0° at 100, in opposite directions, then a
                // further turn about each bone's tilted axis from 8° or 5° at 0 to 0° at 100. They
                // must follow the entry-19 calls, which would otherwise overwrite them.
                PipelineLibrary.QuatTransform fingerQT = ut[2];
                SetFingerQT(ref fingerQT, Vector3.Backward,
                    -15, 0, tempFootData[18 + offsetNum], true);
                ut[2] = fingerQT;

                PipelineLibrary.QuatTransform fingerQT2 = ut[15];
                SetFingerQT(ref fingerQT2, Vector3.Backward,
                    15, 0, tempFootData[18 + offsetNum], true);
                ut[15] = fingerQT2;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[2];
                SetFingerQT(ref fingerQT, Vector3.Normalize(new Vector3(-0.22f, 1, 0)),
                    8, 0, tempFootData[18 + offsetNum], true);
                ut[2] = fingerQT;
            }
            {
                PipelineLibrary.QuatTransform fingerQT = ut[15];
                SetFingerQT(ref fingerQT, Vector3.Normalize(new Vector3(0.32f, 1, 0)),
                    5, 0, tempFootData[18 + offsetNum], true);
                ut[15] = fingerQT;
            }

            //指の間接
            {
                Vector3 thumbBetweenAxis = Vector3.Right;

                // indexMin2 and indexMin3 are the spread angles in degrees that entries 15 and 16
                // give over FingerBetweenMinMax2 and FingerBetweenMinMax3, computed the same way
                // SetFingerQT computes them.
                float indexMin2 = PropertyWindow_Foot.FingerBetweenMinMax2.X
                    + (PropertyWindow_Foot.FingerBetweenMinMax2.Y - PropertyWindow_Foot.FingerBetweenMinMax2.X) / 100 * tempFootData[15 + offsetNum];
                float indexMin3 = PropertyWindow_Foot.FingerBetweenMinMax3.X
                    + (PropertyWindow_Foot.FingerBetweenMinMax3.Y - PropertyWindow_Foot.FingerBetweenMinMax3.X) / 100 * tempFootData[16 + offsetNum];
                {
                    PipelineLibrary.QuatTransform fingerQT = ut[3];
                    SetFingerQT(ref fingerQT, thumbBetweenAxis,
                        PropertyWindow_Foot.FingerBetweenMinMax1.X,
                        PropertyWindow_Foot.FingerBetweenMinMax1.Y,
                        tempFootData[14 + offsetNum], true);
                    ut[3] = fingerQT;
                }
                {
                    PipelineLibrary.QuatTransform fingerQT = ut[7];
                    SetFingerQT(ref fingerQT, thumbBetweenAxis,
                        PropertyWindow_Foot.FingerBetweenMinMax2.X,
                        PropertyWindow_Foot.FingerBetweenMinMax2.Y,
                        tempFootData[15 + offsetNum], true);
                    ut[7] = fingerQT;

                    PipelineLibrary.QuatTransform fingerQT2 = ut[11];
                    // Bone 11 has no spread entry of its own; it turns about X by the mean of its
                    // neighbours' angles, so 10° and 20° give 15°.
                    fingerQT2.Rotation *= Quaternion.CreateFromAxisAngle(thumbBetweenAxis,
                        MathHelper.ToRadians((indexMin2 + indexMin3) * 0.5f));
                    ut[11] = fingerQT2;
                }
                {
                    PipelineLibrary.QuatTransform fingerQT = ut[16];
                    SetFingerQT(ref fingerQT, thumbBetweenAxis,
                        PropertyWindow_Foot.FingerBetweenMinMax3.X,
                        PropertyWindow_Foot.FingerBetweenMinMax3.Y,
                        tempFootData[16 + offsetNum], true);
                    ut[16] = fingerQT;
                }
                {
                    PipelineLibrary.QuatTransform fingerQT = ut[20];
                    // The last toe's spread range starts at FingerBetweenMinMax4.X shifted by
                    // indexMin3, so it follows the spread of bone 16.
                    SetFingerQT(ref fingerQT, thumbBetweenAxis,
                        PropertyWindow_Foot.FingerBetweenMinMax4.X + indexMin3,
                        PropertyWindow_Foot.FingerBetweenMinMax4.Y,
                        tempFootData[17 + offsetNum], true);
                    ut[20] = fingerQT;
                }
            }

            return ut;
        }
        /// <summary>
        /// Maps range linearly from min at 0 to max at 100 (values outside that span extrapolate)
        /// and makes it a rotation about axis, which should be unit length; for min −100, max 20
        /// and range 50 the angle is −100 + 1.2 × 50 = −40°. Translation is always set to zero.
        /// With RotAddFlg the new rotation is multiplied onto the right of the existing one;
        /// otherwise it replaces it.
        /// </summary>
        private static void SetFingerQT(ref PipelineLibrary.QuatTransform ut, Vector3 axis, float min, float max, float range, bool RotAddFlg = false)
        {
            ut.Translation = Vector3.Zero;
            float radian = MathHelper.ToRadians(min + (max - min) / 100 * range);
            if (RotAddFlg)
            {
                ut.Rotation *= Quaternion.CreateFromAxisAngle(axis, radian);
            }
            else
            {
                ut.Rotation = Quaternion.CreateFromAxisAngle(axis, radian);
            }
        }
        /// <summary>
        /// Only the pose and position windows get the pre-draw hook, with the draw type passed
        /// through.
        /// </summary>
        public static void BeforeDraw(XNAObject.MainGraphicDeviceDrawType drawType)
        {
            propertyWindowList[(int)PropertyWindowType.POSE].BeforeDraw(drawType);
            propertyWindowList[(int)PropertyWindowType.POSITION].BeforeDraw(drawType);
        }

        /// <summary>
        /// Every entry of the array gets the post-draw hook, including the extra scale windows in
        /// slots that have no grid.
        /// </summary>
        public static void AfterDraw()
        {
            foreach (BasePropertyWindow bp in propertyWindowList)
            {
                bp.AfterDraw();
            }
        }

        /// <summary>
        /// The current tool; while it is PERSCENTER_CLICKONCE it also owns the mouse cursor
        /// override.
        /// </summary>
        private static TOOLTYPE _SelectedToolType = TOOLTYPE.Non;
        public static TOOLTYPE SelectedToolType
        {
            get
            {
                return _SelectedToolType;
            }
            set
            {
                // Both cursor checks compare against the old value before it is replaced: entering
                // PERSCENTER_CLICKONCE sets a cross cursor for the whole application, and leaving
                // it clears the override. Assigning the current tool does nothing.
                if (value != _SelectedToolType)
                {
                    if (value == TOOLTYPE.PERSCENTER_CLICKONCE)
                    {
                        Mouse.OverrideCursor = Cursors.Cross;
                    }

                    if (_SelectedToolType == TOOLTYPE.PERSCENTER_CLICKONCE)
                    {
                        Mouse.OverrideCursor = null;
                    }
                    _SelectedToolType = value;
                }
            }
        }

        /// <summary>
        /// 表示するメニューを変更
        /// </summary>
        public static void ChangePropertyWindow()
        {
            // Scans every selected tag. The result is the type they all share; a disabled selected
            // tag, two selected tags of different types, or no selection at all give -1. For
            // example, one POSE tag and one SCALE tag select no window. Scanning stops after the
            // object in which a conflict was found.
            PropertyWindowType targetType = PropertyWindowType.NONE;
            bool falseFlag = false;
            foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tagNode in objNode.TagPanel.Children)
                {
                    if (tagNode.IsSelected)
                    {
                        Data data = AllData.GetData(tagNode.DataKey);

                        //無効なら不可
                        if (!data._enable)
                        {
                            falseFlag = true;
                        }
                        //種類が被っているタグが見つかったら初期化を行わず終了
                        if (targetType != data.BaseDataType)
                        {
                            if (targetType == PropertyWindowType.NONE)
                            {
                                targetType = data.BaseDataType;
                            }
                            else
                            {
                                falseFlag = true;
                            }
                        }
                    }
                }
                if (falseFlag)
                {
                    break;
                }
            }

            int index;
            if (targetType == PropertyWindowType.NONE || falseFlag)
            {
                index = -1;
            }
            else
            {
                index = (int)targetType;
            }

            // Side effects run only on an actual change. Box geometry is rebuilt when entering or
            // leaving the box window, and the sketch canvas is shown on entering the sketch window
            // and collapsed on leaving it. These tests read the old index, because
            // SelectPropertyWindow is assigned last.
            if (SelectPropertyWindow != index)
            {
                if (SelectPropertyWindow == (int)PropertyWindowType.BOX || index == (int)PropertyWindowType.BOX)
                {
                    PropertyWindow_Box.AllRemakeBox();
                }
                // キャンバス表示-------------------
                if (index == (int)PropertyWindowType.SKETCH)
                {
                    MainWindow.window.SketchCanvas.Visibility = Visibility.Visible;
                }
                if (SelectPropertyWindow == (int)PropertyWindowType.SKETCH)
                {
                    MainWindow.window.SketchCanvas.Visibility = Visibility.Collapsed;
                }
                // ---------------------------------

                UndoAdmin.AddActionData(ChangePropertyWindow, ChangePropertyWindow);

                // The undo entry registered just before passes this method as both callbacks, so
                // undo and redo work out the window again from whatever is selected at that moment
                // instead of restoring a stored index.
                SelectPropertyWindow = index;
            }
            // Bindings are refreshed even when the index is unchanged, since the selected tags may
            // be different ones.
            SelectPropertyWindowAllChanged();
        }

        /// <summary>
        /// 表示画面の各要素にセット
        /// 画面遷移時に呼ばれる
        /// </summary>
        public static void ChangeTagEvent(UC_ObjectListNode o)
        {
            // Only the scale action is re-run for the node; no window is refreshed here.
            PropertyWindow_Pose.ChangeScaleAction(o);
        }
        /// <summary>
        /// Refreshes the selected window, skipped at -1 where indexing would fail, and both camera
        /// windows on every call.
        /// </summary>
        public static void SelectPropertyWindowAllChanged()
        {
            if (SelectPropertyWindow != -1)
            {
                propertyWindowList[SelectPropertyWindow].AllPropertyChanged();
            }
            CustomCamera.propertyWindow_Camera.AllPropertyChanged();
            Camera.propertyWindow_WorkingCamera.AllPropertyChanged();
        }

        /// <summary>
        /// Does nothing when no tag is selected. Otherwise each selected tag is reset through its
        /// window's initialiser inside one undo group, so a single undo reverts them all. The
        /// switch reads tagNode.type, which Update sets to NONE for disabled tags on non-camera
        /// objects; such tags, camera tags and any unlisted type reach the default and stay
        /// unchanged.
        /// </summary>
        public static void ResetSelectedTag()
        {
            if (TCObject.SelectedTagCount == 0)
            {
                return;
            }
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tagNode in objNode.TagPanel.Children)
                {
                    if (tagNode.IsSelected)
                    {
                        Data data = AllData.GetData(tagNode.DataKey);

                        switch (tagNode.type)
                        {
                            case PropertyWindowType.SCALE:
                                PropertyWindow_Scale.InitializeTag(tagNode, 0, false);
                                break;
                            case PropertyWindowType.MORPHING:
                                PropertyWindow_Morphing.InitializeTag(tagNode, -1);
                                break;
                            case PropertyWindowType.POSE:
                                PropertyWindow_Pose.InitializeTagPose(objNode, tagNode);
                                break;
                            case PropertyWindowType.HAND:
                                PropertyWindow_Hand.InitializeTagPose(tagNode, 0);
                                break;
                            case PropertyWindowType.FOOT:
                                PropertyWindow_Foot.InitializeTagPose(tagNode, 0);
                                break;
                            case PropertyWindowType.POSITION:
                                PropertyWindow_Position.InitializeTag(tagNode);
                                break;
                            case PropertyWindowType.SKETCH:
                                PropertyWindow_Sketch.InitializeTag(tagNode);
                                break;
                            case PropertyWindowType.BOX:
                                PropertyWindow_Box.InitializeTag(tagNode);
                                break;
                            case PropertyWindowType.IMPORT:
                                PropertyWindow_Import.InitializeTag(tagNode, 0);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // Bindings are refreshed before the undo group closes, so the panels show the reset
            // values.
            SelectPropertyWindowAllChanged();

            UndoAdmin.EndUndo();
        }
    }
}
