using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Interface
{
    /// <summary>
    /// レイヤーウィンドウ：背景を透かしてビューの絵だけを他のソフトの上に重ねる
    /// </summary>
    public class LayerImageWindow : Window
    {
        private Image image = new Image();

        public LayerImageWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            ShowActivated = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            image.Stretch = Stretch.None;
            Content = image;
        }

        /// <summary>
        /// 表示する絵（MainWindow.DrawActionが書き込む）
        /// </summary>
        public WriteableBitmap LayerImage
        {
            get { return image.Source as WriteableBitmap; }
            set { image.Source = value; }
        }
    }
}
