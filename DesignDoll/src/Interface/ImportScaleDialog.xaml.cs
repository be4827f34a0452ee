using System.Windows;
using System.Windows.Input;
using DesignDoll;

namespace Interface
{
    /// <summary>
    /// ImportScaleDialog.xaml の相互作用ロジック
    /// インポートしたモデルを、指定した軸の長さに合わせて拡大縮小する
    /// </summary>
    public partial class ImportScaleDialog : Window
    {
        static string TempImportScaleRange = "170";
        static int TempImportScaleAxis = 1;

        public ImportScaleDialog()
        {
            InitializeComponent();

            if (Properties.Settings.Default.TabletFlicksHide)
            {
                // タブレットのフリック機能を無効にする
                SetPropClass.HideTabletEffect(this);
            }

            // ウィンドウドラッグ移動用イベント追加
            WindowBar.MouseLeftButtonDown += new MouseButtonEventHandler(DragMove);

            // 閉じるボタンイベント追加
            WindowCloseButton.MouseLeftButtonDown += new MouseButtonEventHandler(Button_CancelClick);
        }

        /// <summary>
        /// tagDataがnullなら選択中のインポートタグすべてに適用する
        /// </summary>
        public static void Show(Window owner, bool undoFlg, ImportTagData tagData = null)
        {
            ImportScaleDialog dd = new ImportScaleDialog();
            dd.Owner = owner;
            double left = 0, top = 0;
            LayoutSetting.GetDialogPosition(owner, ref left, ref top);
            dd.Left = left;
            dd.Top = top;
            dd.UnitTextBlock.Text = Properties.Settings.Default.BaseModelHeightUnit;
            dd.ImportScaleRangeTextBox.BindText = TempImportScaleRange;
            dd.ImportScaleAxisComboXox.SelectedIndex = TempImportScaleAxis;

            dd.ShowDialog();
            LayoutSetting.SaveDialogPosition(dd.Left, dd.Top);

            if (dd.DialogResult != true)
            {
                return;
            }
            TempImportScaleRange = dd.ImportScaleRangeTextBox.BindText;
            TempImportScaleAxis = dd.ImportScaleAxisComboXox.SelectedIndex;

            if (undoFlg)
            {
                UndoAdmin.StartUndo(UndoNodeType.Normal);
            }
            if (tagData != null)
            {
                PropertyWindow_Import.ScaleToolAction(dd, tagData);
            }
            else
            {
                foreach (UC_ObjectListNode objNode in TCObject.ObjListPanel.Children)
                {
                    foreach (UC_Tag tag in objNode.TagPanel.Children)
                    {
                        if (tag.IsSelected && tag.type == PropertyWindowType.IMPORT)
                        {
                            PropertyWindow_Import.ScaleToolAction(dd, (ImportTagData)AllData.GetData(tag.DataKey));
                        }
                    }
                }
            }
            if (undoFlg)
            {
                UndoAdmin.EndUndo();
            }
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        // OKボタンが押されたときの処理
        private void Button_OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        // Cancelボタンが押されたときの処理
        private void Button_CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        // ウィンドウドラッグ移動用
        private void DragMove(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
