/*
 * A custom modal dialog with two static Show overloads: a yes/cancel message returning bool, and a
 * text prompt returning a string. The constructor hooks the title bar for dragging and the close
 * button as cancel, and OnClosed unhooks both. Each Show places the dialog using LayoutSetting
 * before showing it and passes its final Left/Top back to LayoutSetting after it closes.
 */
using System.Windows;
using System.Windows.Input;
using Interface.Properties;

namespace Interface
{
    /// <summary>
    /// mymessagebox.xaml の相互作用ロジック
    /// </summary>
    public partial class MyMessageBox
    {
        public MyMessageBox()
        {
            InitializeComponent();

            // The tablet effect is suppressed only when the user setting asks for it.
            if (Settings.Default.TabletFlicksHide)
            {
                //タブレットの振りフィードバックを無効にする
                SetPropClass.HideTabletEffect(this);

            }

            WindowBar.MouseLeftButtonDown += DragMove;

            // The close button acts as cancel: it sets DialogResult to false, which also closes
            // the modal window.
            WindowCloseButton.MouseLeftButtonDown += Button_CancelClick;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Both handlers attached in the constructor are removed here before the base close
            // logic runs.
            WindowBar.MouseLeftButtonDown -= DragMove;

            WindowCloseButton.MouseLeftButtonDown -= Button_CancelClick;

            base.OnClosed(e);
        }

		/// <summary>
		/// キャンセルボタン付きメッセージボックス
		/// </summary>
		public static bool Show(Window owner, string text, bool cancelButtonFlg = true)
        {
            MyMessageBox msg = new MyMessageBox();

            msg.Owner = owner;

            if (cancelButtonFlg == true)
            {
                msg.cancelButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                msg.cancelButton.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Message-only mode: the input box is collapsed so it takes no space.
            msg.InputBox.Visibility = System.Windows.Visibility.Collapsed;

            msg.textBlock1.Text = text;

            double dstx = 0.0, dsty = 0.0;
            LayoutSetting.GetDialogPosition(owner, ref dstx, ref dsty);
            msg.Left = dstx;
            msg.Top = dsty;

            // Blocks until DialogResult is set by a button or the window is closed.
            msg.ShowDialog();

            LayoutSetting.SaveDialogPosition(msg.Left, msg.Top);

            return (bool)msg.DialogResult;
        }

		/// <summary>
		/// キャンセルボタン付きのメッセージボックス（文字列入力付き）
		/// </summary>
		public static string Show(Window owner, string text, string DefaultInputString, bool cancelButtonFlg = true)
        {
            MyMessageBox msg = new MyMessageBox();

            msg.Owner = owner;

            if (cancelButtonFlg == true)
            {
                msg.cancelButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                msg.cancelButton.Visibility = System.Windows.Visibility.Collapsed;
            }

            msg.InputBox.Visibility = System.Windows.Visibility.Visible;

            msg.textBlock1.Text = text;
            msg.InputBox.Text = DefaultInputString;
            // Focusing and selecting the default text before showing lets the first keystroke
            // replace it.
            msg.InputBox.Focus();
            msg.InputBox.SelectAll();

            double dstx = 0.0, dsty = 0.0;
            LayoutSetting.GetDialogPosition(owner, ref dstx, ref dsty);
            msg.Left = dstx;
            msg.Top = dsty;

            bool res = (bool)msg.ShowDialog();

            LayoutSetting.SaveDialogPosition(msg.Left, msg.Top);

            // Example: with default "Pose1", clearing the box and pressing OK returns "Pose1".
            // Cancel returns "", so callers can treat "" as cancelled unless the default itself is
            // empty.
            if (res == true && msg.InputBox.Text != "")
            {
                return msg.InputBox.Text;
            }
            else if (res == true && msg.InputBox.Text == "")
            {
                return DefaultInputString;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Setting DialogResult on a window shown with ShowDialog closes it, and the value becomes
        /// ShowDialog's result.
        /// </summary>
        private void Button_OkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Button_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Calls Window.DragMove, which works only while the left button is held, hence the
        /// MouseLeftButtonDown hookup.
        /// </summary>
        private void DragMove(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

    }
}
