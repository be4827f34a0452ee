/*
 * Selects all text whenever a text box gains keyboard focus, including focus that comes from a
 * mouse click.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows.Input;

namespace Behaviors
{
	/// <summary>
	/// テキストボックスにフォーカスしたときに強制的に全選択
	/// </summary>
	public class TextBoxAllSelectBehaviors : Behavior<TextBoxBase>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.GotKeyboardFocus += textBox_GotKeyboardFocus;
			AssociatedObject.PreviewMouseLeftButtonDown += textBox_PreviewMouseLeftButtonDown;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.GotKeyboardFocus -= textBox_GotKeyboardFocus;
			AssociatedObject.PreviewMouseLeftButtonDown -= textBox_PreviewMouseLeftButtonDown;
		}

		/// <summary>
		/// フォーカス
		/// </summary>
		private void textBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			TextBoxBase textBox = (TextBoxBase)sender;
			textBox.SelectAll();
		}

		/// <summary>
		/// マウス左ボタンダウン
		/// </summary>
		private void textBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			TextBoxBase textBox = (TextBoxBase)sender;
			// Without marking the first click handled, the text box would handle that click after
			// Focus, place the caret and drop the selection that GotKeyboardFocus just made; once
			// focused, clicks pass through so the caret can be placed normally.
			if (!textBox.IsKeyboardFocused)
			{
				textBox.Focus();
				e.Handled = true;
			}
		}
	}
}
