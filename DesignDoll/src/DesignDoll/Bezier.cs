/*
 * Evaluates a quadratic Bezier curve through three control points and solves where it crosses a
 * line given as A·x + B·y + C = 0.
 */
using System;
using System.Windows;

namespace DesignDoll
{
    public class Bezier
    {
        private Point[] p;

        /// <summary>
        /// Unless chkFlg is false, the middle point must lie inside the box spanned by a and c; for
        /// example a=(0,0), b=(1,1), c=(2,0) throws because b.Y exceeds 0.
        /// </summary>
        public Bezier(Point a, Point b, Point c, bool chkFlg = true)
        {
            if (chkFlg)
            {
                if (Math.Min(a.X, c.X) > b.X || Math.Max(a.X, c.X) < b.X
                    || Math.Min(a.Y, c.Y) > b.Y || Math.Max(a.Y, c.Y) < b.Y)
                {
                    throw new ApplicationException("Bezier error");
                }
            }
            p = new[] { a, b, c };
        }

        /// <summary>
        /// Substitutes the curve into the line equation, giving x·t² + y·t + z = 0. Example: points
        /// (0,0),(0,1),(2,2) and the line x=0.5 (A=1,B=0,C=-0.5) give d=4 and t=0.5.
        /// </summary>
        public double GetT(
          double A, double B, double C)
        {
            double x = A
              * (p[2].X - 2 * p[1].X + p[0].X)
              + B
              * (p[2].Y - 2 * p[1].Y + p[0].Y);
            double y = 2 * (A * (p[1].X - p[0].X)
              + B * (p[1].Y - p[0].Y));
            double z = A * p[0].X + B * p[0].Y + C;

            double d = y * y - 4 * x * z;

            if (Math.Abs(d) < 1e-6f)
            {
                return -y / (2 * x);
            }

            // A negative discriminant means the curve misses the line, so 0 is returned.
            if (d > 0)
            {
                return (-y + Math.Sqrt(d)) / (2 * x);
            }
            return 0;
        }
        public Point GetPoint(double t)
        {
            // t is clamped to [0,1], so values from GetT outside that range yield an end point.
            t = Math.Min(1, Math.Max(0, t));
            return new Point(
              (p[2].X - 2 * p[1].X + p[0].X) * t * t
              + 2 * (p[1].X - p[0].X) * t + p[0].X,
              (p[2].Y - 2 * p[1].Y + p[0].Y) * t * t
              + 2 * (p[1].Y - p[0].Y) * t + p[0].Y);
        }
    }
}
