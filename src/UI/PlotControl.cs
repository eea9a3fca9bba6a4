using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // One plotted series: its points, colour (or a colour per point), line or points, dashed or not.
    public class PlotSeries
    {
        public string Name { get; set; }
        public List<PointF> Points { get; } = new List<PointF>();
        public List<Color> PointColors { get; } = new List<Color>();
        public Color Color { get; set; } = Color.LightGray;
        public bool Dashed { get; set; }
        public bool AsLine { get; set; } = true;
        public bool AsBars { get; set; }
    }

    // The GDI+ plot every chart window is drawn with: series, horizontal trend lines, an optional background image
    // stretched over the axis ranges, axes with ticks and labels.
    public class PlotControl : Control
    {
        private const int MarginLeft = 48, MarginBottom = 28, MarginTop = 24, MarginRight = 12;

        public PlotControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = Color.FromArgb(32, 32, 32);
            ForeColor = Color.Gainsboro;
        }

        public string Title { get; set; }
        public List<PlotSeries> Series { get; } = new List<PlotSeries>();
        public List<Tuple<double, Color>> TrendLines { get; } = new List<Tuple<double, Color>>();
        public Image Background { get; set; }
        public double? XMin { get; set; }
        public double? XMax { get; set; }
        public double? YMin { get; set; }
        public double? YMax { get; set; }
        public bool LogY { get; set; }

        // The ranges drawn: the set ones, else the data's own (with a little room), never empty.
        public void GetRanges(out double xMin, out double xMax, out double yMin, out double yMax)
        {
            var pts = Series.SelectMany(s => s.Points).Where(p => IsReal(p.X) && IsReal(p.Y)).ToList();
            xMin = XMin ?? (pts.Count > 0 ? pts.Min(p => p.X) : 0);
            xMax = XMax ?? (pts.Count > 0 ? pts.Max(p => p.X) : 1);
            // Bar groups are centred on their x and a slot (the nearest x step) wide: the range holds the outer ones whole.
            foreach (PlotSeries bars in Series.Where(s => s.AsBars))
            {
                var xs = bars.Points.Where(p => IsReal(p.X) && IsReal(p.Y)).Select(p => (double)p.X).Distinct().OrderBy(x => x).ToList();
                if (xs.Count == 0) continue;
                double half = xs.Count > 1 ? xs.Zip(xs.Skip(1), (a, b) => b - a).Min() / 2 : 0.5;
                xMin = XMin ?? Math.Min(xMin, xs[0] - half);
                xMax = XMax ?? Math.Max(xMax, xs[xs.Count - 1] + half);
            }
            double dataYMin = pts.Count > 0 ? pts.Min(p => p.Y) : 0, dataYMax = pts.Count > 0 ? pts.Max(p => p.Y) : 1;
            foreach (var t in TrendLines)
            {
                dataYMin = Math.Min(dataYMin, t.Item1);
                dataYMax = Math.Max(dataYMax, t.Item1);
            }
            if (!XMin.HasValue && !XMax.HasValue && pts.Count > 0 && Series.All(s => !s.AsLine && !s.AsBars))
            {
                // points only (a scatter): room for the outer dots
                double xPad = (xMax - xMin) * 0.05;
                xMin -= xPad;
                xMax += xPad;
            }
            double pad = (dataYMax - dataYMin) * 0.05;
            yMin = YMin ?? dataYMin - pad;
            yMax = YMax ?? dataYMax + pad;
            if (LogY)
            {
                yMin = Math.Max(yMin, 1e-4);
                yMax = Math.Max(yMax, yMin * 10);
            }
            if (!(xMax > xMin)) { xMax = xMin + 1; }
            if (!(yMax > yMin)) { yMax = yMin + 1; }
        }

        private static bool IsReal(float v) { return !float.IsNaN(v) && !float.IsInfinity(v); }

        // Where a data point lands in the plot area.
        public PointF ToScreen(double x, double y, Rectangle area, double xMin, double xMax, double yMin, double yMax)
        {
            double fx = (x - xMin) / (xMax - xMin);
            double fy = LogY ? (Math.Log10(Math.Max(y, 1e-9)) - Math.Log10(yMin)) / (Math.Log10(yMax) - Math.Log10(yMin)) : (y - yMin) / (yMax - yMin);
            return new PointF((float)(area.Left + fx * area.Width), (float)(area.Bottom - fy * area.Height));
        }

        public Rectangle PlotArea
        {
            get { return new Rectangle(MarginLeft, MarginTop, Math.Max(1, Width - MarginLeft - MarginRight), Math.Max(1, Height - MarginTop - MarginBottom)); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle area = PlotArea;
            double xMin, xMax, yMin, yMax;
            GetRanges(out xMin, out xMax, out yMin, out yMax);

            if (Background != null)
            {
                g.DrawImage(Background, area);
            }
            using (var axisPen = new Pen(Color.Gray))
            using (var gridPen = new Pen(Color.FromArgb(60, 60, 60)))
            using (var text = new SolidBrush(ForeColor))
            {
                var xTicks = Ticks(xMin, xMax, false).ToList();
                foreach (double xt in xTicks)
                {
                    var p = ToScreen(xt, yMin, area, xMin, xMax, yMin, yMax);
                    g.DrawLine(gridPen, p.X, area.Top, p.X, area.Bottom);
                    g.DrawString(Format(xt, xTicks), Font, text, p.X - 12, area.Bottom + 4);
                }
                var yTicks = Ticks(yMin, yMax, LogY).ToList();
                foreach (double yt in yTicks)
                {
                    var p = ToScreen(xMin, yt, area, xMin, xMax, yMin, yMax);
                    g.DrawLine(gridPen, area.Left, p.Y, area.Right, p.Y);
                    g.DrawString(Format(yt, yTicks), Font, text, 2, p.Y - 7);
                }
                g.DrawRectangle(axisPen, area);
                if (!string.IsNullOrEmpty(Title))
                {
                    g.DrawString(Title, Font, text, area.Left, 4);
                }
            }

            g.SetClip(area);
            foreach (var t in TrendLines)
            {
                using (var pen = new Pen(t.Item2) { DashStyle = DashStyle.Dot })
                {
                    var p = ToScreen(xMin, t.Item1, area, xMin, xMax, yMin, yMax);
                    g.DrawLine(pen, area.Left, p.Y, area.Right, p.Y);
                }
            }
            var bars = Series.Where(s => s.AsBars).ToList();
            foreach (var s in Series)
            {
                DrawSeries(g, s, area, xMin, xMax, yMin, yMax, bars.IndexOf(s), bars.Count);
            }
            g.ResetClip();
        }

        // Bar series stand side by side in each x slot (barIndex of barCount).
        private void DrawSeries(Graphics g, PlotSeries s, Rectangle area, double xMin, double xMax, double yMin, double yMax, int barIndex, int barCount)
        {
            var screen = s.Points.Select(p => IsReal(p.X) && IsReal(p.Y) ? ToScreen(p.X, p.Y, area, xMin, xMax, yMin, yMax) : (PointF?)null).ToList();
            if (s.AsBars)
            {
                var xs = screen.Where(p => p != null).Select(p => p.Value.X).Distinct().OrderBy(x => x).ToList();
                float slot = xs.Count > 1 ? xs.Zip(xs.Skip(1), (a, b) => b - a).Min() : area.Width / 2f;
                float w = Math.Max(1f, slot * 0.8f / Math.Max(1, barCount));
                float offset = (barIndex - (barCount - 1) / 2f) * w;
                var baseLine = ToScreen(xMin, Math.Max(yMin, Math.Min(yMax, LogY ? yMin : 0)), area, xMin, xMax, yMin, yMax);
                for (int i = 0; i < screen.Count; i++)
                {
                    if (screen[i] == null) continue;
                    using (var b = new SolidBrush(PointColor(s, i)))
                    {
                        var p = screen[i].Value;
                        g.FillRectangle(b, p.X + offset - w / 2, Math.Min(p.Y, baseLine.Y), w, Math.Max(1f, Math.Abs(baseLine.Y - p.Y)));
                    }
                }
                return;
            }
            if (s.AsLine)
            {
                using (var pen = new Pen(s.Color, 2f) { DashStyle = s.Dashed ? DashStyle.Dash : DashStyle.Solid })
                {
                    // Unset points (NaN) break the line.
                    var run = new List<PointF>();
                    foreach (var p in screen.Concat(new PointF?[] { null }))
                    {
                        if (p != null) { run.Add(p.Value); continue; }
                        if (run.Count > 1) g.DrawLines(pen, run.ToArray());
                        run.Clear();
                    }
                }
            }
            for (int i = 0; i < screen.Count; i++)
            {
                if (screen[i] == null) continue;
                using (var b = new SolidBrush(PointColor(s, i)))
                {
                    g.FillEllipse(b, screen[i].Value.X - 3, screen[i].Value.Y - 3, 6, 6);
                }
                if (Background != null)
                {
                    // a dark ring keeps light points visible on a light background image
                    g.DrawEllipse(Pens.Black, screen[i].Value.X - 4, screen[i].Value.Y - 4, 8, 8);
                }
            }
        }

        private static Color PointColor(PlotSeries s, int i)
        {
            return i < s.PointColors.Count ? s.PointColors[i] : s.Color;
        }

        // About six round tick values between min and max (decades on a log axis).
        public static IEnumerable<double> Ticks(double min, double max, bool log)
        {
            if (log)
            {
                for (double d = Math.Pow(10, Math.Ceiling(Math.Log10(min))); d <= max; d *= 10)
                    yield return d;
                yield break;
            }
            double raw = (max - min) / 6;
            double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double step = new[] { 1, 2, 5, 10 }.Select(f => f * mag).First(f => f >= raw);
            for (double v = Math.Ceiling(min / step) * step; v <= max + step * 1e-9; v += step)
                yield return Math.Abs(v) < step * 1e-9 ? 0 : v;
        }

        // A tick value with the decimals its step needs (at least three where it has any).
        private static string Format(double v, List<double> ticks)
        {
            double step = ticks.Count > 1 ? ticks[1] - ticks[0] : 1;
            int decimals = Math.Max(3, (int)Math.Ceiling(-Math.Log10(step) - 1e-9));
            return v.ToString(Math.Abs(v) >= 100 || v == Math.Floor(v) ? "0.##" : "0." + new string('#', Math.Min(decimals, 12)), CultureInfo.InvariantCulture);
        }
    }
}
