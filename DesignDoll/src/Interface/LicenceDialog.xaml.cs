using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Interface.Properties;

namespace Interface
{
    /// <summary>
    /// LicenceDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenceDialog : Window
    {
        public LicenceDialog()
        {
            InitializeComponent();

            if (Settings.Default.TabletFlicksHide)
            {
                SetPropClass.HideTabletEffect(this);
            }

            this.WindowBar.MouseLeftButtonDown += DragMove;
            this.WindowCloseButton.MouseLeftButtonDown += this.Button_CancelClick;
        }

        public static bool Show(Window owner, bool LicenceFlg)
        {
            LicenceDialog dlg = new LicenceDialog();

            if (LicenceFlg)
            {
                dlg.LicenceBox1.Text = "*********";
                dlg.LicenceBox2.Text = "*********";

                dlg.LicenceBox1.IsReadOnly = true;
                dlg.LicenceBox2.IsReadOnly = true;    
            
                dlg.LicenceBox1.Opacity = 0.2;
                dlg.LicenceBox2.Opacity = 0.2;

                dlg.LicenceStatusText.Text = Properties.Resources.string_registered;

                dlg.okButton.Visibility = System.Windows.Visibility.Collapsed;
                dlg.AuthPasteButton.IsEnabled = false;
                dlg.AuthPasteButton.Visibility = Visibility.Hidden;
            }
            else
            {
                dlg.LicenceBox1.Text = Settings.Default.Licence1;
                dlg.LicenceBox2.Text = Settings.Default.Licence2;

                dlg.okButton.Visibility = System.Windows.Visibility.Visible;
            }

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

            bool result = dlg.DialogResult == true;
            if (result && MyMessageBox.Show(owner, Properties.Resources.message_licence, true))
            {
                Settings.Default.Licence1 = dlg.LicenceBox1.Text;
                Settings.Default.Licence2 = dlg.LicenceBox2.Text;
                Settings.Default.Save();

                MyMessageBox.Show(owner, Properties.Resources.message_restart, false);
            }
            return result;
        }

        private void AuthClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            String data = Clipboard.GetText();

            if (data.Length == 19 && data[9] == '-')
            {
                LicenceBox1.Text = data.Substring(0, 9);
                LicenceBox2.Text = data.Substring(10, 9);
                return;
            }
            MyMessageBox.Show(this, Properties.Resources.message_licenceError, true);
        }

        // OKボタン押下
        void Button_OkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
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
