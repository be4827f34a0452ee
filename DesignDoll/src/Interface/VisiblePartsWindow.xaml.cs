/*
 * Shows a modal dialog that lets the user turn each of a model node's fifteen visible-parts flags
 * on or off. Show seeds one check box per flag index, from 0 to 14, and waits for the user. On OK
 * it compares each box with its flag and writes any difference through the node, recording each
 * write as an undo step. All the steps for one confirmation go into a single undo group. Cancel or
 * the close button leave the flags untouched.
 */
using DesignDoll;
using System.Windows;
using System.Windows.Controls;

namespace Interface
{
    /// <summary>
    /// VisiblePartsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VisiblePartsWindow : Window
    {
        #region コンストラクタ
        public VisiblePartsWindow()
        {
            InitializeComponent();

            //フリックキーの無効化
            if (Properties.Settings.Default.TabletFlicksHide)
            {
                SetPropClass.HideTabletEffect(this);
            }

            // Dragging the bar moves the window; the close button and Cancel set DialogResult to
            // false, which ends the modal ShowDialog call in Show.
            WindowBar.MouseLeftButtonDown += (s, e) => DragMove();
            WindowCloseButton.MouseLeftButtonUp += (s, e) => DialogResult = false;
            cancelButton.Click += (s, e) => DialogResult = false;
            okButton.Click += (s, e) => DialogResult = true;
            // These only toggle the check boxes, so the node's flags change only if the user then
            // presses OK.
            Button_AllOn.Click += (s, e) => AllCheck(true);
            Button_AllOff.Click += (s, e) => AllCheck(false);
        }
        #endregion

        #region static メソッド
        public static void Show(Window owner, UC_ObjectListNode o)
        {
            // Nodes that are not models return at once, and no dialog is shown.
            if (o.type != PropertyWindowType.MODEL) return;

            var wdw = new VisiblePartsWindow();

            wdw.Owner = owner;
            //ダイアログ位置計算
            double Xx = 0, Xy = 0;
            // Xx and Xy are filled by reference from the owner, and the window's restored position
            // is saved again after it closes.
            LayoutSetting.GetDialogPosition(owner, ref Xx, ref Xy);

            wdw.Left = Xx;
            wdw.Top = Xy;

            // Each part uses a fixed flag index, and the same index must be paired with the same
            // box in the ChangeCheckHelper calls below, or confirmed values land on the wrong
            // part.
            wdw.Check_Face.IsChecked = o.VisiblePartsFlg[0];
            wdw.Check_Neck.IsChecked = o.VisiblePartsFlg[1];
            wdw.Check_Body.IsChecked = o.VisiblePartsFlg[2];

            wdw.Check_L_UpperArm.IsChecked = o.VisiblePartsFlg[3];
            wdw.Check_R_UpperArm.IsChecked = o.VisiblePartsFlg[4];

            wdw.Check_L_LowerArm.IsChecked = o.VisiblePartsFlg[5];
            wdw.Check_R_LowerArm.IsChecked = o.VisiblePartsFlg[6];

            wdw.Check_L_Hand.IsChecked = o.VisiblePartsFlg[7];
            wdw.Check_R_Hand.IsChecked = o.VisiblePartsFlg[8];

            wdw.Check_L_UpperLeg.IsChecked = o.VisiblePartsFlg[9];
            wdw.Check_R_UpperLeg.IsChecked = o.VisiblePartsFlg[10];

            wdw.Check_L_LowerLeg.IsChecked = o.VisiblePartsFlg[11];
            wdw.Check_R_LowerLeg.IsChecked = o.VisiblePartsFlg[12];

            wdw.Check_L_Foot.IsChecked = o.VisiblePartsFlg[13];
            wdw.Check_R_Foot.IsChecked = o.VisiblePartsFlg[14];

            wdw.ShowDialog();

            // The position is stored whether the dialog was confirmed or cancelled.
            LayoutSetting.SaveDialogPosition(wdw.Left, wdw.Top);

            if (wdw.DialogResult.Value)
            {
                bool change = false;
                // The undo group is opened before the helper calls so that every changed flag's
                // action is recorded inside it.
                UndoAdmin.StartUndo(UndoNodeType.Normal);
                ChangeCheckHelper(ref change, o, 0, wdw.Check_Face.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 1, wdw.Check_Neck.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 2, wdw.Check_Body.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 3, wdw.Check_L_UpperArm.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 4, wdw.Check_R_UpperArm.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 5, wdw.Check_L_LowerArm.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 6, wdw.Check_R_LowerArm.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 7, wdw.Check_L_Hand.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 8, wdw.Check_R_Hand.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 9, wdw.Check_L_UpperLeg.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 10, wdw.Check_R_UpperLeg.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 11, wdw.Check_L_LowerLeg.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 12, wdw.Check_R_LowerLeg.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 13, wdw.Check_L_Foot.IsChecked.Value);
                ChangeCheckHelper(ref change, o, 14, wdw.Check_R_Foot.IsChecked.Value);
                // With no difference the opened group is discarded, so a confirmation that changed
                // nothing adds no empty undo step; otherwise VisiblePartsFlgApply is registered
                // for both directions and run once.
                if (change)
                {
                    UndoAdmin.AddActionData(o.VisiblePartsFlgApply, o.VisiblePartsFlgApply);
                    o.VisiblePartsFlgApply();
                    UndoAdmin.EndUndo();
                }
                else
                {
                    UndoAdmin.DisposeUndo();
                }
            }
        }
        #endregion

        #region ヘルパーメソッド

        /// <summary>
        /// For a differing flag, After is the new value and Before is the current one, read before
        /// After() writes it; for example, a true flag at index 3 with an unchecked box gives After
        /// = false and Before = true.
        /// </summary>
        private static void ChangeCheckHelper(ref bool change, UC_ObjectListNode o, int num, bool set)
        {
            if (o.VisiblePartsFlg[num] != set)
            {
                change = true;
                DesignDoll.UndoAction undoCommand = new DesignDoll.UndoAction();
                undoCommand.SetAfter(o.ChangeVisiblePartsFlg, num, set);
                undoCommand.SetBefore(o.ChangeVisiblePartsFlg, num, o.VisiblePartsFlg[num]);
                undoCommand.After();
                UndoAdmin.AddActionData(undoCommand.Before, undoCommand.After);
            }
        }

        private void AllCheck(bool flg)
        {
            // Children of the grid that are not check boxes are skipped.
            foreach (var o in this.CheckBoxGrid.Children)
            {
                var ocheck = o as CheckBox;
                if (ocheck != null)
                {
                    ocheck.IsChecked = flg;
                }
            }
        }
        #endregion
    }
}
