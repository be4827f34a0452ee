using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Interface;

namespace DesignDoll
{
    /// <summary>
    /// UC_PreviewIcon.xaml の相互作用ロジック
    /// twdファイルのサムネイル。クリックでプレビューウィンドウの開き方に応じた処理を行う
    /// </summary>
    public partial class UC_PreviewIcon : UserControl, IDisposable
    {
        //サムネイルの大きさ
        private const int THUMBNAIL_SIZE = 256;

        private string path;

        public UC_PreviewIcon(string name, string path, byte[] thumbnail)
        {
            InitializeComponent();

            this.path = path;
            NameText.Text = name;
            ToolTip = name;

            ThumbnailImage.Source = BitmapSource.Create(THUMBNAIL_SIZE, THUMBNAIL_SIZE, 96.0, 96.0,
                PixelFormats.Bgra32, null, thumbnail, THUMBNAIL_SIZE * 4);
            ThumbnailImage.Source.Freeze();

            //アイコンの大きさはプレビューウィンドウのスライダー
            SetBinding(WidthProperty, new Binding("SliderValue") { Source = PreviewWindow.win.IconSizeSlider });

            MouseLeftButtonUp += IconClick;
        }

        private void IconClick(object sender, MouseButtonEventArgs e)
        {
            switch (PreviewWindow.win.OpenWindow_OpenType)
            {
                case PreviewWindow.OpenType.open_file:
                    PreviewWindow.win.open(path);
                    break;
                case PreviewWindow.OpenType.add_file:
                    PreviewWindow.win.add(path);
                    break;
                case PreviewWindow.OpenType.open_library:
                    PreviewWindow.win.IconClickApplyTag(path);
                    break;
            }
        }

        public void Dispose()
        {
            MouseLeftButtonUp -= IconClick;
            BindingOperations.ClearBinding(this, WidthProperty);
            ThumbnailImage.Source = null;
        }
    }
}
