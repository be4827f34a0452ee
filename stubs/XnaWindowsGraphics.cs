// Stand-in for what XNA 4.0 on Windows did for a program that hosts its device in a window of its own (here WPF), which
// MonoGame DesktopGL does not do: a device without a MonoGame Game of the program's own, and
// GraphicsDevice.Present(sourceRectangle, destinationRectangle, overrideWindowHandle) into part of another window.
// DesktopGL makes its GL context on a Game's window: CreateDeviceWindow makes that Game once, its window hidden and only the GL
// surface. Present copies the source part of the back buffer and stretches it into the destination part of the window with GDI.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
	public static class XnaWindowsGraphics
	{
		private static Game deviceGame;

		/// <summary>
		/// new GraphicsDevice(...) の前に一度呼ぶ。width × height は最大のバックバッファを収める大きさ
		/// </summary>
		public static void CreateDeviceWindow(int width, int height)
		{
			if (deviceGame != null)
			{
				return;
			}
			deviceGame = new Game();
			new GraphicsDeviceManager(deviceGame).ApplyChanges();
			deviceGame.Window.BeginScreenDeviceChange(false);
			deviceGame.Window.EndScreenDeviceChange("", width, height);
		}

		public static void Present(this GraphicsDevice device, Rectangle? sourceRectangle, Rectangle? destinationRectangle, IntPtr overrideWindowHandle)
		{
			PresentationParameters pp = device.PresentationParameters;
			Rectangle sour = sourceRectangle ?? new Rectangle(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
			Rectangle dist = destinationRectangle ?? sour;
			byte[] pixels = new byte[sour.Width * sour.Height * 4];
			device.GetBackBufferData(sour, pixels, 0, pixels.Length);
			SwapRedBlue(pixels);

			BITMAPINFOHEADER header = new BITMAPINFOHEADER();
			header.biSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
			header.biWidth = sour.Width;
			header.biHeight = -sour.Height;//上から下へ
			header.biPlanes = 1;
			header.biBitCount = 32;
			IntPtr hdc = GetDC(overrideWindowHandle);
			try
			{
				StretchDIBits(hdc, dist.X, dist.Y, dist.Width, dist.Height, 0, 0, sour.Width, sour.Height, pixels, ref header, DIB_RGB_COLORS, SRCCOPY);
			}
			finally
			{
				ReleaseDC(overrideWindowHandle, hdc);
			}
			device.Present();
		}

		/// <summary>
		/// RGBA を GDI の BGRA に
		/// </summary>
		private static void SwapRedBlue(byte[] pixels)
		{
			for (int i = 0; i < pixels.Length; i += 4)
			{
				byte r = pixels[i];
				pixels[i] = pixels[i + 2];
				pixels[i + 2] = r;
			}
		}

		private const uint DIB_RGB_COLORS = 0;
		private const uint SRCCOPY = 0x00CC0020;

		[StructLayout(LayoutKind.Sequential)]
		private struct BITMAPINFOHEADER
		{
			public int biSize;
			public int biWidth;
			public int biHeight;
			public short biPlanes;
			public short biBitCount;
			public int biCompression;
			public int biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public int biClrUsed;
			public int biClrImportant;
		}

		[DllImport("user32.dll")]
		private static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("gdi32.dll")]
		private static extern int StretchDIBits(IntPtr hdc, int xDest, int yDest, int destWidth, int destHeight, int xSrc, int ySrc, int srcWidth, int srcHeight,
			byte[] bits, ref BITMAPINFOHEADER bitsInfo, uint usage, uint rasterOperation);
	}
}
