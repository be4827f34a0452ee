using System.Windows;
using System.Windows.Controls;
using DesignDoll;

namespace Interface
{
    /// <summary>
    /// UC_Slider.xaml の相互作用ロジック
    /// SliderValueは常に整数の文字列
    /// </summary>
    public partial class UC_Slider : UC_IsMultiSelected
    {
        public static readonly DependencyProperty SliderValueProperty =
            DependencyProperty.Register("SliderValue", typeof(string), typeof(UC_Slider),
            new FrameworkPropertyMetadata("1", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SliderValueChanged, CoerceSliderValue));

        static UC_Slider()
        {
            IsMultiSelectedProperty.OverrideMetadata(typeof(UC_Slider), new FrameworkPropertyMetadata(false, MultiSelectedChanged));
        }

        public UC_Slider()
        {
            InitializeComponent();
        }

        public string SliderValue
        {
            get { return (string)GetValue(SliderValueProperty); }
            set { SetValue(SliderValueProperty, value); }
        }

        private static object CoerceSliderValue(DependencyObject d, object value)
        {
            Slider s = ((UC_Slider)d).MainSlider;
            if (s == null)
            {
                return value;
            }
            return InputTextRule.SliderText((string)value, s.Value, s.Minimum, s.Maximum);
        }

        private static void SliderValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UC_Slider u = (UC_Slider)d;
            if (u.MainSlider != null)
            {
                u.MainSlider.Value = double.Parse((string)e.NewValue);
            }
        }

        private void MainSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SliderValue = InputTextRule.SliderText(null, e.NewValue, MainSlider.Minimum, MainSlider.Maximum);
        }

        //複数選択中で値が異なる時は数値を隠す
        private static void MultiSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UC_Slider u = (UC_Slider)d;
            u.ValueText.Visibility = u.IsMultiSelected ? Visibility.Hidden : Visibility.Visible;
        }
    }
}
