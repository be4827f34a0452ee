/*
 * Drives the hand-pose panel of the property window. Slider properties and drag tools read and
 * write the finger bend list `_bendRangeList` on each selected hand tag. Each hand owns one half
 * of that list, so a finger's right-hand slot is its left-hand slot plus `HAND_BEND_COUNT / 2`.
 * Slider positions pass through a per-slot Bezier curve in `ConvertBend` to become bend values
 * scaled by 100, and back again when the panel reads them. Drag editing keeps state in static
 * fields across button-down, mouse-move and button-up. Other actions reset the pose, mirror it
 * between hands or frame the hand with the camera, and edits are wrapped in `UndoAdmin` groups.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Point = System.Windows.Point;

namespace DesignDoll
{
    /// <summary>
    /// Registered with the base as the HAND property window type. Every member except the twelve
    /// slider properties and the constructor is static, so the drag state and the start pose are
    /// shared by all instances.
    /// </summary>
    class PropertyWindow_Hand : TagPropertyWindow
    {
        /// <summary>
        /// Each of these twelve properties names one finger group and one hand. The getter averages
        /// the current slider position over the selected hand tags. The setter pushes a new slider
        /// position to every slot of the group and passes its own name on to `SetAllProperty`.
        /// </summary>
        public double L_Thumb
        {
            get { return GetHelper(SliderType.thumb, false); }
            set { SetHelper(this, "L_Thumb", SliderType.thumb, false, value); }
        }
        public double L_Index
        {
            get { return GetHelper(SliderType.index, false); }
            set { SetHelper(this, "L_Index", SliderType.index, false, value); }
        }
        public double L_Middle
        {
            get { return GetHelper(SliderType.middle, false); }
            set { SetHelper(this, "L_Middle", SliderType.middle, false, value); }
        }
        public double L_Ring
        {
            get { return GetHelper(SliderType.ring, false); }
            set { SetHelper(this, "L_Ring", SliderType.ring, false, value); }
        }
        public double L_Little
        {
            get { return GetHelper(SliderType.little, false); }
            set { SetHelper(this, "L_Little", SliderType.little, false, value); }
        }
        /// <summary>
        /// Between controls four slots (0 to 3), while every other group controls three.
        /// </summary>
        public double L_Between
        {
            get { return GetHelper(SliderType.between, false); }
            set { SetHelper(this, "L_Between", SliderType.between, false, value); }
        }

        /// <summary>
        /// The right-hand properties use the same groups with `rightHandFlg` true, which shifts
        /// each slot index by `HAND_BEND_COUNT / 2`.
        /// </summary>
        public double R_Thumb
        {
            get { return GetHelper(SliderType.thumb, true); }
            set { SetHelper(this, "R_Thumb", SliderType.thumb, true, value); }
        }
        public double R_Index
        {
            get { return GetHelper(SliderType.index, true); }
            set { SetHelper(this, "R_Index", SliderType.index, true, value); }
        }
        public double R_Middle
        {
            get { return GetHelper(SliderType.middle, true); }
            set { SetHelper(this, "R_Middle", SliderType.middle, true, value); }
        }
        public double R_Ring
        {
            get { return GetHelper(SliderType.ring, true); }
            set { SetHelper(this, "R_Ring", SliderType.ring, true, value); }
        }
        public double R_Little
        {
            get { return GetHelper(SliderType.little, true); }
            set { SetHelper(this, "R_Little", SliderType.little, true, value); }
        }
        public double R_Between
        {
            get { return GetHelper(SliderType.between, true); }
            set { SetHelper(this, "R_Between", SliderType.between, true, value); }
        }

        /// <summary>
        /// Mouse position, relative to the main window, at the moment a hand tool button was
        /// pressed; `HandToolMouseMove` measures the drag from it.
        /// </summary>
        private static Point _dragPos = new Point();

        /// <summary>
        /// Starting bend of the dragged slot for each selected hand tag, in the order the tags were
        /// visited. A non-empty list means a drag is in progress, and `HandToolButtonUp` empties
        /// it.
        /// </summary>
        private static System.Collections.Generic.List<float> _dragStartData = new System.Collections.Generic.List<float>();

        /// <summary>
        /// Slot that a drag edits, taken from the Tag of the button the pointer last moved over,
        /// already offset for the right hand.
        /// </summary>
        private static int _dragBendNum = 0;

        /// <summary>
        /// Groups map to bend slots as follows: between to 0-3, thumb to 4-6, index to 7-9, middle
        /// to 10-12, ring to 13-15 and little to 16-18.
        /// </summary>
        private enum SliderType { thumb, index, middle, ring, little, between };

        /// <summary>
        /// Converts one slider position through each slot's curve and writes the result to every
        /// slot of the group on `w`, with no undo entries. `value` goes by ref only to fit
        /// `ConvertBend`'s signature and is not changed in the forward direction; `ans` is
        /// overwritten for each slot. Example: a right-hand index slider writes slots 7 + half, 8 +
        /// half and 9 + half, where half is `HAND_BEND_COUNT / 2`, while `ConvertBend` receives the
        /// unshifted 7, 8 and 9.
        /// </summary>
        private static void SetHelper(PropertyWindow_Hand w, string propertyName, SliderType type, bool rightHandFlg, double value)
        {
            int i = 0;

            if (rightHandFlg)
            {
                // Right-hand slots sit in the upper half of the list.
                i += HandTagData.HAND_BEND_COUNT / 2;
            }

            float ans = 0;

            switch (type)
            {
                case SliderType.between:
                    // The curve is picked by the unshifted slot number, so both hands share the
                    // same curves; only the write target adds `i`.
                    ConvertBend(0, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 0 + i);

                    ConvertBend(1, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 1 + i);

                    ConvertBend(2, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 2 + i);

                    ConvertBend(3, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 3 + i);
                    break;

                case SliderType.thumb:
                    ConvertBend(4, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 4 + i);

                    ConvertBend(5, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 5 + i);

                    ConvertBend(6, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 6 + i);
                    break;

                case SliderType.index:
                    ConvertBend(7, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 7 + i);

                    ConvertBend(8, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 8 + i);

                    ConvertBend(9, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 9 + i);
                    break;

                case SliderType.middle:
                    ConvertBend(10, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 10 + i);

                    ConvertBend(11, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 11 + i);

                    ConvertBend(12, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 12 + i);
                    break;

                case SliderType.ring:
                    ConvertBend(13, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 13 + i);

                    ConvertBend(14, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 14 + i);

                    ConvertBend(15, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 15 + i);
                    break;

                case SliderType.little:
                    ConvertBend(16, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 16 + i);

                    ConvertBend(17, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 17 + i);

                    ConvertBend(18, ref value, ref ans);
                    w.SetAllProperty<float>(MakeUndoType.NoUndo, UndoNodeType.Normal, propertyName, "_bendRangeList", ans, 18 + i);
                    break;
            }
        }

        /// <summary>
        /// Reads the bend of each slot in the group from every selected hand tag and turns each
        /// back into a slider position with `ConvertBend`'s reverse mode. It returns the mean of
        /// all those positions. Example: two selected tags and the thumb group give six samples; if
        /// they are 0.2, 0.4, 0.6, 0.2, 0.4 and 0.6, the result is 0.4. With no selected hand tag
        /// the result stays 0.
        /// </summary>
        private static double GetHelper(SliderType type, bool rightHandFlg)
        {
            double value = 0;

            // Unlike in `SetHelper`, these indices already include the right-hand offset, which
            // `ConvertBend` strips again when choosing a curve.
            int[] bendNum = null;

            int i = 0;
            if (rightHandFlg)
            {
                i += HandTagData.HAND_BEND_COUNT / 2;
            }

            switch (type)
            {
                case SliderType.thumb:
                    bendNum = new int[] { 4 + i, 5 + i, 6 + i };
                    break;
                case SliderType.index:
                    bendNum = new int[] { 7 + i, 8 + i, 9 + i };
                    break;
                case SliderType.middle:
                    bendNum = new int[] { 10 + i, 11 + i, 12 + i };
                    break;
                case SliderType.ring:
                    bendNum = new int[] { 13 + i, 14 + i, 15 + i };
                    break;
                case SliderType.little:
                    bendNum = new int[] { 16 + i, 17 + i, 18 + i };
                    break;
                case SliderType.between:
                    bendNum = new int[] { 0 + i, 1 + i, 2 + i, 3 + i };
                    break;
            }

            int selectedNum = 0;
            double sliderValue = 0;
            float data = 0;
            // Scans the tags of every object list panel for selected HAND tags.
            foreach (UC_ObjectListNode panel in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in panel.TagPanel.Children)
                {
                    if (tag.type == PropertyWindowType.HAND && tag.IsSelected)
                    {
                        Data hand = AllData.GetData(tag.DataKey);
                        // The bend list is fetched by reflection over public and non-public
                        // members and indexed through dynamic, so each element is converted to
                        // float at run time.
                        System.Reflection.PropertyInfo pi = hand.GetType().GetProperty("_bendRangeList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                        dynamic tmp = pi.GetValue(hand, null);

                        foreach (int num in bendNum)
                        {
                            data = tmp[num];
                            // Reverse mode writes the slider position for this bend into
                            // `sliderValue`.
                            ConvertBend(num, ref sliderValue, ref data, true);

                            value += sliderValue;
                            selectedNum++;
                        }
                    }
                }
            }

            // The average runs over all samples rather than over tags, so each slot of each tag
            // counts equally.
            if (selectedNum != 0)
            {
                value /= selectedNum;
            }

            return value;
        }

        /// <summary>
        /// Maps between a slider position and a finger bend using a Bezier curve fixed per slot
        /// within a hand. Forward mode (`ReverseFlg` false) reads `sliderValue` and sets
        /// `FingerBend` to the curve's Y at that position times 100; for example, a Y of 0.5 gives
        /// 50. Reverse mode reads `FingerBend` and sets `sliderValue` to what `GetT` returns over
        /// 0..1 for the negated bend divided by 100. Only the output argument is changed.
        /// </summary>
        private static void ConvertBend(int num, ref double sliderValue, ref float FingerBend, bool ReverseFlg = false)
        {
            // Slots in the right half are folded onto the left, so slot half + 7 uses the same
            // curve as slot 7.
            int half = HandTagData.HAND_BEND_COUNT / 2;
            if (num >= half)
            {
                num -= half;
            }

            Bezier bez = null;

            // Every slot from 0 to 18 has a case. Within the index, middle, ring and little
            // groups, the first slots share their first two points and differ only in the last.
            // The second slots do the same, while the third slots differ in all their Y values.
            switch (num)
            {
                // 親指
                case 0:
                    bez = new Bezier(new Point(0.0, 0.300000011920929), new Point(0.5, 0.349999994039536), new Point(1.0, 0.5), true);
                    break;
                case 1:
                    bez = new Bezier(new Point(0.0, 0.400000005960464), new Point(0.5, 0.600000023841858), new Point(1.0, 0.899999976158142), true);
                    break;
                case 2:
                    bez = new Bezier(new Point(0.0, 0.270000010728836), new Point(0.5, 0.449999988079071), new Point(1.0, 0.680000007152557), true);
                    break;
                case 3:
                    bez = new Bezier(new Point(0.0, 0.25), new Point(0.5, 0.550000011920929), new Point(1.0, 0.899999976158142), true);
                    break;
                case 4:
                    bez = new Bezier(new Point(0.0, 0.0), new Point(0.0, 0.949999988079071), new Point(1.0, 0.949999988079071), true);
                    break;
                case 5:
                    bez = new Bezier(new Point(0.0, 0.25), new Point(0.0, 0.949999988079071), new Point(1.0, 0.949999988079071), true);
                    break;
                case 6:
                    bez = new Bezier(new Point(0.0, 0.25), new Point(1.0, 0.25), new Point(1.0, 0.899999976158142), true);
                    break;
                case 7:
                    bez = new Bezier(new Point(0.0, 0.180000007152557), new Point(1.0, 0.180000007152557), new Point(1.0, 0.930000007152557), true);
                    break;
                case 10:
                    bez = new Bezier(new Point(0.0, 0.180000007152557), new Point(1.0, 0.180000007152557), new Point(1.0, 0.939999997615814), true);
                    break;
                case 13:
                    bez = new Bezier(new Point(0.0, 0.180000007152557), new Point(1.0, 0.180000007152557), new Point(1.0, 0.949999988079071), true);
                    break;
                case 16:
                    bez = new Bezier(new Point(0.0, 0.180000007152557), new Point(1.0, 0.180000007152557), new Point(1.0, 0.959999978542328), true);
                    break;
                case 8:
                    bez = new Bezier(new Point(0.0, 0.0), new Point(1.0, 0.100000001490116), new Point(1.0, 0.959999978542328), true);
                    break;
                case 11:
                    bez = new Bezier(new Point(0.0, 0.0), new Point(1.0, 0.100000001490116), new Point(1.0, 0.970000028610229), true);
                    break;
                case 14:
                    bez = new Bezier(new Point(0.0, 0.0), new Point(1.0, 0.100000001490116), new Point(1.0, 0.980000019073486), true);
                    break;
                case 17:
                    bez = new Bezier(new Point(0.0, 0.0), new Point(1.0, 0.100000001490116), new Point(1.0, 1.0), true);
                    break;
                case 9:
                    bez = new Bezier(new Point(0.0, 0.170000001788139), new Point(0.0, 0.5), new Point(1.0, 0.5), true);
                    break;
                case 12:
                    bez = new Bezier(new Point(0.0, 0.159999996423721), new Point(0.0, 0.469999998807907), new Point(1.0, 0.469999998807907), true);
                    break;
                case 15:
                    bez = new Bezier(new Point(0.0, 0.150000005960464), new Point(0.0, 0.449999988079071), new Point(1.0, 0.449999988079071), true);
                    break;
                case 18:
                    bez = new Bezier(new Point(0.0, 0.140000000596046), new Point(0.0, 0.430000007152557), new Point(1.0, 0.430000007152557), true);
                    break;
            }

            if (!ReverseFlg)
            {
                // Y is scaled by 100 to the scale stored in `_bendRangeList`, which the drag tool
                // clamps to 0..100.
                FingerBend = (float)bez.GetPoint(sliderValue).Y * 100.0f;
            }
            else
            {
                // The clamp keeps the slider within 0..1 whatever `GetT` returns.
                sliderValue = Math.Min(1.0, Math.Max(0, bez.GetT(0, 1, -FingerBend * 0.01f)));
            }
        }

        #region Action

        /// <summary>
        /// Sets the initial hand orientations and scale. It then wires the hand detail checkbox and
        /// both hand toggle buttons so that any change re-runs the grid layout.
        /// </summary>
        public PropertyWindow_Hand() : base(PropertyWindowType.HAND)
        {
            // 初期用手のポーズ
            leftHandStartQT = Quaternion.CreateFromAxisAngle(Vector3.Backward, MathHelper.ToRadians(-90)) * Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(180)) * Quaternion.CreateFromAxisAngle(Vector3.Right, MathHelper.ToRadians(-15));
            // Both start rotations compose the same three axis rotations; the hands differ only in
            // the sign of the first, -90 versus 90 degrees about Backward.
            rightHandStartQT = Quaternion.CreateFromAxisAngle(Vector3.Backward, MathHelper.ToRadians(90)) * Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.ToRadians(180)) * Quaternion.CreateFromAxisAngle(Vector3.Right, MathHelper.ToRadians(-15));
            HandStartScale = 1.05f;


            // チェックボックス
            Interface.MainWindow.window.CheckBox_HandDetail.Checked += delegate (Object s, RoutedEventArgs e)
            {
                // Checking or unchecking records an undo step for the checkbox and then re-lays
                // out the grids.
                ChangeDetailButton(true);
            };
            Interface.MainWindow.window.CheckBox_HandDetail.Unchecked += delegate (Object s, RoutedEventArgs e)
            {
                ChangeDetailButton(false);
            };

            Interface.MainWindow.window.ToolLeftHandToggleButton.Checked += delegate (Object s, RoutedEventArgs e)
            {
                // Either toggle changing, in either direction, re-evaluates which grid is shown.
                CheckVisibility();
            };
            Interface.MainWindow.window.ToolRightHandToggleButton.Checked += delegate (Object s, RoutedEventArgs e)
            {
                CheckVisibility();
            };
            Interface.MainWindow.window.ToolLeftHandToggleButton.Unchecked += delegate (Object s, RoutedEventArgs e)
            {
                CheckVisibility();
            };
            Interface.MainWindow.window.ToolRightHandToggleButton.Unchecked += delegate (Object s, RoutedEventArgs e)
            {
                CheckVisibility();
            };


            // Reads the static `MainFunc` field of `Interface.MainWindow` by reflection. It stores
            // in slot 6 a delegate that returns true only when element 7 of
            // `XNAObject.ResourceData` equals 99 and element 0 lies between 0 and 2 inclusive.
            // Both fields are reached through dynamic, so their types are resolved at run time.
            dynamic Main = typeof(Interface.MainWindow).GetField("MainFunc").GetValue(null);
            Main[6] = new Func<bool>(delegate ()
            {
                dynamic residentInfo = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                return residentInfo[7] == 99 && residentInfo[0] >= 0 && residentInfo[0] <= 2;
            });
        }

        // 手

        public static float cursorAngle;

        /// <summary>
        /// Start orientations and scale are assigned by the constructor; being static, each new
        /// instance writes the same values again.
        /// </summary>
        public static Quaternion leftHandStartQT;

        public static Quaternion rightHandStartQT;

        public static float HandStartScale;

        /// <summary>
        /// Raised and lowered by the two methods below.
        /// </summary>
        public static bool LibraryWindowOpenFlg = false;

        public static void LibraryWindowOpenFlg_ON()
        {
            LibraryWindowOpenFlg = true;
        }
        public static void LibraryWindowOpenFlg_OFF()
        {
            LibraryWindowOpenFlg = false;
        }

        /// <summary>
        /// Selects the first HAND tag, all inside one undo group. If the hand property window is
        /// then the active one, it checks the toggle for the requested hand and unchecks the other.
        /// Before and after states are recorded ahead of the assignments so undo can restore the
        /// previous toggles. Nothing changes when the requested hand's toggle is already checked,
        /// and the method always returns true.
        /// </summary>
        public static bool SelectHnadTag(bool leftHandFlg)
        {
            UndoAdmin.StartUndo(UndoNodeType.Normal);

            TCObject.SelectFirstTag(PropertyWindowType.HAND, false);

            if (PropertyWindowAdmin.SelectPropertyWindow == (int)PropertyWindowType.HAND)
            {
                if (leftHandFlg && (Interface.MainWindow.window.ToolLeftHandToggleButton.IsChecked == false))
                {
                    UndoAdmin.SetBeforeAfterData(Interface.MainWindow.window.ToolLeftHandToggleButton, "IsChecked", false, true);
                    UndoAdmin.SetBeforeAfterData(Interface.MainWindow.window.ToolRightHandToggleButton, "IsChecked", true, false);
                    Interface.MainWindow.window.ToolLeftHandToggleButton.IsChecked = true;
                    Interface.MainWindow.window.ToolRightHandToggleButton.IsChecked = false;
                }
                else if (!leftHandFlg && (Interface.MainWindow.window.ToolRightHandToggleButton.IsChecked == false))
                {
                    UndoAdmin.SetBeforeAfterData(Interface.MainWindow.window.ToolLeftHandToggleButton, "IsChecked", true, false);
                    UndoAdmin.SetBeforeAfterData(Interface.MainWindow.window.ToolRightHandToggleButton, "IsChecked", false, true);
                    Interface.MainWindow.window.ToolLeftHandToggleButton.IsChecked = false;
                    Interface.MainWindow.window.ToolRightHandToggleButton.IsChecked = true;
                }
            }

            UndoAdmin.EndUndo();
            return true;
        }

        /// <summary>
        /// Records the checkbox change from `!flg` to `flg` as its own undo step, then refreshes
        /// the layout. When it is called from the constructor's handlers, the checkbox already
        /// holds `flg`, so only the record is made here.
        /// </summary>
        public static void ChangeDetailButton(bool flg)
        {
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            UndoAdmin.SetBeforeAfterData(Interface.MainWindow.window.CheckBox_HandDetail, "IsChecked", !flg, flg);
            UndoAdmin.EndUndo();
            CheckVisibility();
        }

        /// <summary>
        /// Shows exactly one of the four hand grids: the left-hand pair when the left toggle is
        /// checked, otherwise the right-hand pair, even if neither toggle is checked. Within that
        /// pair it shows the detail grid when the detail checkbox is checked and the easy grid
        /// otherwise. The checkbox is aligned to the side of the shown hand.
        /// </summary>
        public static void CheckVisibility()
        {
            if (Interface.MainWindow.window.ToolLeftHandToggleButton.IsChecked == true)
            {
                if (Interface.MainWindow.window.CheckBox_HandDetail.IsChecked == true)
                {
                    Interface.MainWindow.window.LeftHandEasyGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.RightHandEasyGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.LeftHandDetailGrid.Visibility = Visibility.Visible;
                    Interface.MainWindow.window.RightHandDetailGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.CheckBox_HandDetail.HorizontalAlignment = HorizontalAlignment.Left;
                }
                else
                {
                    Interface.MainWindow.window.LeftHandEasyGrid.Visibility = Visibility.Visible;
                    Interface.MainWindow.window.RightHandEasyGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.LeftHandDetailGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.RightHandDetailGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.CheckBox_HandDetail.HorizontalAlignment = HorizontalAlignment.Left;
                }
            }
            else
            {
                if (Interface.MainWindow.window.CheckBox_HandDetail.IsChecked == true)
                {
                    Interface.MainWindow.window.LeftHandEasyGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.RightHandEasyGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.LeftHandDetailGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.RightHandDetailGrid.Visibility = Visibility.Visible;
                    Interface.MainWindow.window.CheckBox_HandDetail.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else
                {
                    Interface.MainWindow.window.LeftHandEasyGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.RightHandEasyGrid.Visibility = Visibility.Visible;
                    Interface.MainWindow.window.LeftHandDetailGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.RightHandDetailGrid.Visibility = Visibility.Hidden;
                    Interface.MainWindow.window.CheckBox_HandDetail.HorizontalAlignment = HorizontalAlignment.Right;
                }
            }

            // Runs once after the grid visibility is settled.
            PropertyWindowAdmin.ChangePropertyWindow();
        }

        // ポーズやスケールに合わせてカメラを調整する
        public static void GetSphereData(UC_ObjectListNode o, bool leftFlg)
        {
            // Uses only the first mesh part of the hand model. Its vertices are read from the raw
            // bytes in `Collision.handVertexData` at this part's vertex stride.
            ModelMeshPart part = Contents.handModel.Meshes[0].MeshParts[0];

            // The bounds start unset, so the first vertex sets all six of them.
            float? minX = null;
            float? minY = null;
            float? minZ = null;

            float? maxX = null;
            float? maxY = null;
            float? maxZ = null;

            Matrix[] handMat;
            Matrix handWorld;
            // Bone matrices and world matrix come from the chosen hand of the object node.
            if (leftFlg)
            {
                handMat = o.leftHandMat;
                handWorld = o.leftHandWorld;
            }
            else
            {
                handMat = o.rightHandMat;
                handWorld = o.rightHandWorld;
            }

            for (int i = 0; i < part.NumVertices; i++)
            {
                // Byte offset of vertex `i`; the position, blend index and blend weight offsets
                // are added to it.
                int strIndex = i * part.VertexBuffer.VertexDeclaration.VertexStride;

                int vertexPosStr = Collision.handModel_PosOffset + strIndex;
                int vertexBlendIndicesStr = Collision.handModel_BlendIndicesOffset + strIndex;
                int vertexBlendWeightStr = Collision.handModel_BlendWeightOffset + strIndex;

                Vector3 srcPosition = new Vector3();
                // The position is three consecutive 4-byte floats.
                srcPosition.X = BitConverter.ToSingle(Collision.handVertexData, vertexPosStr);
                srcPosition.Y = BitConverter.ToSingle(Collision.handVertexData, vertexPosStr + 4);
                srcPosition.Z = BitConverter.ToSingle(Collision.handVertexData, vertexPosStr + 4 + 4);

                // The matrix starts as all zeros, not identity, so after the four additions it is
                // the weighted sum of four bone matrices. Blend indices are read as single bytes
                // and weights as 4-byte floats.
                Matrix matrix = new Matrix();
                matrix += handMat[Collision.handVertexData[vertexBlendIndicesStr + 0]] * BitConverter.ToSingle(Collision.handVertexData, vertexBlendWeightStr + 0);
                matrix += handMat[Collision.handVertexData[vertexBlendIndicesStr + 1]] * BitConverter.ToSingle(Collision.handVertexData, vertexBlendWeightStr + 4);
                matrix += handMat[Collision.handVertexData[vertexBlendIndicesStr + 2]] * BitConverter.ToSingle(Collision.handVertexData, vertexBlendWeightStr + 4 + 4);
                matrix += handMat[Collision.handVertexData[vertexBlendIndicesStr + 3]] * BitConverter.ToSingle(Collision.handVertexData, vertexBlendWeightStr + 4 + 4 + 4);

                // Skinning is applied first, then the hand's world transform.
                Vector3 temp_Vector3 = Vector3.Transform(srcPosition, matrix);
                Vector3 dstPosition = Vector3.Transform(temp_Vector3, handWorld);

                // Each axis grows the axis-aligned bounding box of the posed hand.
                if (minX == null || dstPosition.X < minX)
                {
                    minX = dstPosition.X;
                }
                if (minY == null || dstPosition.Y < minY)
                {
                    minY = dstPosition.Y;
                }
                if (minZ == null || dstPosition.Z < minZ)
                {
                    minZ = dstPosition.Z;
                }

                if (maxX == null || dstPosition.X > maxX)
                {
                    maxX = dstPosition.X;
                }
                if (maxY == null || dstPosition.Y > maxY)
                {
                    maxY = dstPosition.Y;
                }
                if (maxZ == null || dstPosition.Z > maxZ)
                {
                    maxZ = dstPosition.Z;
                }
            }

            Vector3 eye = new Vector3(0, 0, 0);

            float len = 0;

            // The centre of the box is what gets written to the camera's `_eye` fields.
            eye = new Vector3((float)(minX + maxX) / 2, (float)(minY + maxY) / 2, (float)(minZ + maxZ) / 2);

            float x = (float)(maxX - minX);
            float y = (float)(maxY - minY);
            float z = (float)(maxZ - minZ);
            // `r` is half the box diagonal. For example, a 2 x 2 x 1 box has diagonal 3 and r 1.5.
            float r = (float)(Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2) + Math.Pow(z, 2)) / 2);

            // With the view mode checkbox checked, the distance is twice the radius, divided by
            // the aspect when the view is taller than wide.
            if (Interface.MainWindow.window.SelectViewModeCheckBox.IsChecked == true)
            {
                len = (Camera.aspect >= 1.0f) ? r * 2 : r * 2 / Camera.aspect;
            }
            else
            {
                // Otherwise the distance makes the sphere fit the field of view: len = r / sin(fov
                // / 2). For example, fov 60 gives len = 2r, which is 3 for r 1.5. Below aspect 1
                // the fov is first scaled by the aspect, which makes the distance longer.
                float fov = (Camera.aspect >= 1.0f) ? Camera.WorkingTagCamera._fov : Camera.WorkingTagCamera._fov * Camera.aspect;
                len = (float)(r / Math.Sin(MathHelper.ToRadians(fov / 2)));
            }

            // The results are written onto the working tag camera through `SetData_NoProtect` with
            // the Etc history type.
            AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_len", len, CameraHistoryTitle.CameraHistoryType.Etc);
            AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_eye_x", eye.X, CameraHistoryTitle.CameraHistoryType.Etc);
            AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_eye_y", eye.Y, CameraHistoryTitle.CameraHistoryType.Etc);
            AllData.SetData_NoProtect(Camera.WorkingTagCamera, "_eye_z", eye.Z, CameraHistoryTitle.CameraHistoryType.Etc);
        }

        /// <summary>
        /// Opens a HnadTool undo group and records the current value of every bend slot of each
        /// selected hand tag in MODEL panels as the before state. It then pauses undo while the
        /// slider is moved and sets `MouseInfo.ToolActionFlg`.
        /// </summary>
        public static void HandSliderButtonDown(object sender, MouseButtonEventArgs e)
        {
            UndoAdmin.StartUndo(UndoNodeType.HnadTool);

            foreach (UC_ObjectListNode panel in TCObject.ObjListPanel.Children)
            {
                if (panel.type == PropertyWindowType.MODEL)
                {
                    foreach (UC_Tag tag in panel.TagPanel.Children)
                    {
                        if (tag.type == PropertyWindowType.HAND && tag.IsSelected)
                        {
                            HandTagData tagData = (HandTagData)AllData.GetData(tag.DataKey);

                            for (int i = 0; i < HandTagData.HAND_BEND_COUNT; i++)
                            {
                                // All slots are recorded, not only the group under the slider.
                                UndoAdmin.SetBeforeData(tagData, "_bendRangeList", tagData.bendRangeList[i], i);
                            }
                        }
                    }
                }
            }

            UndoAdmin.PauseUndo();

            MouseInfo.ToolActionFlg = true;
        }

        /// <summary>
        /// Starts a drag on a hand tool button. It stores the press position and, for each selected
        /// hand tag of a selected panel, the current bend of slot `_dragBendNum`, which
        /// `HandToolMouseMove` set when the pointer moved over this button. It then opens a
        /// HnadTool undo group holding the before values of all slots and pauses undo. Nothing
        /// happens if the sender is not a Button.
        /// </summary>
        public static void HandToolButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button button = sender as Button;

            if (button != null)
            {
                _dragPos = e.GetPosition(Interface.MainWindow.window);
                // A fresh list replaces the previous one, so its entries start at index 0 for the
                // new drag.
                _dragStartData = new System.Collections.Generic.List<float>();

                // This traversal order must match the one in `HandToolMouseMove`, which pairs tags
                // with these values by position.
                foreach (UC_ObjectListNode panel in TCObject.ObjListPanel.Children)
                {
                    if (panel.IsSelected)
                    {
                        foreach (UC_Tag tag in panel.TagPanel.Children)
                        {
                            if (tag.type == PropertyWindowType.HAND && tag.IsSelected)
                            {
                                HandTagData tagData = (HandTagData)AllData.GetData(tag.DataKey);
                                _dragStartData.Add(tagData.bendRangeList[_dragBendNum]);
                            }
                        }
                    }
                }

                UndoAdmin.StartUndo(UndoNodeType.HnadTool);
                foreach (UC_ObjectListNode panel in TCObject.ObjListPanel.Children)
                {
                    if (panel.type == PropertyWindowType.MODEL)
                    {
                        foreach (UC_Tag tag in panel.TagPanel.Children)
                        {
                            if (tag.type == PropertyWindowType.HAND && tag.IsSelected)
                            {
                                HandTagData tagData = (HandTagData)AllData.GetData(tag.DataKey);

                                for (int i = 0; i < HandTagData.HAND_BEND_COUNT; i++)
                                {
                                    UndoAdmin.SetBeforeData(tagData, "_bendRangeList", tagData.bendRangeList[i], i);
                                }
                            }
                        }
                    }
                }
                UndoAdmin.PauseUndo();
            }
        }

        /// <summary>
        /// Runs on every move over a hand tool button. It picks the slot from the button's Tag and
        /// moves the cursor image to the pointer. While a drag is active, it sets that slot on each
        /// selected hand tag to the tag's start bend plus the drag offset, rounded and clamped to
        /// 0..100. An empty Tag ends the handler before anything else happens.
        /// </summary>
        public static void HandToolMouseMove(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            string tag = button.Tag.ToString();

            if (tag == "")
            {
                return;
            }

            // A Tag starting with 'l' carries its slot number after four leading characters and
            // addresses the left half. Any other Tag has five leading characters and addresses the
            // right half. Example: if 7 remains after the prefix, the slot is 7 in the first case
            // and 7 + `HAND_BEND_COUNT / 2` in the second.
            if (tag[0] == 'l')
            {
                tag = tag.Remove(0, 4);
                _dragBendNum = int.Parse(tag);
            }
            else
            {
                tag = tag.Remove(0, 5);
                _dragBendNum = int.Parse(tag) + (HandTagData.HAND_BEND_COUNT / 2);
            }

            // The cursor image follows the pointer whether or not a drag is active.
            Point p = e.GetPosition(Interface.MainWindow.window.HandToolCursorCanvas);
            System.Windows.Controls.Canvas.SetTop(Interface.MainWindow.window.HandToolCursor, p.Y);
            System.Windows.Controls.Canvas.SetLeft(Interface.MainWindow.window.HandToolCursor, p.X);

            if (button != null)
            {
                // Editing needs both a recorded start list and a held left button; hovering alone
                // only updates the slot and the cursor.
                if ((_dragStartData != null && _dragStartData.Count > 0) && (e.LeftButton == MouseButtonState.Pressed))
                {
                    Point dragPosAfter = e.GetPosition(Interface.MainWindow.window);

                    // Halving makes two pixels of movement equal one bend unit, and Y is negated
                    // so upward drags give positive values.
                    float moveX = (float)((dragPosAfter.X - _dragPos.X) / 2);
                    float moveY = (float)-((dragPosAfter.Y - _dragPos.Y) / 2);

                    float ans = 0;

                    // Chooses how the movement becomes one number. Setting 0 projects it onto (0,
                    // 1) rotated by -`cursorAngle` degrees, so it equals `moveY` at angle 0 and
                    // `moveX` at angle 90. Setting 1 uses vertical only, 2 horizontal only and 3
                    // their sum. Any other setting leaves `ans` at 0, which the threshold below
                    // ignores.
                    switch (Interface.Properties.Settings.Default.SliderMouseMoveAxis)
                    {
                        case 0:
                            Vector2 normalize = Vector2.Transform(new Vector2(0, 1), Matrix.CreateRotationZ(MathHelper.ToRadians(-cursorAngle)));
                            ans = Vector2.Dot(normalize, new Vector2(moveX, moveY));
                            break;
                        case 1:
                            ans = moveY;
                            break;
                        case 2:
                            ans = moveX;
                            break;
                        case 3:
                            ans = moveX + moveY;
                            break;
                    }

                    // Offsets of 0.5 or less are ignored. With setting 1 or 2, a one-pixel move
                    // gives exactly 0.5 and changes nothing.
                    if (!float.IsNaN(ans) && Math.Abs(ans) > 0.5f)
                    {
                        MouseInfo.ToolActionFlg = true;

                        int count = 0;
                        foreach (UC_ObjectListNode panel in TCObject.ObjListPanel.Children)
                        {
                            if (panel.IsSelected)
                            {
                                foreach (UC_Tag tagPanel in panel.TagPanel.Children)
                                {
                                    if (tagPanel.type == PropertyWindowType.HAND && tagPanel.IsSelected)
                                    {
                                        HandTagData tagData = (HandTagData)AllData.GetData(tagPanel.DataKey);

                                        // Prepares this tag's list so the following
                                        // `SpeedSettingList` call writes into it; the two calls
                                        // must stay paired for each tag.
                                        AllData.SpeedSettingListReady(tagData, "_bendRangeList", tagData._protect);

                                        // The offset is always added to the stored start value,
                                        // not the current one, so the result depends only on the
                                        // total drag. Example with setting 1 and start 30:
                                        // dragging 40 pixels up gives ans 20 and bend 50, while a
                                        // 200-pixel drag gives 130, clamped to 100.
                                        float bend = (float)Math.Round(_dragStartData[count] + ans);
                                        bend = Math.Max(0, Math.Min(100, bend));
                                        AllData.SpeedSettingList(_dragBendNum, bend);

                                        // `count` advances only for tags matching the same filter
                                        // used in `HandToolButtonDown`, which keeps the pairing by
                                        // position.
                                        count++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Emptying the start list ends the drag, because `HandToolMouseMove` changes nothing
        /// without a non-empty list.
        /// </summary>
        public static void HandToolButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragStartData != null && _dragStartData.Count > 0)
            {
                _dragStartData.Clear();
            }
        }

        /// <summary>
        /// Writes the fixed start pose into one hand tag: flg 1 resets the left half, 2 the right
        /// half, and 0 or any other value both halves. The list is prepared once, so every write
        /// from both helper calls goes to this tag.
        /// </summary>
        public static void InitializeTagPose(UC_Tag tag, int flg)
        {
            HandTagData tData = (HandTagData)AllData.GetData(tag.DataKey);

            AllData.SpeedSettingListReady(tData, "_bendRangeList");

            switch (flg)
            {
                // どちらも初期化
                case 0:
                default:
                    InitializeTagPoseHelper(false);
                    InitializeTagPoseHelper(true);
                    break;
                // 左手のみ初期化
                case 1:
                    InitializeTagPoseHelper(false);
                    break;
                // 右手のみ初期化
                case 2:
                    InitializeTagPoseHelper(true);
                    break;
            }
        }

        private static void InitializeTagPoseHelper(bool right)
        {
            // Writes 19 start bends to slots 0 to 18 of one hand, offset by `HAND_BEND_COUNT / 2`
            // for the right hand. `SpeedSettingListReady` must already have been called for the
            // target tag.
            int i = 0;
            if (right == true)
            {
                i = HandTagData.HAND_BEND_COUNT / 2;
            }

            AllData.SpeedSettingList(0 + i, 36.1615257f);
            AllData.SpeedSettingList(1 + i, 55.40381f);
            AllData.SpeedSettingList(2 + i, 39.63113f);
            AllData.SpeedSettingList(3 + i, 45.02496f);
            AllData.SpeedSettingList(4 + i, 48.72642f);
            AllData.SpeedSettingList(5 + i, 60.90368f);
            AllData.SpeedSettingList(6 + i, 30.93146f);
            AllData.SpeedSettingList(7 + i, 72.27823f);
            AllData.SpeedSettingList(8 + i, 72.01616f);
            AllData.SpeedSettingList(9 + i, 49.26452f);
            AllData.SpeedSettingList(10 + i, 61.76384f);
            AllData.SpeedSettingList(11 + i, 59.51651f);
            AllData.SpeedSettingList(12 + i, 45.19711f);
            AllData.SpeedSettingList(13 + i, 58.40505f);
            AllData.SpeedSettingList(14 + i, 55.41759f);
            AllData.SpeedSettingList(15 + i, 42.72117f);
            AllData.SpeedSettingList(16 + i, 55.12921f);
            AllData.SpeedSettingList(17 + i, 51.88002f);
            AllData.SpeedSettingList(18 + i, 40.212f);
        }

        public static void Reset()
        {
            // Resets only the hand whose toggle is active: the left (flg 1) unless the right
            // toggle is checked (flg 2).
            int flg = 1;
            if (Interface.MainWindow.window.ToolRightHandToggleButton.IsChecked == true)
            {
                flg = 2;
            }

            foreach (UC_ObjectListNode panel in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in panel.TagPanel.Children)
                {
                    if (tag.IsSelected)
                    {
                        Data tData = AllData.GetData(tag.DataKey);
                        // The HAND check uses the stored data's `BaseDataType`, and tags in every
                        // panel are considered.
                        if (tData.BaseDataType == PropertyWindowType.HAND)
                        {
                            InitializeTagPose(tag, flg);
                        }
                    }
                }
            }

            // Runs once, after all selected tags are reset.
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        /// <summary>
        /// Copies bend values between the hands of each selected hand tag in selected MODEL panels.
        /// flg 0 swaps the halves, 1 copies left onto right and 2 copies right onto left; any other
        /// value writes nothing.
        /// </summary>
        public static void MirrorAction(int flg = 0)
        {
            foreach (UC_ObjectListNode panel in TCObject.ObjListPanel.Children)
            {
                if (panel.type == PropertyWindowType.MODEL && panel.IsSelected)
                {
                    foreach (UC_Tag tag in panel.TagPanel.Children)
                    {
                        if (tag.IsSelected && tag.type == PropertyWindowType.HAND)
                        {
                            HandTagData tData = (HandTagData)AllData.GetData(tag.DataKey);
                            AllData.SpeedSettingListReady(tData, "_bendRangeList");

                            int half = HandTagData.HAND_BEND_COUNT / 2;

                            if (flg == 0)
                            {
                                // The old right values are copied out before the next loop writes
                                // left values into those slots, so the third loop can still place
                                // them on the left.
                                float[] data = new float[half];
                                for (int i = 0; i < half; i++)
                                {
                                    data[i] = tData.bendRangeList[i + half];
                                }

                                for (int i = 0; i < half; i++)
                                {
                                    // Left slot `i` maps to right slot `i + half`, the same
                                    // pairing `ConvertBend` uses to share curves.
                                    AllData.SpeedSettingList(i + half, tData.bendRangeList[i]);
                                }

                                for (int i = 0; i < half; i++)
                                {
                                    AllData.SpeedSettingList(i, data[i]);
                                }
                            }
                            else if (flg == 1)
                            {
                                for (int i = 0; i < half; i++)
                                {
                                    AllData.SpeedSettingList(i + half, tData.bendRangeList[i]);
                                }
                            }
                            else if (flg == 2)
                            {
                                for (int i = 0; i < half; i++)
                                {
                                    AllData.SpeedSettingList(i, tData.bendRangeList[i + half]);
                                }
                            }
                        }
                    }
                }
            }
        }


        #endregion
    }
}
