/*
 * Opens a Popup when a separate button is clicked and lets it close on the next outside click.
 * ClickTriggerObject must be set before the behavior attaches, because OnAttached subscribes to
 * its Click at once.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Controls;

namespace Behaviors
{
	/// <summary>
	/// ポップアップ
	/// </summary>
	public class PopupWindowBehaviors : Behavior<UIElement>
	{
		/// <summary>
		/// ポップアップ要求オブジェクト
		/// </summary>
		public static readonly DependencyProperty ClickTriggerObjectProperty = DependencyProperty.RegisterAttached("ClickTriggerObject", typeof(Button), typeof(PopupWindowBehaviors), new UIPropertyMetadata(null));
		public Button ClickTriggerObject
		{
			get
			{
				return (Button)GetValue(ClickTriggerObjectProperty);
			}
			set
			{
				SetValue(ClickTriggerObjectProperty, value);
			}
		}

		protected override void OnAttached()
		{
			base.OnAttached();
			Popup popup = AssociatedObject as Popup;
			// On anything other than a Popup the behavior stops here and never subscribes to the
			// button.
			if (popup == null)
			{
				return;
			}
			popup.AllowsTransparency = true;

			ClickTriggerObject.Click += ClickAction;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			ClickTriggerObject.Click -= ClickAction;
		}

		private void ClickAction(object sender, RoutedEventArgs e)
		{
			Popup popup = AssociatedObject as Popup;
			if (popup == null)
			{
				return;
			}
			if (!popup.IsOpen)
			{
				popup.IsOpen = true;
				// With StaysOpen false the Popup closes on a click outside it; clicks while it is
				// already open are ignored.
				popup.StaysOpen = false;
			}
		}
	}
}
