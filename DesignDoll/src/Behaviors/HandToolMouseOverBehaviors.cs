/*
 * Does the hover work for hand-tool buttons, driving MainWindow.window.HandToolCursor and
 * PropertyWindow_Hand.cursorAngle instead of the foot-tool pair. On enter the Arc gets full
 * opacity and the selection brush, the cursor element is rotated by RotateAngle, shown, and the
 * system pointer is hidden application-wide. On leave the Arc returns to 0.3 opacity with the
 * normal brush, the element is hidden and the pointer override is cleared. Nothing happens for
 * buttons without an Arc.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;
using Microsoft.Expression.Shapes;
using Interface;

namespace Behaviors
{
	/// <summary>
	/// マウスオーバー
	/// </summary>
	[Description("change Arc opacity (MouseEnter and MouseLeave)")]
	public class HandToolMouseOverBehaviors : Behavior<Button>
	{
		#region 依存関係プロパティ
		/// <summary>
		/// マウスオーバー時のブラシ
		/// </summary>
		public static readonly DependencyProperty _MouseOverBrush = DependencyProperty.RegisterAttached("MouseOverBrush", typeof(Brush), typeof(HandToolMouseOverBehaviors), new UIPropertyMetadata(null));
		public Brush MouseOverBrush
		{
			get
			{
				return (Brush)GetValue(_MouseOverBrush);
			}
			set
			{
				SetValue(_MouseOverBrush, value);
			}
		}

		/// <summary>
		/// マウスアウト時のブラシ
		/// </summary>
		public static readonly DependencyProperty _MouseOutBrush = DependencyProperty.RegisterAttached("MouseOutBrush", typeof(Brush), typeof(HandToolMouseOverBehaviors), new UIPropertyMetadata(null));
		public Brush MouseOutBrush
		{
			get
			{
				return (Brush)GetValue(_MouseOutBrush);
			}
			set
			{
				SetValue(_MouseOutBrush, value);
			}
		}

		/// <summary>
		/// Arcオブジェクト
		/// </summary>
		public static readonly DependencyProperty _arc = DependencyProperty.RegisterAttached("Arc", typeof(Arc), typeof(HandToolMouseOverBehaviors), new UIPropertyMetadata(null));
		/// <summary>
		/// Set per button; a missing Arc turns off the highlight and the cursor swap for that
		/// button.
		/// </summary>
		public Arc Arc
		{
			get
			{
				return (Arc)GetValue(_arc);
			}
			set
			{
				SetValue(_arc, value);
			}
		}


		/// <summary>
		/// 回転角
		/// </summary>
		public float RotateAngle { get; set; }
		#endregion

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.MouseEnter += MouseEnterEvent;
			AssociatedObject.MouseLeave += MouseLeaveEvent;
		}

		/// <summary>
		/// デタッチ
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.MouseEnter -= MouseEnterEvent;
			AssociatedObject.MouseLeave -= MouseLeaveEvent;
		}

		/// <summary>
		///  マウスオン
		/// </summary>
		private void MouseEnterEvent(object sender, MouseEventArgs e)
		{
			// Enter and leave return on the same condition, which keeps every pointer override
			// matched by a reset.
			if (this.Arc == null)
			{
				return;
			}
			this.Arc.Opacity = 1;
			this.Arc.Fill = (SolidColorBrush)Application.Current.Resources["MySelectIconBack_Brush"];
			//カーソル変更
			RotateTransform rotateTransform = new RotateTransform(RotateAngle);
			// The rotation centre is the middle of the element, e.g. 24×24 gives (12, 12); the
			// element is only Hidden, not Collapsed, so its ActualWidth and ActualHeight are
			// already laid out.
			rotateTransform.CenterX = MainWindow.window.HandToolCursor.ActualWidth * 0.5;
			rotateTransform.CenterY = MainWindow.window.HandToolCursor.ActualHeight * 0.5;
			MainWindow.window.HandToolCursor.RenderTransform = rotateTransform;
			MainWindow.window.HandToolCursor.Visibility = Visibility.Visible;
			// Hiding the system pointer lets the rotated element stand in for it; the stored angle
			// goes to the hand property window.
			Mouse.OverrideCursor = Cursors.None;
			// アイコンに対する角度情報を渡しておく
			DesignDoll.PropertyWindow_Hand.cursorAngle = RotateAngle;
		}

		/// <summary>
		/// マウスオフ
		/// </summary>
		private void MouseLeaveEvent(object sender, MouseEventArgs e)
		{
			if (this.Arc == null)
			{
				return;
			}
			// Returns the Arc to its resting look; the resource cast fails if the brush is not a
			// SolidColorBrush.
			this.Arc.Opacity = 0.3f;
			this.Arc.Fill = (SolidColorBrush)Application.Current.Resources["MyFontBlueWhite_Brush"];

			//カーソルを戻す
			MainWindow.window.HandToolCursor.Visibility = Visibility.Hidden;
			// Without this reset the pointer would stay hidden across the whole application.
			Mouse.OverrideCursor = null;
		}
	}
}
