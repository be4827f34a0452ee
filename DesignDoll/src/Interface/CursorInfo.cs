using System.Windows;
using System.Windows.Media;

namespace Interface
{
    /// <summary>
    /// カーソル位置（ドラッグ中はMouse.GetPositionが更新されないのでOSから取る）
    /// </summary>
    public static class CursorInfo
    {
        /// <summary>
        /// 画面上の位置（MainWindowの単位に直す）
        /// </summary>
        public static Point GetPosition()
        {
            PresentationSource source = MainWindow.window == null ? null : PresentationSource.FromVisual(MainWindow.window);
            if (source == null) return ScreenPixel();
            return source.CompositionTarget.TransformFromDevice.Transform(ScreenPixel());
        }

        /// <summary>
        /// 要素に対する位置
        /// </summary>
        public static Point GetPosition(Visual relativeTo)
        {
            return relativeTo.PointFromScreen(ScreenPixel());
        }

        private static Point ScreenPixel()
        {
            System.Drawing.Point p = System.Windows.Forms.Cursor.Position;
            return new Point(p.X, p.Y);
        }
    }
}
