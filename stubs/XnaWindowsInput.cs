// Stand-in for XNA 4.0's Windows input (Mouse.GetState / Keyboard.GetState), which read the system's cursor position in screen
// pixels, its buttons and the keys that are down, whatever window has focus. MonoGame DesktopGL fills its own only from a Game's loop.
// XNA's Keys values are Windows virtual-key codes.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
	public static class XnaWindowsInput
	{
		private static readonly Keys[] allKeys = (Keys[])Enum.GetValues(typeof(Keys));

		public static MouseState GetMouseState()
		{
			System.Drawing.Point position = Control.MousePosition;
			MouseButtons buttons = Control.MouseButtons;
			return new MouseState(position.X, position.Y, 0,
				ToButtonState(buttons, MouseButtons.Left), ToButtonState(buttons, MouseButtons.Middle), ToButtonState(buttons, MouseButtons.Right),
				ToButtonState(buttons, MouseButtons.XButton1), ToButtonState(buttons, MouseButtons.XButton2));
		}

		public static KeyboardState GetKeyboardState()
		{
			List<Keys> down = new List<Keys>();
			foreach (Keys key in allKeys)
			{
				System.Windows.Input.Key wpfKey = System.Windows.Input.KeyInterop.KeyFromVirtualKey((int)key);
				if (wpfKey != System.Windows.Input.Key.None && System.Windows.Input.Keyboard.IsKeyDown(wpfKey))
				{
					down.Add(key);
				}
			}
			return new KeyboardState(down.ToArray());
		}

		private static ButtonState ToButtonState(MouseButtons buttons, MouseButtons button)
		{
			return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
		}
	}
}
