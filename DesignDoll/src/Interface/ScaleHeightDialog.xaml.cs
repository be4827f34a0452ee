/*
 * A modal dialog that asks for a body height. The static Show builds it at the saved dialog
 * position, shows the unit from settings and prefills the last accepted text. After the dialog
 * closes, Show saves its position and, on OK, passes the parsed value to
 * PropertyWindow_Scale.SetHeight. OK and Cancel set DialogResult, which closes the modal window,
 * and dragging the window bar moves it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Interface
{
    /// <summary>
    /// ScaleHeightDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ScaleHeightDialog : Window
    {
        /// <summary>
        /// The last accepted text, shared by all instances; it starts at 170.
        /// </summary>
        static string TempScaleHeight = "170";

        public ScaleHeightDialog()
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

        public static void Show(Window owner)
        {
            ScaleHeightDialog dd = new ScaleHeightDialog();
            dd.Owner = owner;
            double left = 0, top = 0;
            LayoutSetting.GetDialogPosition(owner, ref left, ref top);
            dd.Left = left;
            dd.Top = top;
            dd.UnitTextBlock.Text = Properties.Settings.Default.BaseModelHeightUnit;
            dd.HeightTextBox.BindText = TempScaleHeight;

            dd.ShowDialog();
            // The position is saved whether the dialog was accepted or cancelled.
            LayoutSetting.SaveDialogPosition(dd.Left, dd.Top);

            // ユーザーが問題ないのならば、入力された身長を適用する。
            if (dd.DialogResult.Value == true)
            {
                DesignDoll.PropertyWindow_Scale.SetHeight(DesignDoll.DeepCopy.floatParse(dd.HeightTextBox.BindText, 1));
                // The text is remembered only after OK, so edits made before a cancel are
                // discarded.
                TempScaleHeight = dd.HeightTextBox.BindText;
            }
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
            // The parameterless call resolves to Window.DragMove, not to this handler.
            this.DragMove();
        }
    }
}
