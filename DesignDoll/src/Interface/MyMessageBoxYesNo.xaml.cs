using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Interface.Properties;

namespace Interface
{
    /// <summary>
    /// MyMessageBoxYesNo.xaml の相互作用ロジック
    /// </summary>
    public partial class MyMessageBoxYesNo : Window
    {
        bool noFlg;

        public MyMessageBoxYesNo()
        {
            InitializeComponent();

            if (Settings.Default.TabletFlicksHide)
            {
                SetPropClass.HideTabletEffect(this);
            }

            this.WindowBar.MouseLeftButtonDown += DragMove;
            this.WindowCloseButton.MouseLeftButtonDown += this.Button_CancelClick;

            noFlg = false;
        }

        public static Resulut Show(Window owner, string text)
        {
            MyMessageBoxYesNo dlg = new MyMessageBoxYesNo();

            dlg.textBlock1.Text = text;
            dlg.Owner = owner;

            // ダイアログを開く位置の取得
            double openLeft = 0;
            double openTop = 0;
            LayoutSetting.GetDialogPosition(owner, ref openLeft, ref openTop);

            dlg.Left = openLeft;
            dlg.Top = openTop;
            dlg.ShowDialog();

            // ダイアログを開いた位置の保存
            LayoutSetting.SaveDialogPosition(dlg.Left, dlg.Top);

            if (dlg.noFlg)
            {
                return Resulut.NO;
            }
            return dlg.DialogResult != null && dlg.DialogResult.Value ? Resulut.YES : Resulut.CANCEL;
        }

        public enum Resulut
        {
            YES,
            NO,
            CANCEL
        }

        // OKボタン押下
        void Button_OkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        // Noボタン押下
        void Button_NoClick(object sender, RoutedEventArgs e)
        {
            this.noFlg = true;
            this.DialogResult = false;
        }

        // Cancelボタン押下
        void Button_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        // 左クリック押下(ダイアログのドラッグ)
        private void DragMove(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
