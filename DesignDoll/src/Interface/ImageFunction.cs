/*
 * Turns the last render target of a given type, read back from XNA as raw bytes, into frozen WPF
 * bitmaps, optionally cropped to a rectangle, and rescales WPF images to a given pixel size. Each
 * readback goes through RenderTarget2Byte, which fills a width*height*4 buffer and swaps channel
 * bytes in place before the bytes go into a Bgra32 WriteableBitmap at 96 dpi.
 */
using DesignDoll;

using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;

namespace Interface
{
    internal class ImageFunction
    {
        /// <summary>
        /// Crops by building a full-size frozen bitmap and then copying only rect out of it into a
        /// second bitmap, so rect must lie inside width by height; e.g. 640x480 with rect
        /// (100,50,200,100) gives a 200x100 bitmap of pixels x 100-299, y 50-149.
        /// </summary>
        public static WriteableBitmap RenderTarget2WriteableBitmap(RenderTargetAdmin.RenderTargetType type, int width, int height, Int32Rect rect)
        {



            byte[] buffer = RenderTarget2Byte(type, width, height);

            WriteableBitmap firstRender = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            firstRender.WritePixels(new Int32Rect(0, 0, width, height), buffer, width * 4, 0);
            firstRender.Freeze();

            byte[] new_byte = new byte[rect.Width * rect.Height * 4];

            firstRender.CopyPixels(rect, new_byte, rect.Width * 4, 0);

            WriteableBitmap secondRender = new WriteableBitmap(rect.Width, rect.Height, 96, 96, PixelFormats.Bgra32, null);
            secondRender.WritePixels(new Int32Rect(0, 0, rect.Width, rect.Height), new_byte, rect.Width * 4, 0);
            secondRender.Freeze();

            return secondRender;
        }

        public static WriteableBitmap RenderTarget2WriteableBitmap(RenderTargetAdmin.RenderTargetType type, int width, int height)
        {

            byte[] buffer = RenderTarget2Byte(type, width, height);

            WriteableBitmap firstRender = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            firstRender.WritePixels(new Int32Rect(0, 0, width, height), buffer, width * 4, 0);
            firstRender.Freeze();

            return firstRender;
        }

        /// <summary>
        /// The buffer holds four bytes per pixel, so width and height are expected to be the render
        /// target's own pixel size.
        /// </summary>
        public static byte[] RenderTarget2Byte(RenderTargetAdmin.RenderTargetType type, int width, int height)
        {
            byte[] buffer = new byte[width * height * 4];
            ((Microsoft.Xna.Framework.Graphics.Texture2D)RenderTargetAdmin.GetRenderTarget_Last(type)).GetData(buffer);

            Change_XNAByte2WPFByte(ref buffer, width, height);

            return buffer;
        }

        /// <summary>
        /// The swap runs on the caller's own array, so buffer is left in the swapped order after
        /// the call.
        /// </summary>
        public static WriteableBitmap XNAByte2WriteableBitmap(byte[] buffer, int width, int height)
        {

            WriteableBitmap bmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);

            //色の並び順を変換
            Change_XNAByte2WPFByte(ref buffer,width,height);

            bmp.WritePixels(new Int32Rect(0, 0, width, height), buffer, width * 4, 0);
            bmp.Freeze();

            return bmp;
        }

        //RenderTargetのデータ順はなぜか違うので
        //XNA由来のByte配列に対して最適化
        public static void Change_XNAByte2WPFByte(ref byte[] buffer, int width, int height)
        {
            //WPF用に配列を変形
            for (int i = 0, end = (width * height * 4) - 2; i < end; i += 4)
            {
                // Swaps bytes 0 and 2 of each 4-byte pixel and leaves bytes 1 and 3 alone; e.g.
                // 2x1 pixels give 8 bytes and end 6, so i takes 0 and 4 and both pixels are
                // swapped.
                var temp_byte = buffer[i];
                buffer[i] = buffer[i + 2];
                buffer[i + 2] = temp_byte;
            }
        }

        /// <summary>
        /// Scale is target size over source size in device-independent units, e.g. a 200-wide
        /// source with targetW 100 gives scaleX 0.5; the image is drawn at its own size and the
        /// transform fits it into the targetW by targetH bitmap.
        /// </summary>
        public static RenderTargetBitmap GetTransformImageSource(BitmapSource source, int targetW, int targetH)
        {
            var scaleX = targetW / source.Width;
            var scaleY = targetH / source.Height;

            // ScaleTransformで変形した画像を描画するクラス
            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(source, new Rect(0, 0, source.Width, source.Height));
            }

            // 拡大縮小を定義する
            var scaleTransform = new ScaleTransform();
            scaleTransform.SetValue(ScaleTransform.ScaleXProperty, scaleX);
            scaleTransform.SetValue(ScaleTransform.ScaleYProperty, scaleY);
            drawingVisual.Transform = scaleTransform;

            // 画像にscaleTransformの定義を反映する
            var scaleTransformedImage = new RenderTargetBitmap(targetW, targetH, 96, 96, PixelFormats.Pbgra32);
            scaleTransformedImage.Render(drawingVisual);
            // Freezing makes the result immutable so it can be shared across threads.
            scaleTransformedImage.Freeze();

            return scaleTransformedImage;
        }
    }
}
