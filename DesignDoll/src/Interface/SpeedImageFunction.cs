/*
 * Does the same cropped render-target readback as ImageFunction but keeps the byte buffers and
 * both bitmaps in static fields and reuses them between calls. They are rebuilt only when width,
 * height or crop size changes; otherwise each call overwrites the same arrays and returns the same
 * unfrozen WriteableBitmap, so an earlier result changes with each later call.
 */
using DesignDoll;

using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;

namespace Interface
{
    internal class SpeedImageFunction
    {
        private static int temp_w;
        private static int temp_h;

        private static byte[] temp_byteData;
        private static byte[] temp_cutByteData;

        private static WriteableBitmap temp_bitmap;
        private static WriteableBitmap return_bitmap;

        public static WriteableBitmap RenderTarget2WriteableBitmap(RenderTargetAdmin.RenderTargetType type, int width, int height, Int32Rect rect)
        {
            // This check runs before GetData so temp_byteData has width*height*4 bytes for the
            // current request; a crop at a new position but the same size keeps the cached
            // objects.
            if(temp_w != width || temp_h != height
                || return_bitmap == null
                || return_bitmap.PixelWidth != rect.Width || return_bitmap.PixelHeight != rect.Height)
            {
                temp_w = width;
                temp_h = height;

                temp_byteData = new byte[width * height * 4];

                temp_bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);


                temp_cutByteData = new byte[rect.Width * rect.Height * 4];

                return_bitmap = new WriteableBitmap(rect.Width, rect.Height, 96, 96, PixelFormats.Bgra32, null);

            }

            ((Microsoft.Xna.Framework.Graphics.Texture2D)RenderTargetAdmin.GetRenderTarget_Last(type)).GetData(temp_byteData);
            


            // Same in-place swap of bytes 0 and 2 per pixel as Change_XNAByte2WPFByte.
            for (int i = 0, end = (width * height * 4) - 2; i < end; i += 4)
            {
                var temp_byte = temp_byteData[i];
                temp_byteData[i] = temp_byteData[i + 2];
                temp_byteData[i + 2] = temp_byte;
            }

            temp_bitmap.WritePixels(new Int32Rect(0, 0, width, height), temp_byteData, width * 4, 0);

            temp_bitmap.CopyPixels(rect, temp_cutByteData, rect.Width * 4, 0);

            return_bitmap.WritePixels(new Int32Rect(0, 0, rect.Width, rect.Height), temp_cutByteData, rect.Width * 4, 0);




            return return_bitmap;

        }
    }
}
