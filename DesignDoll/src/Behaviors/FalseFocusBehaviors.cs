/*
 * Keeps keyboard focus off the attached element by marking the tunnelling preview focus event
 * handled whenever the element itself is the focus target.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Behaviors
{
	/// <summary>
	/// フォーカス奪取
	/// </summary>
	public class FalseFocusBehaviors : Behavior<UIElement>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.PreviewGotKeyboardFocus += AssociatedObject_PreviewGotKeyboardFocus;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.PreviewGotKeyboardFocus -= AssociatedObject_PreviewGotKeyboardFocus;
		}

		private void AssociatedObject_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// NewFocus equals sender only when the element itself would take focus; a descendant's
			// focus passes through untouched.
			if (e.NewFocus == sender)
			{
				e.Handled = true;	// フォーカスが当たらない
			}
		}
	}
}
