using System;

namespace Cal.CalIO
{
    // A point of a gamut colour (primary, secondary, white, black) at some stimulus; its target is the target gamut's
    // colour at that stimulus (on the measured native gamma of the white when the options ask for it).
    public class GamutMeasureDataPoint : MeasureDataPoint
    {
        public GamutMeasureDataPoint(CalDataSet owner, int patternIndex, string label, GamutColor color, double red, double green, double blue)
            : base(owner, patternIndex, label, red, green, blue)
        {
            Color = color;
        }

        public GamutColor Color { get; private set; }

        // Channel stimuli of a gamut colour at a level (0..1).
        public static double[] Stimuli(GamutColor color, double level)
        {
            switch (color)
            {
                case GamutColor.Red: return new[] { level, 0, 0 };
                case GamutColor.Green: return new[] { 0, level, 0 };
                case GamutColor.Blue: return new[] { 0, 0, level };
                case GamutColor.Cyan: return new[] { 0, level, level };
                case GamutColor.Magenta: return new[] { level, 0, level };
                case GamutColor.Yellow: return new[] { level, level, 0 };
                case GamutColor.Black: return new[] { 0d, 0, 0 };
                default: return new[] { level, level, level };
            }
        }

        protected override double[] TargetLinear(Func<double, double> gamma)
        {
            var white = Options != null && Options.GamutUseNativeGamma ? Owner.WhiteAtLevelOf(this) : null;
            if (white == null || !white.IsSet || white.StimulusPercent <= 0 || white.StimulusPercent >= 1)
            {
                return base.TargetLinear(gamma);
            }
            double native = Formulas.GammaPoint(white.MeasuredY / Owner.ReferenceWhiteY, white.StimulusPercent);
            Func<double, double> nativeGamma = s => Math.Pow(s, native);
            return base.TargetLinear(nativeGamma);
        }
    }
}
