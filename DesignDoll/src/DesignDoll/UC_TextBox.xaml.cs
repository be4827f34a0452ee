using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DesignDoll
{
    /// <summary>
    /// UC_TextBox.xaml の相互作用ロジック
    /// エンター・フォーカス喪失・TextEnterCheck()で入力を確定してBindTextに書き込む
    /// </summary>
    public partial class UC_TextBox : UserControl
    {
        public static readonly DependencyProperty BindTextProperty =
            DependencyProperty.Register("BindText", typeof(string), typeof(UC_TextBox),
            new FrameworkPropertyMetadata(DEFAULT, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, BindTextChanged));

        private const string DEFAULT = "";

        //入力中（未確定）のテキストボックス
        private static UC_TextBox editingTextBox;

        /// <summary>
        /// 入力が確定してBindTextに書き込まれた
        /// </summary>
        public event RoutedEventHandler SetBindText;

        public UC_TextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 確定値
        /// </summary>
        public string BindText
        {
            get { return (string)GetValue(BindTextProperty); }
            set { SetValue(BindTextProperty, value); }
        }

        private static void BindTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UC_TextBox)d).MainTextBox.Text = (string)e.NewValue;
        }

        /// <summary>
        /// 数値入力中ならエンター強制
        /// </summary>
        public static void TextEnterCheck()
        {
            if (editingTextBox != null)
            {
                editingTextBox.Commit();
            }
        }

        //入力の確定
        private void Commit()
        {
            if (editingTextBox == this)
            {
                editingTextBox = null;
            }
            if (InputTextRule.CanCommit(BindText, MainTextBox.Text, Interface.Properties.Resources.string_multiple))
            {
                BindText = MainTextBox.Text;
                if (SetBindText != null)
                {
                    SetBindText(this, new RoutedEventArgs());
                }
            }
            //確定できなかった入力は元に戻す
            MainTextBox.Text = BindText;
        }

        private void TextChanged_ControlStringProcess(object sender, TextChangedEventArgs e)
        {
            if (MainTextBox.Text != (BindText ?? ""))
            {
                editingTextBox = this;
            }
        }

        private void MainTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit();
            }
        }

        private void MainTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Commit();
        }
    }
}
