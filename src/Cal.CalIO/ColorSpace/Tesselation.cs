using System;
using System.Collections.Generic;
using System.Drawing;

namespace Cal.CalIO.ColorSpace
{
    // The surface of a colour volume in CIELAB, tessellated from an RGB cube shell: the largest chroma of the surface
    // in each lightness band (1 L*) and hue sector (2 degrees). From it: the volume, the a*b* outline and the gamut
    // rings (IDMS): ring L holds, per hue, the radius whose disc area equals the volume below L divided by 100.
    public class Tesselation
    {
        public const int LevelCount = 100, HueCount = 180;
        private static readonly double HueStep = 2 * Math.PI / HueCount;

        private readonly double[,] MaxChroma;

        public Tesselation()
        {
            this.IsEmpty = true;
            this.gamutRings = new Dictionary<int, List<PointF>>();
            for (int level = 10; level <= 100; level += 10)
                this.gamutRings[level] = new List<PointF>();
            this.Outline = new List<PointF>();
        }

        private Tesselation(double[,] maxChroma) : this()
        {
            this.MaxChroma = maxChroma;
            this.IsEmpty = false;
            FillHueGaps();
            double volume = 0;
            var sum = new double[HueCount];
            for (int l = 0; l < LevelCount; l++)
            {
                for (int h = 0; h < HueCount; h++)
                {
                    sum[h] += MaxChroma[l, h] * MaxChroma[l, h];
                    volume += 0.5 * HueStep * MaxChroma[l, h] * MaxChroma[l, h];
                }
                if ((l + 1) % 10 == 0)
                    this.gamutRings[l + 1] = Polygon(h => Math.Sqrt(sum[h] / 100.0));
            }
            this.Volume = volume;
            this.Outline = Polygon(h =>
            {
                double max = 0;
                for (int l = 0; l < LevelCount; l++)
                    max = Math.Max(max, MaxChroma[l, h]);
                return max;
            });
        }

        public bool IsEmpty { get; private set; }

        /// <summary>The gamut rings at L* 10, 20, ... 100 as closed a*b* polygons.</summary>
        public Dictionary<int, List<PointF>> gamutRings { get; private set; }

        /// <summary>The projection of the volume on the a*b* plane (largest chroma per hue).</summary>
        public List<PointF> Outline { get; private set; }

        /// <summary>The CIELAB volume (cubic dE76 units).</summary>
        public double Volume { get; private set; }

        /// <summary>Largest chroma of the surface at a lightness and hue (degrees); 0 when empty.</summary>
        public double GetMaxChroma(double L, double hueDegrees)
        {
            if (IsEmpty)
                return 0;
            int l = Math.Max(0, Math.Min(LevelCount - 1, (int)L));
            int h = ((int)Math.Floor(hueDegrees / 360.0 * HueCount) % HueCount + HueCount) % HueCount;
            return MaxChroma[l, h];
        }

        /// <summary>
        /// Tessellates the shell of an RGB cube sampled on an n x n x n grid: labOfNode(r, g, b) gives L*a*b* of a
        /// surface node (indexes 0..n-1). Each face cell is split into two triangles, each filled with samples
        /// 0.5 dE apart, and every sample raises the largest chroma of its band and sector.
        /// </summary>
        public static Tesselation FromCubeShell(int n, Func<int, int, int, double[]> labOfNode)
        {
            if (n < 2)
                return new Tesselation();
            var maxC = new double[LevelCount, HueCount];
            var cache = new Dictionary<int, double[]>();
            Func<int, int, int, double[]> node = (r, g, b) =>
            {
                int key = (r * n + g) * n + b;
                double[] lab;
                if (!cache.TryGetValue(key, out lab))
                    cache[key] = lab = labOfNode(r, g, b);
                return lab;
            };
            // The six faces: fixed axis and its value; the two free axes span the face.
            for (int axis = 0; axis < 3; axis++)
                foreach (int fixedValue in new[] { 0, n - 1 })
                    for (int i = 0; i < n - 1; i++)
                        for (int j = 0; j < n - 1; j++)
                        {
                            Func<int, int, double[]> at = (a, b) =>
                                axis == 0 ? node(fixedValue, a, b) : axis == 1 ? node(a, fixedValue, b) : node(a, b, fixedValue);
                            double[] p00 = at(i, j), p10 = at(i + 1, j), p01 = at(i, j + 1), p11 = at(i + 1, j + 1);
                            AddTriangle(maxC, p00, p10, p11);
                            AddTriangle(maxC, p00, p11, p01);
                        }
            return new Tesselation(maxC);
        }

        private static void AddTriangle(double[,] maxC, double[] a, double[] b, double[] c)
        {
            if (a == null || b == null || c == null)
                return;
            double edge = Math.Max(Dist(a, b), Math.Max(Dist(b, c), Dist(a, c)));
            int m = Math.Max(1, Math.Min(400, (int)Math.Ceiling(edge / 0.5)));
            for (int i = 0; i <= m; i++)
                for (int j = 0; j <= m - i; j++)
                {
                    double u = (double)i / m, v = (double)j / m, w = 1 - u - v;
                    double L = w * a[0] + u * b[0] + v * c[0];
                    double A = w * a[1] + u * b[1] + v * c[1];
                    double B = w * a[2] + u * b[2] + v * c[2];
                    int l = (int)L;
                    if (l < 0 || double.IsNaN(L))
                        continue;
                    if (l >= LevelCount)
                        l = LevelCount - 1;
                    double C = Math.Sqrt(A * A + B * B);
                    double hue = Math.Atan2(B, A);
                    if (hue < 0)
                        hue += 2 * Math.PI;
                    int h = Math.Min(HueCount - 1, (int)(hue / HueStep));
                    if (C > maxC[l, h])
                        maxC[l, h] = C;
                }
        }

        private static double Dist(double[] p, double[] q)
        {
            return Math.Sqrt((p[0] - q[0]) * (p[0] - q[0]) + (p[1] - q[1]) * (p[1] - q[1]) + (p[2] - q[2]) * (p[2] - q[2]));
        }

        // A sector the surface never crossed (a sampling gap) takes the hue-interpolated chroma of its band's neighbours.
        private void FillHueGaps()
        {
            for (int l = 0; l < LevelCount; l++)
            {
                var set = new List<int>();
                for (int h = 0; h < HueCount; h++)
                    if (MaxChroma[l, h] > 0)
                        set.Add(h);
                if (set.Count == 0 || set.Count == HueCount)
                    continue;
                var filled = new double[HueCount];
                for (int k = 0; k < set.Count; k++)
                {
                    int h0 = set[k], h1 = set[(k + 1) % set.Count];
                    int span = ((h1 - h0) % HueCount + HueCount) % HueCount;
                    if (span == 0)
                        span = HueCount;
                    for (int s = 1; s < span; s++)
                        filled[(h0 + s) % HueCount] = MaxChroma[l, h0] + (MaxChroma[l, h1] - MaxChroma[l, h0]) * s / span;
                }
                for (int h = 0; h < HueCount; h++)
                    if (MaxChroma[l, h] == 0)
                        MaxChroma[l, h] = filled[h];
            }
        }

        private static List<PointF> Polygon(Func<int, double> radius)
        {
            var list = new List<PointF>(HueCount + 1);
            for (int h = 0; h < HueCount; h++)
            {
                double angle = (h + 0.5) * HueStep, r = radius(h);
                list.Add(new PointF((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle))));
            }
            list.Add(list[0]);
            return list;
        }
    }
}
