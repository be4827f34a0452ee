/*
 * Fits a circle through three 2D points. For a given x or y, it then picks the point on that
 * circle that lies within, or closest to, the range spanned by the three points. The constructor
 * intersects the perpendicular bisectors of start–mid and mid–end. midperpendicular supplies each
 * bisector as a slope and intercept, and marks a vertical bisector with an infinite slope and its
 * x position as the intercept. The radius is measured to start. The bounding box of the three
 * points is kept so that getY and getX can choose between the two roots of the circle equation.
 */
using System;
using Microsoft.Xna.Framework;

namespace DesignDoll
{
    /// <summary>
    ///  3点から定まる円
    /// </summary>
    class Circle
    {
        /// <summary>
        /// 円の中心
        /// </summary>
        private Vector2 center;

        /// <summary>
        /// 円の半径
        /// </summary>
        private float radius;

        /// <summary>
        /// Axis-aligned bounds of the three construction points; used only to choose between the
        /// two candidate roots.
        /// </summary>
        private float Xmin, Xmax, Ymin, Ymax;

        /// <summary>
        /// 3点から定まる円(弧?)を生成
        /// </summary>
        public Circle(Vector2 start, Vector2 mid, Vector2 end)
        {
            float pa, pb;
            midperpendicular(start, mid, out pa, out pb);

            float qa, qb;
            midperpendicular(mid, end, out qa, out qb);

            // A single center needs two non-parallel bisectors. Both vertical, or slopes within
            // 1e-5 of each other, means there is no usable intersection. The infinity test comes
            // first because infinity minus infinity is NaN, which fails the Abs comparison.
            if ((float.IsInfinity(pa) && float.IsInfinity(qa)) || Math.Abs(pa - qa) < 0.00001)
            {
                throw new ApplicationException("make circle error");
            }

            // The first bisector is the vertical line x = pb, so the center's Y comes from the
            // second line at that x.
            if (float.IsInfinity(pa))
            {
                center.X = pb;
                center.Y = qa * center.X + qb;
            }
            else if (float.IsInfinity(qa))
            {
                center.X = qb;
                center.Y = pa * center.X + pb;
            }
            else
            {
                // Solves pa·x + pb = qa·x + qb. For points (-1,0), (0,1), (1,0): pa = -1, pb = 0,
                // qa = 1, qb = 0, so the center is (0,0) and the radius is 1.
                center.X = (qb - pb) / (pa - qa);
                center.Y = pa * center.X + pb;
            }

            radius = (float)Math.Sqrt(Math.Pow(center.X - start.X, 2) +
                Math.Pow(center.Y - start.Y, 2));

            Xmin = Math.Min(Math.Min(start.X, mid.X), end.X);
            Xmax = Math.Max(Math.Max(start.X, mid.X), end.X);
            Ymin = Math.Min(Math.Min(start.Y, mid.Y), end.Y);
            Ymax = Math.Max(Math.Max(start.Y, mid.Y), end.Y);
        }

        /// <summary>
        /// 2点の垂直二等分線を求める。ただし2点を結ぶ直線の傾きがほぼ0なら傾きを無限大、定数項を中点のx座標にする
        /// </summary>
        /// <param name="s">始点</param>
        /// <param name="e">終点</param>
        /// <param name="a">傾きの項</param>
        /// <param name="b">定数項</param>
        private static void midperpendicular(Vector2 s, Vector2 e, out float a, out float b)
        {
            // A vertical segment (equal X) gives an infinite m1 in float division, so m2 = -1/m1
            // becomes zero and the bisector is horizontal.
            float m1 = (s.Y - e.Y) / (s.X - e.X);
            // A near-horizontal segment has a vertical bisector, which the slope form cannot hold,
            // so the midpoint's x is returned in b with an infinite slope.
            if (Math.Abs(m1) < 0.00001f)
            {
                a = float.PositiveInfinity;
                b = s.X + (e.X - s.X) / 2;
                return;
            }
            float m2 = -1 / m1;
            float midpointX = s.X + (e.X - s.X) / 2;
            float midpointY = s.Y + (e.Y - s.Y) / 2;

            a = m2;
            b = midpointY - m2 * midpointX;
        }

        /// <summary>
        /// xを入力して円周上のyを探す
        /// </summary>
        /// <param name="x">既知</param>
        public float getY(float x)
        {
            // tmp is the vertical half-distance between the two circle points at this x, giving
            // one candidate above the center and one below.
            float tmp = (float)Math.Sqrt(Math.Pow(radius, 2) - Math.Pow(x - center.X, 2));

            float y1 = tmp + center.Y;
            float y2 = -tmp + center.Y;

            bool  checkY1 = Ymin <= y1 && y1 <= Ymax;
            bool  checkY2 = Ymin <= y2 && y2 <= Ymax;
            
            if (checkY1 && !checkY2)
            {
                return y1;
            }
            else if (!checkY1 && checkY2)
            {
                return y2;
            }
            else if (checkY1 && checkY2)
            {
                // When both roots lie within the range, the larger one is returned. With the
                // circle (0,0) r=1 built from (-1,0), (0,1), (1,0), getY(0) gives 1 and -1; only 1
                // lies in [0,1], so 1 is returned.
                return y1 > y2 ? y1 : y2;
            }
            else
            {
                // When neither root is in range, the root closer to its nearest range bound wins;
                // a tie goes to y2.
                return Math.Min(Math.Abs(Ymax - y1), Math.Abs(Ymin - y1)) < Math.Min(Math.Abs(Ymax - y2), Math.Abs(Ymin - y2)) ? y1 : y2;
            }
        }

        /// <summary>
        /// Same selection as getY with the axes swapped: the roots are center.X ± tmp, and they are
        /// checked against the X bounds of the three points.
        /// </summary>
        public float getX(float y)
        {
            float tmp = (float)Math.Sqrt(Math.Pow(radius, 2) - Math.Pow(y - center.Y, 2));

            float x1 = tmp + center.X;
            float x2 = -tmp + center.X;

            bool checkX1 = Xmin <= x1 && x1 <= Xmax;
            bool checkX2 = Xmin <= x2 && x2 <= Xmax;

            if (checkX1 && !checkX2)
            {
                return x1;
            }
            else if (!checkX1 && checkX2)
            {
                return x2;
            }
            else if (checkX1 && checkX2)
            {
                return x1 > x2 ? x1 : x2;
            }
            else
            {
                return Math.Min(Math.Abs(Xmax - x1), Math.Abs(Xmin - x1)) < Math.Min(Math.Abs(Xmax - x2), Math.Abs(Xmin - x2)) ? x1 : x2;
            }
        }
    }
}
