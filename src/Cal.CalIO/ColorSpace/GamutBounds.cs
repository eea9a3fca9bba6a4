using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Cal.CalIO.ColorSpace
{
    // The outlines of what can be seen (spectral locus in xy and u'v', MacAdam limits under D65 in a*b*) and the
    // CIE chart backgrounds: the region filled with approximate colours, the target gamut and gamut rings on top.
    public static class GamutBounds
    {
        private const int LocusStartNM = 380, LocusEndNM = 700;

        /// <summary>The spectral locus 380-700 nm in CIE 1931 xy, closed by the line of purples.</summary>
        public static List<PointF> Cie_xy_TopTable { get; } = Locus(false);

        /// <summary>The spectral locus 380-700 nm in CIE 1976 u'v', closed by the line of purples.</summary>
        public static List<PointF> Cie_uv_TopTable { get; } = Locus(true);

        /// <summary>The a*b* outline of the optimal object colours (MacAdam limits) under D65.</summary>
        public static List<PointF> AbTopTable { get; } = MacAdamLimits();

        #region Tables

        private static List<PointF> Locus(bool uv)
        {
            var list = new List<PointF>();
            foreach (var o in SpectrumXYZ.ObserverCurve.Where(p => p.NM >= LocusStartNM && p.NM <= LocusEndNM))
            {
                double x, y, z;
                Formulas.xyz(o.X, o.Y, o.Z, out x, out y, out z);
                if (uv)
                    Formulas.xy_to_uv_prime(x, y, out x, out y);
                list.Add(new PointF((float)x, (float)y));
            }
            list.Add(list[0]);
            return list;
        }

        // Band-pass and band-stop reflectances (1 inside, 0 outside, and the reverse) under D65 give the optimal
        // colours (band edges every 1 nm, observer and D65 interpolated); the largest chroma per 2 degree hue sector is the outline.
        private static List<PointF> MacAdamLimits()
        {
            int n = (int)((SpectrumXYZ.ObserverCurve.Last().NM - SpectrumXYZ.StartNM) + 1);
            var cum = new double[n + 1, 3];
            for (int i = 0; i < n; i++)
            {
                double x, y, z, pos = i / SpectrumXYZ.StepNM;
                int k = Math.Min((int)pos, SpectrumXYZ.D65.Length - 2);
                double e = SpectrumXYZ.D65[k] + (SpectrumXYZ.D65[k + 1] - SpectrumXYZ.D65[k]) * (pos - k);
                SpectrumXYZ.Observer(SpectrumXYZ.StartNM + i, out x, out y, out z);
                cum[i + 1, 0] = cum[i, 0] + e * x;
                cum[i + 1, 1] = cum[i, 1] + e * y;
                cum[i + 1, 2] = cum[i, 2] + e * z;
            }
            double Xw = cum[n, 0], Yw = cum[n, 1], Zw = cum[n, 2];
            const int sectors = 180;
            var maxC = new double[sectors];
            var best = new PointF[sectors];
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j <= n; j++)
                    for (int stop = 0; stop < 2; stop++)
                    {
                        double X = cum[j, 0] - cum[i, 0], Y = cum[j, 1] - cum[i, 1], Z = cum[j, 2] - cum[i, 2];
                        if (stop == 1)
                        {
                            X = Xw - X; Y = Yw - Y; Z = Zw - Z;
                        }
                        double L, a, b, C, h;
                        Formulas.XYZ_to_Lab(X, Y, Z, Xw, Yw, Zw, out L, out a, out b);
                        Formulas.Lab_to_LCh(a, b, out C, out h);
                        int s = Math.Min(sectors - 1, (int)(h / 360.0 * sectors));
                        if (C > maxC[s])
                        {
                            maxC[s] = C;
                            best[s] = new PointF((float)a, (float)b);
                        }
                    }
            var list = best.Where((p, s) => maxC[s] > 0).ToList();
            list.Add(list[0]);
            return list;
        }

        #endregion

        #region Backgrounds

        /// <summary>
        /// The background of a CIE chart of size x size pixels over the axis ranges: xy and u'v' show the spectral locus,
        /// a*b* the MacAdam limits (or the a*b* outline of customAb), filled with approximate colours; with
        /// targetColorspace the target gamut is outlined with its white point.
        /// </summary>
        public static Task<Bitmap> GetCIEBackground(CIEtypes_3D cieType, int size, decimal xMin, decimal xMax, decimal yMin, decimal yMax,
                                                    bool targetColorspace, CalGamut gamut, GamutVolume customAb)
        {
            return Task.Run(() =>
            {
                var view = View.Create(size, xMin, xMax, yMin, yMax);
                if (view == null)
                    return null;
                var pixels = new int[view.Size * view.Size];
                List<PointF> region;
                switch (cieType)
                {
                    case CIEtypes_3D.UV:
                        region = Cie_uv_TopTable;
                        Fill(view, pixels, region, (u, v) =>
                        {
                            double x, y;
                            Formulas.uv_prime_to_xy(u, v, out x, out y);
                            return ChromaticityColor(x, y);
                        });
                        break;
                    case CIEtypes_3D.Lab:
                    case CIEtypes_3D.GamutRing:
                        region = customAb != null && !customAb.Tesselation.IsEmpty ? customAb.Tesselation.Outline : AbTopTable;
                        Fill(view, pixels, region, (a, b) => LabColor(65, a, b, true));
                        break;
                    default:
                        region = Cie_xy_TopTable;
                        Fill(view, pixels, region, ChromaticityColor);
                        break;
                }
                var bitmap = view.ToBitmap(pixels);
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    using (var pen = new Pen(Color.FromArgb(160, 60, 60, 60), 1f))
                    {
                        view.DrawPolygon(g, pen, region);
                        if (region != AbTopTable && (cieType == CIEtypes_3D.Lab || cieType == CIEtypes_3D.GamutRing))
                            view.DrawPolygon(g, pen, AbTopTable);
                    }
                    if (targetColorspace && gamut != null)
                        DrawTarget(g, view, cieType, gamut);
                }
                return bitmap;
            });
        }

        /// <summary>
        /// The gamut rings background: the outer volume's rings filled with colours of their lightness and outlined,
        /// and the inner volume's rings drawn over them for comparison.
        /// </summary>
        public static Task<Bitmap> GetCIEBackgroundCompareRings(CIEtypes_3D cieType, int size, decimal xMin, decimal xMax, decimal yMin, decimal yMax,
                                                                GamutVolume outer, GamutVolume inner)
        {
            return Task.Run(() =>
            {
                var view = View.Create(size, xMin, xMax, yMin, yMax);
                if (view == null || outer == null || outer.Tesselation.IsEmpty)
                    return null;
                var pixels = new int[view.Size * view.Size];
                for (int level = 100; level >= 10; level -= 10)
                {
                    double L = level - 5;
                    Fill(view, pixels, outer.Tesselation.gamutRings[level], (a, b) => LabColor(L, a, b, false));
                }
                var bitmap = view.ToBitmap(pixels);
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    using (var outerPen = new Pen(Color.FromArgb(140, 80, 80, 80), 1f))
                    using (var innerPen = new Pen(Color.Black, 1.5f) { DashStyle = DashStyle.Dash })
                    {
                        for (int level = 10; level <= 100; level += 10)
                        {
                            view.DrawPolygon(g, outerPen, outer.Tesselation.gamutRings[level]);
                            if (inner != null && !inner.Tesselation.IsEmpty)
                                view.DrawPolygon(g, innerPen, inner.Tesselation.gamutRings[level]);
                        }
                    }
                }
                return bitmap;
            });
        }

        private static void DrawTarget(Graphics g, View view, CIEtypes_3D cieType, CalGamut gamut)
        {
            var corners = new List<PointF>();
            PointF white;
            if (cieType == CIEtypes_3D.Lab || cieType == CIEtypes_3D.GamutRing)
            {
                // The target's primaries and secondaries at full drive, relative to its white.
                var m = gamut.RGB_to_XYZ;
                var w = Formulas.WhiteXYZ(gamut.White.x, gamut.White.y);
                foreach (var rgb in new[] { new[] { 1.0, 0, 0 }, new[] { 1.0, 1, 0 }, new[] { 0, 1.0, 0 }, new[] { 0, 1.0, 1 }, new[] { 0, 0, 1.0 }, new[] { 1.0, 0, 1 } })
                {
                    var xyz = Formulas.Multiply(m, rgb);
                    double L, a, b;
                    Formulas.XYZ_to_Lab(xyz[0], xyz[1], xyz[2], w[0], w[1], w[2], out L, out a, out b);
                    corners.Add(new PointF((float)a, (float)b));
                }
                white = new PointF(0, 0);
            }
            else
            {
                bool uv = cieType == CIEtypes_3D.UV;
                foreach (var p in new[] { gamut.Red, gamut.Green, gamut.Blue, gamut.White })
                {
                    double x = p.x, y = p.y;
                    if (uv)
                        Formulas.xy_to_uv_prime(p.x, p.y, out x, out y);
                    corners.Add(new PointF((float)x, (float)y));
                }
                white = corners[3];
                corners.RemoveAt(3);
            }
            corners.Add(corners[0]);
            using (var pen = new Pen(Color.Black, 1.5f))
            {
                view.DrawPolygon(g, pen, corners);
                var c = view.ToPixel(white);
                g.DrawLine(pen, c.X - 4, c.Y, c.X + 4, c.Y);
                g.DrawLine(pen, c.X, c.Y - 4, c.X, c.Y + 4);
            }
        }

        #endregion

        #region Drawing helpers

        private static readonly double[,] XYZ_to_sRGB = Formulas.Invert(Formulas.RGB_to_XYZ_Matrix(0.64, 0.33, 0.30, 0.60, 0.15, 0.06, 0.3127, 0.3290));

        private static int ChromaticityColor(double x, double y)
        {
            if (y <= 0)
                return 0;
            return ToArgb(new[] { x / y, 1.0, (1 - x - y) / y }, true);
        }

        private static int LabColor(double L, double a, double b, bool normalise)
        {
            double X, Y, Z;
            Formulas.Lab_to_XYZ(L, a, b, 0.3127 / 0.3290, 1.0, (1 - 0.3127 - 0.3290) / 0.3290, out X, out Y, out Z);
            return ToArgb(new[] { X, Y, Z }, normalise);
        }

        // XYZ to an opaque sRGB colour: negatives clipped; normalised to the largest channel, or clipped at 1.
        private static int ToArgb(double[] xyz, bool normalise)
        {
            var rgb = Formulas.Multiply(XYZ_to_sRGB, xyz);
            double max = Math.Max(rgb[0], Math.Max(rgb[1], rgb[2]));
            int argb = 255 << 24;
            for (int i = 0; i < 3; i++)
            {
                double v = Math.Max(0, rgb[i]);
                v = normalise ? (max > 0 ? v / max : 0) : Math.Min(1, v);
                v = v <= 0.0031308 ? 12.92 * v : 1.055 * Math.Pow(v, 1 / 2.4) - 0.055;
                argb |= (int)Math.Round(v * 255) << (16 - 8 * i);
            }
            return argb;
        }

        // Scan-line fill of a closed polygon (chart coordinates) with a colour per pixel centre.
        private static void Fill(View view, int[] pixels, List<PointF> polygon, Func<double, double, int> color)
        {
            if (polygon == null || polygon.Count < 3)
                return;
            var pts = polygon.Select(view.ToPixel).ToArray();
            var xs = new List<double>();
            for (int row = 0; row < view.Size; row++)
            {
                double py = row + 0.5;
                xs.Clear();
                for (int i = 0; i < pts.Length; i++)
                {
                    PointF p1 = pts[i], p2 = pts[(i + 1) % pts.Length];
                    if ((p1.Y <= py && p2.Y > py) || (p2.Y <= py && p1.Y > py))
                        xs.Add(p1.X + (py - p1.Y) / (p2.Y - p1.Y) * (p2.X - p1.X));
                }
                xs.Sort();
                for (int k = 0; k + 1 < xs.Count; k += 2)
                {
                    int from = Math.Max(0, (int)Math.Ceiling(xs[k] - 0.5)), to = Math.Min(view.Size - 1, (int)Math.Floor(xs[k + 1] - 0.5));
                    for (int col = from; col <= to; col++)
                    {
                        var c = view.ToChart(col + 0.5, py);
                        pixels[row * view.Size + col] = color(c.X, c.Y);
                    }
                }
            }
        }

        // Pixel <-> chart coordinates of a square image (y up).
        private class View
        {
            public int Size;
            public double XMin, XMax, YMin, YMax;

            public static View Create(int size, decimal xMin, decimal xMax, decimal yMin, decimal yMax)
            {
                if (size <= 0 || xMax <= xMin || yMax <= yMin)
                    return null;
                return new View { Size = Math.Min(size, 2048), XMin = (double)xMin, XMax = (double)xMax, YMin = (double)yMin, YMax = (double)yMax };
            }

            public PointF ToPixel(PointF p)
            {
                return new PointF((float)((p.X - XMin) / (XMax - XMin) * Size), (float)((YMax - p.Y) / (YMax - YMin) * Size));
            }

            public PointD ToChart(double px, double py)
            {
                return new PointD(XMin + px / Size * (XMax - XMin), YMax - py / Size * (YMax - YMin));
            }

            public void DrawPolygon(Graphics g, Pen pen, List<PointF> polygon)
            {
                if (polygon != null && polygon.Count > 1)
                    g.DrawLines(pen, polygon.Select(ToPixel).ToArray());
            }

            public Bitmap ToBitmap(int[] pixels)
            {
                var bitmap = new Bitmap(Size, Size, PixelFormat.Format32bppArgb);
                var data = bitmap.LockBits(new Rectangle(0, 0, Size, Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int row = 0; row < Size; row++)
                    Marshal.Copy(pixels, row * Size, data.Scan0 + row * data.Stride, Size);
                bitmap.UnlockBits(data);
                return bitmap;
            }
        }

        #endregion
    }
}
