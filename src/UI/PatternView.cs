using System.Drawing;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // The pattern window: a swatch of the pattern now shown (RGB levels), with its description.
    public class PatternView : Control
    {
        private readonly PatternWindow window;

        public PatternView(PatternWindow patternWindow)
        {
            window = patternWindow;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            ChildWindowViews.Follow(window, this, Invalidate);
        }

        public static Color PatternColor(ISourcePattern pattern)
        {
            if (pattern is RGB_SourcePattern rgb)
            {
                double[] s = rgb.GetSignal();
                return Color.FromArgb(Level(s[0]), Level(s[1]), Level(s[2]));
            }
            return Color.Black;
        }

        private static int Level(double v)
        {
            return (int)System.Math.Round(System.Math.Max(0, System.Math.Min(1, v)) * 255);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ISourcePattern pattern = window.CurrentPattern;
            Color color = PatternColor(pattern);
            e.Graphics.Clear(color);
            if (pattern != null)
            {
                Color text = color.GetBrightness() > 0.5f ? Color.Black : Color.White;
                TextRenderer.DrawText(e.Graphics, pattern.Description, Font, new Point(4, 4), text);
            }
        }
    }
}
