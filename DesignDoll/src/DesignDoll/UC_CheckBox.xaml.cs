using System.Windows;

namespace DesignDoll
{
    /// <summary>
    /// UC_CheckBox.xaml の相互作用ロジック
    /// </summary>
    public partial class UC_CheckBox : UC_IsMultiSelected
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(UC_CheckBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, StateChanged));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(object), typeof(UC_CheckBox), new FrameworkPropertyMetadata(null));

        static UC_CheckBox()
        {
            IsMultiSelectedProperty.OverrideMetadata(typeof(UC_CheckBox), new FrameworkPropertyMetadata(false, StateChanged));
        }

        public UC_CheckBox()
        {
            InitializeComponent();
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// 表示文字
        /// </summary>
        public object Text
        {
            get { return GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void StateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UC_CheckBox)d).UpdateCheckBox();
        }

        //複数選択中で値が異なる時は不確定表示
        private void UpdateCheckBox()
        {
            MainCheckBox.IsChecked = IsMultiSelected ? (bool?)null : IsChecked;
        }

        private void MainCheckBox_Click(object sender, RoutedEventArgs e)
        {
            IsChecked = MainCheckBox.IsChecked == true;
            UpdateCheckBox();
        }
    }
}
