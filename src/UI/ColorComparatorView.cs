using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // The colour comparator's view: for each point of its data set a tile with the target colour (the pattern) on the left
    // and the measured colour (the reading as stimulus of the target colour space) on the right, labelled. Its check
    // boxes: MAXAMIZE_VISUAL_DIFFERENCE draws the measured half with its difference from the target magnified,
    // SHOW_RGB_DIFFERENCE writes the measured minus target R, G, B (in %, wrapped to the tile), DARK_BACKGROUND draws on black.
    public class ColorComparatorView : Control
    {
        // How many times the difference is drawn larger when the visual difference is maximized.
        private const double Magnify = 5;
        private readonly ColorComparatorWindow window;

        public ColorComparatorView(ColorComparatorWindow comparatorWindow)
        {
            window = comparatorWindow;
            DoubleBuffered = true;
            ResizeRedraw = true;
            ResultViews.FollowData(window, () => window.CurrentDataset, this, Invalidate);
            foreach (CheckBoxProperty box in new[] { window.MaximizeDifference, window.ShowDifferenceNumbers, window.UseDarkBackground })
            {
                ChildWindowViews.Follow(box, this, Invalidate);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            bool dark = window.UseDarkBackground.EffectiveCheck;
            e.Graphics.Clear(dark ? Color.Black : Color.Gainsboro);
            var points = window.CurrentDataset?.Measurements.ToList();
            if (points == null || points.Count == 0)
            {
                return;
            }
            // Tiles as near square as the view allows, in rows.
            int columns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(points.Count * (double)Width / Math.Max(1, Height))));
            int rows = (points.Count + columns - 1) / columns;
            float w = Width / (float)columns, h = Height / (float)rows;
            Color text = dark ? Color.White : Color.Black;
            for (int i = 0; i < points.Count; i++)
            {
                MeasureDataPoint p = points[i];
                var tile = new RectangleF(i % columns * w + 2, i / columns * h + 2, w - 4, h - 4);
                double[] target = { p.RedStimulus, p.GreenStimulus, p.BlueStimulus };
                double[] measured = { p.Measured_Red_Stimulus / 100, p.Measured_Green_Stimulus / 100, p.Measured_Blue_Stimulus / 100 };
                string caption = p.Label;
                if (window.ShowDifferenceNumbers.EffectiveCheck)
                {
                    caption += Environment.NewLine + (p.IsSet ? string.Join(" ", new[] { "R", "G", "B" }.Select((n, c) => $"{n}{(measured[c] - target[c]) * 100:+0.0;-0.0}")) : "");
                }
                // The caption wraps within the tile (the three numbers on as many lines as they need); the swatch takes the rest,
                // at least half the tile (the caption keeps the whole lines the other half holds).
                const TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak;
                int lineHeight = TextRenderer.MeasureText("X", Font).Height;
                int captionHeight = Math.Min(TextRenderer.MeasureText(caption, Font, new Size((int)tile.Width, 0), flags).Height, (int)(tile.Height / 2 / lineHeight) * lineHeight);
                float swatchHeight = tile.Height - captionHeight;
                using (var brush = new SolidBrush(ToColor(target)))
                {
                    e.Graphics.FillRectangle(brush, tile.X, tile.Y, tile.Width / 2, swatchHeight);
                }
                if (p.IsSet)
                {
                    double k = window.MaximizeDifference.EffectiveCheck ? Magnify : 1;
                    using (var brush = new SolidBrush(ToColor(target.Select((t, c) => t + k * (measured[c] - t)).ToArray())))
                    {
                        e.Graphics.FillRectangle(brush, tile.X + tile.Width / 2, tile.Y, tile.Width / 2, swatchHeight);
                    }
                }
                if (captionHeight > 0)
                {
                    TextRenderer.DrawText(e.Graphics, caption, Font, Rectangle.Round(new RectangleF(tile.X, tile.Y + swatchHeight, tile.Width, captionHeight)), text, flags);
                }
            }
        }

        private static Color ToColor(double[] rgb)
        {
            Func<double, int> level = v => double.IsNaN(v) ? 0 : (int)Math.Round(255 * Math.Max(0, Math.Min(1, v)));
            return Color.FromArgb(level(rgb[0]), level(rgb[1]), level(rgb[2]));
        }
    }
}
