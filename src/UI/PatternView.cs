using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // The pattern window: the pattern now shown, drawn by the window's PatternWindowType (an RGB or named colour field,
    // PLUGE or contrast steps, a gradient, a ramp, colour bars, the ANSI board), with its description.
    public class PatternView : Control
    {
        private readonly PatternWindow window;

        public PatternView(PatternWindow patternWindow)
        {
            window = patternWindow;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            ChildWindowViews.Follow(window, this, Invalidate);
        }

        // The field colour of a pattern: an RGB pattern's levels, else the colour its name says (WHITE, BLACK), else black.
        public static Color PatternColor(ISourcePattern pattern)
        {
            if (pattern is RGB_SourcePattern rgb)
            {
                double[] s = rgb.GetSignal();
                return Color.FromArgb(Level(s[0]), Level(s[1]), Level(s[2]));
            }
            Color named = Color.FromName(pattern?.MetaCommand ?? string.Empty);
            return named.IsKnownColor && !named.IsSystemColor ? Color.FromArgb(named.ToArgb()) : Color.Black;
        }

        private static int Level(double v)
        {
            return (int)System.Math.Round(System.Math.Max(0, System.Math.Min(1, v)) * 255);
        }

        private static Color Gray(double v)
        {
            return Color.FromArgb(Level(v), Level(v), Level(v));
        }

        // Vertical bars side by side across the area.
        private static void Bars(Graphics g, Rectangle area, Color[] colors)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                using (var b = new SolidBrush(colors[i]))
                {
                    int left = area.Left + area.Width * i / colors.Length;
                    g.FillRectangle(b, left, area.Top, area.Left + area.Width * (i + 1) / colors.Length - left, area.Height);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ISourcePattern pattern = window.CurrentPattern;
            Graphics g = e.Graphics;
            Rectangle area = ClientRectangle;
            Color color = PatternColor(pattern);
            g.Clear(color);
            switch (window.PatternWindowType)
            {
                case PatternWindowTypes.Brightness:
                    // PLUGE: steps just above black; contrast: steps just below white
                    double start = pattern?.MetaCommand == "CONTRAST" ? 0.92 : 0;
                    Bars(g, area, Enumerable.Range(0, 5).Select(i => Gray(start + i * 0.02)).ToArray());
                    break;
                case PatternWindowTypes.Gradient:
                    using (var b = new LinearGradientBrush(new Rectangle(area.X, area.Y, area.Width + 1, area.Height + 1), Color.Black, Color.White, 0f))
                    {
                        g.FillRectangle(b, area);
                    }
                    break;
                case PatternWindowTypes.BrightnessRamp:
                    Bars(g, area, Enumerable.Range(0, 11).Select(i => Gray(i / 10.0)).ToArray());
                    break;
                case PatternWindowTypes.Tint:
                    // 75 % colour bars: white, yellow, cyan, green, magenta, red, blue
                    Bars(g, area, new[] { Color.White, Color.Yellow, Color.Cyan, Color.Lime, Color.Magenta, Color.Red, Color.Blue }
                        .Select(c => Color.FromArgb(c.R * 3 / 4, c.G * 3 / 4, c.B * 3 / 4)).ToArray());
                    break;
                case PatternWindowTypes.ANSI when pattern is ANSI_Pattern ansi:
                    for (int col = 0; col < ansi.Columns; col++)
                    {
                        for (int row = 0; row < ansi.Rows; row++)
                        {
                            var cell = new Rectangle(area.Width * col / ansi.Columns, area.Height * row / ansi.Rows, area.Width / ansi.Columns, area.Height / ansi.Rows);
                            g.FillRectangle(ansi.IsWhiteAt(col, row) ? Brushes.White : Brushes.Black, cell);
                            if (col == ansi.Col && row == ansi.Row) g.DrawRectangle(Pens.Red, cell.X + 2, cell.Y + 2, cell.Width - 5, cell.Height - 5);
                        }
                    }
                    break;
            }
            if (pattern != null)
            {
                // on a black box: readable on any pattern
                var box = new Rectangle(new Point(2, 2), TextRenderer.MeasureText(pattern.Description, Font));
                g.FillRectangle(Brushes.Black, box);
                TextRenderer.DrawText(g, pattern.Description, Font, box.Location, Color.White);
            }
        }
    }
}
