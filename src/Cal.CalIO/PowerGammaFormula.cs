using System;

namespace Cal.CalIO
{
    // Power-law gamma: Y = black + (white - black) * V^gamma.
    public class PowerGammaFormula : ExponentGammaFormula
    {
        public PowerGammaFormula(double gamma)
            : base(gamma)
        {
        }

        public override GammaFormulas Formula => GammaFormulas.StdGamma;

        public override double GetTargetY(double stimulus, double whiteY, double blackY)
        {
            return blackY + (whiteY - blackY) * Math.Pow(Math.Max(0, Math.Min(1, stimulus)), Gamma);
        }
    }
}
