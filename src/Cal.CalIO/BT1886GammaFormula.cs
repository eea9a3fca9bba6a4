using System;

namespace Cal.CalIO
{
    // ITU-R BT.1886 EOTF: L = a * max(V + b, 0)^gamma, with a and b set from the white and black luminance.
    // The ratio form works on luminance relative to white (black = contrast ratio) and scales back to white.
    public class BT1886GammaFormula : ExponentGammaFormula
    {
        private readonly bool IsRatio;

        public BT1886GammaFormula(double gamma, bool ratio)
            : base(gamma)
        {
            this.IsRatio = ratio;
        }

        public override GammaFormulas Formula => IsRatio ? GammaFormulas.BT1886_MINMAX_RATIO : GammaFormulas.BT1886_MINMAX;

        public override double GetTargetY(double stimulus, double whiteY, double blackY)
        {
            double scale = 1.0;
            if (IsRatio && whiteY > 0)
            {
                scale = whiteY;
                blackY /= whiteY;
                whiteY = 1.0;
            }
            double lw = Math.Pow(Math.Max(whiteY, 0), 1.0 / Gamma), lb = Math.Pow(Math.Max(blackY, 0), 1.0 / Gamma);
            double a = Math.Pow(lw - lb, Gamma);
            double b = lw - lb > 0 ? lb / (lw - lb) : 0;
            double v = Math.Max(0, Math.Min(1, stimulus));
            return scale * a * Math.Pow(Math.Max(v + b, 0), Gamma);
        }
    }
}
