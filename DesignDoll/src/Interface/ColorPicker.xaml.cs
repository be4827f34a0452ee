using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Interface
{
    /// <summary>
    /// ColorPicker.xaml の相互作用ロジック
    /// スケッチのペンの色（RGBと不透明度）を選ぶ
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        /// <summary>
        /// 選択色が変わった
        /// </summary>
        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged;

        //スライダーへの反映中
        private bool showing = true;

        public ColorPicker()
        {
            InitializeComponent();
            ShowColor();
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// 選択色の不透明度
        /// </summary>
        public byte A
        {
            get { return SelectedColor.A; }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker p = (ColorPicker)d;
            p.ShowColor();
            if (p.SelectedColorChanged != null)
            {
                p.SelectedColorChanged(p, new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue));
            }
        }

        //選択色をスライダーと見本に表示
        private void ShowColor()
        {
            Color c = SelectedColor;
            showing = true;
            SliderR.Value = c.R;
            SliderG.Value = c.G;
            SliderB.Value = c.B;
            SliderA.Value = c.A;
            showing = false;
            ColorView.Background = new SolidColorBrush(c);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (showing)
            {
                return;
            }
            SelectedColor = Color.FromArgb((byte)SliderA.Value, (byte)SliderR.Value, (byte)SliderG.Value, (byte)SliderB.Value);
        }
    }
}
