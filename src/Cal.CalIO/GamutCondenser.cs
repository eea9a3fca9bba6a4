using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    // Finds a gamut every one of several displays can show.
    public static class GamutCondenser
    {
        /// <summary>
        /// A triangle inside both: the two triangles are intersected (a convex polygon); each primary of the result
        /// is where the ray from the polygon's centroid towards the matching primary of a leaves the polygon.
        /// </summary>
        public static GamutTriangle CommonTriangle(GamutTriangle a, GamutTriangle b)
        {
            var poly = Clip(Ordered(a.Corners), Ordered(b.Corners));
            if (poly.Count < 3)
                return b;
            var c = new PointD(poly.Average(p => p.X), poly.Average(p => p.Y));
            var corners = a.Corners.Select(p => Exit(poly, c, p)).ToArray();
            return new GamutTriangle(corners[0], corners[1], corners[2]);
        }

        private static List<PointD> Ordered(PointD[] t)
        {
            var list = t.ToList();
            if (GamutTriangle.Cross(t[0], t[1], t[2]) < 0)
                list.Reverse();
            return list;
        }

        // Sutherland-Hodgman clipping of a counter-clockwise polygon by a counter-clockwise convex clip polygon.
        private static List<PointD> Clip(List<PointD> subject, List<PointD> clip)
        {
            var output = subject;
            for (int i = 0; i < clip.Count && output.Count > 0; i++)
            {
                PointD e1 = clip[i], e2 = clip[(i + 1) % clip.Count];
                var input = output;
                output = new List<PointD>();
                for (int j = 0; j < input.Count; j++)
                {
                    PointD cur = input[j], prev = input[(j + input.Count - 1) % input.Count];
                    bool curIn = GamutTriangle.Cross(e1, e2, cur) >= 0, prevIn = GamutTriangle.Cross(e1, e2, prev) >= 0;
                    if (curIn != prevIn)
                        output.Add(Intersect(prev, cur, e1, e2));
                    if (curIn)
                        output.Add(cur);
                }
            }
            return output;
        }

        private static PointD Intersect(PointD p1, PointD p2, PointD q1, PointD q2)
        {
            double d = (p2.X - p1.X) * (q2.Y - q1.Y) - (p2.Y - p1.Y) * (q2.X - q1.X);
            double t = ((q1.X - p1.X) * (q2.Y - q1.Y) - (q1.Y - p1.Y) * (q2.X - q1.X)) / d;
            return new PointD(p1.X + t * (p2.X - p1.X), p1.Y + t * (p2.Y - p1.Y));
        }

        // The farthest point of the convex polygon along the ray from c through target.
        private static PointD Exit(List<PointD> poly, PointD c, PointD target)
        {
            double dx = target.X - c.X, dy = target.Y - c.Y;
            double best = 0;
            for (int i = 0; i < poly.Count; i++)
            {
                PointD p1 = poly[i], p2 = poly[(i + 1) % poly.Count];
                double ex = p2.X - p1.X, ey = p2.Y - p1.Y;
                double den = dx * ey - dy * ex;
                if (Math.Abs(den) < 1e-15)
                    continue;
                double t = ((p1.X - c.X) * ey - (p1.Y - c.Y) * ex) / den;
                double s = ((p1.X - c.X) * dy - (p1.Y - c.Y) * dx) / den;
                if (t > best && s >= -1e-9 && s <= 1 + 1e-9)
                    best = t;
            }
            return new PointD(c.X + best * dx, c.Y + best * dy);
        }
    }
}
