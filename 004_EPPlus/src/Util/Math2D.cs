/*
 * Static plane-geometry helpers in WPF screen coordinates, where Y grows downward. A positive turn
 * is therefore clockwise on screen. The helpers cover degree/radian conversion, away-from-zero
 * rounding, distance, direction, circle and segment intersections.
 * GetIntersectionPointOfCircleAndLine takes degrees measured from straight up, while GetRadian
 * returns radians measured from +X.
 */
using System;
using System.Windows;

namespace EPPlus.Util
{
    /// <summary>
    /// 平面幾何の計算。角度は画面座標(Y下向き)で、0°が上、時計回りに増える。
    /// </summary>
    public static class Math2D
    {
        public static double D2R(double degree)
        {
            return degree * Math.PI / 180.0;
        }

        public static double R2D(double radian)
        {
            return radian * 180.0 / Math.PI;
        }

        /// <summary>
        /// 四捨五入(0.5は0から遠い方へ)
        /// </summary>
        public static double Round(double value)
        {
            // Unlike the default banker's rounding, 2.5 gives 3 and -2.5 gives -3.
            return Math.Round(value, MidpointRounding.AwayFromZero);
        }

        public static double GetDistance(Point p1, Point p2)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// p1からp2への向き(X軸正方向が0、時計回りが正、-π～π)
        /// </summary>
        public static double GetRadian(Point p1, Point p2)
        {
            // Because Y points down, (0,0)→(0,1) gives +π/2, a clockwise quarter turn from +X.
            // This differs from the up-is-zero degrees taken by
            // GetIntersectionPointOfCircleAndLine.
            return Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
        }

        /// <summary>
        /// 中心から角度angle(0°が上、時計回り)の方向に引いた線と円周の交点
        /// </summary>
        public static Point GetIntersectionPointOfCircleAndLine(Point center, double radius, double angle)
        {
            double rad = D2R(angle);
            // Sin feeds X and minus Cos feeds Y, making 0° point up. Example: center (0,0), radius
            // 10, angle 90 gives (10,0), to the right.
            return new Point(center.X + radius * Math.Sin(rad), center.Y - radius * Math.Cos(rad));
        }

        /// <summary>
        /// 2円の交点のうち、円1の中心から見て円2の中心の時計回り側にある点。
        /// 円は { 中心X, 中心Y, 半径 }。交わらないときは円2の中心を返す。
        /// </summary>
        public static Point GetIntersectionPointOfTwoCircles(double[] circle1, double[] circle2)
        {
            double dx = circle2[0] - circle1[0];
            double dy = circle2[1] - circle1[1];
            double d = Math.Sqrt(dx * dx + dy * dy);
            // Covers concentric circles, which would also divide by zero below, circles too far
            // apart, and one circle inside the other.
            if (d == 0 || d > circle1[2] + circle2[2] || d < Math.Abs(circle1[2] - circle2[2]))
            {
                return new Point(circle2[0], circle2[1]);
            }

            // a is the distance from circle 1's center to the chord midpoint along the center
            // line, and h is half the chord. Example: (0,0,5) and (8,0,5) give d=8, a=4, h=3,
            // giving (4,3).
            double a = (circle1[2] * circle1[2] - circle2[2] * circle2[2] + d * d) / (2 * d);
            // Max(0, …) keeps rounding error at tangency from making Sqrt return NaN.
            double h = Math.Sqrt(Math.Max(0, circle1[2] * circle1[2] - a * a));
            double mx = circle1[0] + a * dx / d;
            double my = circle1[1] + a * dy / d;
            // Offsetting by (-dy, dx) turns the center-to-center direction a quarter turn
            // clockwise on screen, choosing that side's point.
            return new Point(mx - h * dy / d, my + h * dx / d);
        }

        /// <summary>
        /// 線分p1-p2と線分p3-p4の交点。交わらなければnull
        /// </summary>
        public static Point? IntersectionPoint(Point p1, Point p2, Point p3, Point p4)
        {
            // d is the cross product of the two directions. It is zero for parallel or collinear
            // segments, and for a zero-length one, so overlapping collinear segments also return
            // null.
            double d = (p2.X - p1.X) * (p4.Y - p3.Y) - (p2.Y - p1.Y) * (p4.X - p3.X);
            if (d == 0)
            {
                return null;
            }

            // t is the position along p1-p2 and u along p3-p4. Example: (0,0)-(2,2) and
            // (0,2)-(2,0) give d=-8, t=u=0.5, point (1,1).
            double t = ((p3.X - p1.X) * (p4.Y - p3.Y) - (p3.Y - p1.Y) * (p4.X - p3.X)) / d;
            double u = ((p3.X - p1.X) * (p2.Y - p1.Y) - (p3.Y - p1.Y) * (p2.X - p1.X)) / d;
            // The bounds are inclusive, so segments that only touch at an endpoint still
            // intersect.
            if (t < 0 || t > 1 || u < 0 || u > 1)
            {
                return null;
            }

            return new Point(p1.X + t * (p2.X - p1.X), p1.Y + t * (p2.Y - p1.Y));
        }

        /// <summary>
        /// 線分p1-p2が円周と交わるか(線分全体が円の内側にあるときは交わらない)
        /// </summary>
        public static bool IsCircleLineIntersection(Point center, double radius, Point p1, Point p2)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            double fx = p1.X - center.X;
            double fy = p1.Y - center.Y;

            // The coefficients come from solving |p1 + t(p2-p1) - center|² = r² for t.
            double a = dx * dx + dy * dy;
            double b = 2 * (fx * dx + fy * dy);
            double c = fx * fx + fy * fy - radius * radius;
            // A zero-length segment has no direction and is reported as not crossing.
            if (a == 0)
            {
                return false;
            }

            double discriminant = b * b - 4 * a * c;
            if (discriminant < 0)
            {
                return false;
            }

            double sqrt = Math.Sqrt(discriminant);
            double t1 = (-b - sqrt) / (2 * a);
            double t2 = (-b + sqrt) / (2 * a);
            // A segment wholly inside the circle has t1<0 and t2>1, so both tests fail. A tangent
            // segment, with discriminant 0, counts as crossing.
            return (0 <= t1 && t1 <= 1) || (0 <= t2 && t2 <= 1);
        }
    }
}
