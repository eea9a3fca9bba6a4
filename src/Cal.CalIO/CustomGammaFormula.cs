using System;

namespace Cal.CalIO
{
    // A user gamma curve: relative luminance (0..1) at evenly spaced stimulus levels from 0 to 100 %, linearly interpolated.
    public class CustomGammaFormula : GammaFormulaBase
    {
        public CustomGammaFormula(double[] curve)
        {
            this.Curve = curve;
        }

        public override GammaFormulas Formula => GammaFormulas.Custom;

        public double[] Curve { get; private set; }

        public override double GetTargetY(double stimulus, double whiteY, double blackY)
        {
            if (Curve == null || Curve.Length < 2)
                throw new InvalidOperationException("The custom gamma curve needs at least two points.");
            double pos = Math.Max(0, Math.Min(1, stimulus)) * (Curve.Length - 1);
            int i = Math.Min((int)pos, Curve.Length - 2);
            double rel = Curve[i] + (Curve[i + 1] - Curve[i]) * (pos - i);
            return blackY + (whiteY - blackY) * rel;
        }
    }
}
