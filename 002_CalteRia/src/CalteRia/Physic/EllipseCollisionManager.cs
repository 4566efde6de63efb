/*
 * Decides whether two axis-aligned ellipses, or an ellipse and a circle, overlap by reducing the
 * problem to a circle against the first-quadrant arc of one ellipse. Collide uses absolute centre
 * offsets, so only that quadrant is tested, and runs closed-form checks against the inscribed
 * triangle. Cases those checks cannot settle go to Iterate, which bisects the arc from (w, 0) to
 * (0, h) using coefficients precomputed once by the private constructor, reached through
 * Singleton.
 */
using System;

namespace CalteRia.Physic
{
    public class EllipseCollisionManager
    {
        private const int MAX_ITERATIONS = 10;

        private static EllipseCollisionManager _singleton;
        public static EllipseCollisionManager Singleton
        {
            get
            {
                if (_singleton == null) _singleton = new EllipseCollisionManager();
                return _singleton;
            }
        }

        private double[] innerPolygonCoef;
        private double[] outerPolygonCoef;

        private EllipseCollisionManager()
        {
            innerPolygonCoef = new double[MAX_ITERATIONS + 1];
            outerPolygonCoef = new double[MAX_ITERATIONS + 1];

            for (int i = 0; i <= MAX_ITERATIONS; ++i)
            {
                int temp = 4 << i;
                // Acos(0) is pi/2, so this is 0.5 / cos(2*pi / (4 << i)), and scaling the sum of
                // two arc end points by it lands on the arc point halfway between them in angle.
                // For i = 1, cos(pi/4) = 0.7071, so (1,0) and (0,1) give (0.707, 0.707).
                innerPolygonCoef[i] = 0.5f / global::System.Math.Cos(4 * global::System.Math.Acos(0.0f) / temp);
                // 0.5 / cos^2(pi / (4 << i)) moves the sum of an end point and the arc midpoint
                // onto the intersection of the tangents at those two points, a vertex of the outer
                // polygon. For i = 1 this is 0.5 / 0.8536 = 0.5858.
                outerPolygonCoef[i] = 0.5f / (global::System.Math.Cos(2 * global::System.Math.Acos(0.0f) / temp) * global::System.Math.Cos(2 * global::System.Math.Acos(0.0f) / temp));
            }
        }

        /// <summary>
        /// Each pass halves the arc c0..c2 and keeps the half the circle (centre x, y, squared
        /// radius rr) could still reach. It returns true once the circle reaches the arc midpoint
        /// or either chord. It returns false when the circle lies beyond the tangent at the
        /// midpoint, or after MAX_ITERATIONS halvings.
        /// </summary>
        private bool Iterate(
            double x, double y,
            double c0x, double c0y,
            double c2x, double c2y,
            double rr)
        {
            for (int i = 1; i <= MAX_ITERATIONS; ++i)
            {
                double midx = (c0x + c2x) * innerPolygonCoef[i];
                double midy = (c0y + c2y) * innerPolygonCoef[i];

                double vx = x - midx; double vy = y - midy;
                if (vx * vx + vy * vy <= rr) { return true; }

                double ux = c2x - midx;
                double uy = c2y - midy;
                if ((vx * ux + vy * uy) >= 0 && (vx * ux + vy * uy) <= (ux * ux + uy * uy)
                    && ((vy * ux - vx * uy) >= 0 || ((rr * (ux * ux + uy * uy) >= (vy * ux - vx * uy) * (vy * ux - vx * uy)))))
                    return true;

                ux = c0x - midx;
                uy = c0y - midy;
                if (vx * ux + vy * uy >= 0 && vx * ux + vy * uy <= ux * ux + uy * uy
                    && ((vy * ux - vx * uy) <= 0 || (rr * (ux * ux + uy * uy) >= (vy * ux - vx * uy) * (vy * ux - vx * uy))))
                    return true;

                // midA is the tangent intersection over the c0 half, and midB is its mirror
                // through mid over the c2 half. If either lies inside the circle, the search
                // narrows to that half.
                double midxA = (c0x + midx) * outerPolygonCoef[i];
                double midyA = (c0y + midy) * outerPolygonCoef[i];
                if (((midxA - x) * (midxA - x) + (midyA - y) * (midyA - y)) < rr)
                {
                    c2x = midx; c2y = midy;
                }
                else
                {
                    double midxB = midx - midxA + midx;
                    double midyB = midy - midyA + midy;

                    if (((midxB - x) * (midxB - x) + (midyB - y) * (midyB - y)) < rr)
                    {
                        c0x = midx; c0y = midy;
                    }
                    else
                    {
                        double vAx = midxA - midx;
                        double vAy = midyA - midy;

                        // Here neither outer vertex is inside, so the circle must reach the
                        // tangent line at mid (direction vA) to touch the arc. The sign of the
                        // centre's projection on vA picks the half to keep; failing that, the
                        // circle is outside the outer polygon.
                        if (vy * vAx - vx * vAy <= 0 || (rr * (vAx * vAx + vAy * vAy) > (vy * vAx - vx * vAy) * (vy * vAx - vx * vAy)))
                        {
                            if (vx * vAx + vy * vAy > 0)
                            {
                                if ((Math.Abs(vx * vAx + vy * vAy)) <= (vAx * vAx + vAy * vAy)
                                    || ((x - midxA) * (c0x - midxA) + (y - midyA) * (c0y - midyA)) >= 0)
                                {
                                    c2x = midx; c2y = midy;
                                    continue;
                                }
                            }
                            else if (-(vx * vAx + vy * vAy) <= (vAx * vAx + vAy * vAy)
                                || ((x - midxB) * (c2x - midxB) + (y - midyB) * (c2y - midyB)) >= 0)
                            {
                                c0x = midx; c0y = midy;
                                continue;
                            }
                        }
                        return false;
                    }
                }
            }
            return false;
        }

        public bool Collide(
            double x0, double y0,
            double w0, double h0,
            double x1, double y1,
            double w1, double h1)
        {
            // Scaling x by h1 and y by w1 turns the second ellipse into a circle of radius w1*h1
            // and stretches the first to semi-axes w0*h1 and h0*w1. For example, w0=2, h0=1, w1=1,
            // h1=3 gives a 6 by 1 ellipse against a circle of radius 3.
            double x = Math.Abs(x1 - x0) * h1;
            double y = Math.Abs(y1 - y0) * w1;
            w0 *= h1;
            h0 *= w1;

            double r = w1 * h1;

            // The triangle (0,0), (w0,0), (0,h0) lies inside the ellipse. So the circle containing
            // either vertex, its centre lying in the triangle, or its reaching the hypotenuse
            // within the segment's span each already proves overlap.
            if ((x * x + (h0 - y) * (h0 - y) <= r * r)
                || ((w0 - x) * (w0 - x) + y * y) <= r * r
                || (x * h0 + y * w0) <= (w0 * h0)
                || ((x * h0 + y * w0 - w0 * h0) * (x * h0 + y * w0 - w0 * h0) <= r * r * (w0 * w0 + h0 * h0)
                && ((x * w0) - (y * h0) >= -(h0 * h0) && (x * w0) - (y * h0) <= w0 * w0)))
                return true;

            // Iterate runs only when the circle reaches the corner (w0, h0), or the bounding box
            // widened by r along one axis; otherwise Collide reports no overlap.
            if (((x - w0) * (x - w0) + (y - h0) * (y - h0) <= r * r)
                || x <= w0 && y - r <= h0 || y <= h0 && x - r <= w0)
                return Iterate(x, y, w0, 0, 0, h0, r * r);
            return false;
        }

        public bool Collide(
            double x0, double y0,
            double w, double h,
            double x1, double y1,
            double r)
        {
            // These are the same tests as the two-ellipse overload without the scaling, since the
            // second shape is already a circle of radius r. For example, w=4, h=2 and offset (1,1)
            // give 1*2 + 1*4 = 6 <= 8, so the result is true.
            double x = Math.Abs(x1 - x0);
            double y = Math.Abs(y1 - y0);
            if (x * x + (h - y) * (h - y) <= r * r
                || (w - x) * (w - x) + y * y <= r * r
                || x * h + y * w <= w * h
                || (x * h + y * w - w * h) * (x * h + y * w - w * h) <= r * r * (w * w + h * h)
                && (x * w - y * h >= -h * h && x * w - y * h <= w * w))
            {
                return true;
            }

            if ((x - w) * (x - w) + (y - h) * (y - h) <= r * r
                || (x <= w && y - r <= h) || (y <= h && x - r <= w))
                return Iterate(x, y, w, 0, 0, h, r * r);
            return false;
        }
    }
}
