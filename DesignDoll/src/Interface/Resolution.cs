/*
 * Plain value pair of an integer width and height, set together by the constructor.
 */
using System.Windows;

namespace Interface
{
    public struct Resolution//解像度
    {
        public int Width;
        public int Height;

        public Resolution(int w, int h)
        {
            Width = w;
            Height = h;
        }
    }
}
