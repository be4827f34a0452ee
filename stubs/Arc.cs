// Stand-in for Microsoft.Expression.Shapes.Arc of Microsoft.Expression.Drawing.dll (Blend SDK), which no package source here serves.
// A WPF Shape filling the band between the ellipse inscribed in its arranged size and the same ellipse inset by ArcThickness,
// from StartAngle to EndAngle (degrees, 0 = 12 o'clock, clockwise). Stretch None draws in the arranged box; Fill/Uniform stretch the band's bounds.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Expression.Media;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]

namespace Microsoft.Expression.Media
{
	public enum UnitType
	{
		Pixel
	}
}

namespace Microsoft.Expression.Shapes
{
	public sealed class Arc : Shape
	{
		public static readonly DependencyProperty StartAngleProperty = Register("StartAngle", 0.0);
		public static readonly DependencyProperty EndAngleProperty = Register("EndAngle", 90.0);
		public static readonly DependencyProperty ArcThicknessProperty = Register("ArcThickness", 0.0);
		public static readonly DependencyProperty ArcThicknessUnitProperty = Register("ArcThicknessUnit", UnitType.Pixel);

		private Size size;

		private static DependencyProperty Register(string name, object defaultValue)
		{
			return DependencyProperty.Register(name, defaultValue.GetType(), typeof(Arc),
				new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
		}

		public double StartAngle
		{
			get { return (double)GetValue(StartAngleProperty); }
			set { SetValue(StartAngleProperty, value); }
		}

		public double EndAngle
		{
			get { return (double)GetValue(EndAngleProperty); }
			set { SetValue(EndAngleProperty, value); }
		}

		public double ArcThickness
		{
			get { return (double)GetValue(ArcThicknessProperty); }
			set { SetValue(ArcThicknessProperty, value); }
		}

		public UnitType ArcThicknessUnit
		{
			get { return (UnitType)GetValue(ArcThicknessUnitProperty); }
			set { SetValue(ArcThicknessUnitProperty, value); }
		}

		protected override Size MeasureOverride(Size constraint)
		{
			// Like Ellipse: no size of its own, takes what the layout gives (or its own Width/Height)
			return new Size();
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// The geometry follows the arranged size; the base applies Stretch to it
			size = finalSize;
			return base.ArrangeOverride(finalSize);
		}

		protected override Geometry DefiningGeometry
		{
			get
			{
				double rx = size.Width / 2;
				double ry = size.Height / 2;
				double thickness = ArcThickness;
				double innerX = Math.Max(0, rx - thickness);
				double innerY = Math.Max(0, ry - thickness);
				double sweep = Math.Max(-360, Math.Min(360, EndAngle - StartAngle));
				if (rx <= 0 || ry <= 0 || sweep == 0)
				{
					return Geometry.Empty;
				}
				if (Math.Abs(sweep) == 360)
				{
					// 全周: 外側の楕円から内側の楕円を抜く (EvenOdd)
					GeometryGroup ring = new GeometryGroup();
					ring.Children.Add(new EllipseGeometry(new Point(rx, ry), rx, ry));
					ring.Children.Add(new EllipseGeometry(new Point(rx, ry), innerX, innerY));
					return ring;
				}
				bool isLarge = Math.Abs(sweep) > 180;
				PathFigure figure = new PathFigure();
				figure.StartPoint = PointAt(StartAngle, rx, ry);
				figure.IsClosed = true;
				figure.Segments.Add(new ArcSegment(PointAt(EndAngle, rx, ry), new Size(rx, ry), 0, isLarge, sweep > 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true));
				figure.Segments.Add(new LineSegment(PointAt(EndAngle, innerX, innerY), true));
				figure.Segments.Add(new ArcSegment(PointAt(StartAngle, innerX, innerY), new Size(innerX, innerY), 0, isLarge, sweep > 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true));
				PathGeometry geometry = new PathGeometry();
				geometry.Figures.Add(figure);
				return geometry;
			}
		}

		private Point PointAt(double angle, double rx, double ry)
		{
			double radian = angle * Math.PI / 180;
			return new Point(size.Width / 2 + rx * Math.Sin(radian), size.Height / 2 - ry * Math.Cos(radian));
		}
	}
}
