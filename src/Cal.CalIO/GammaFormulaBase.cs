using System.ComponentModel;

namespace Cal.CalIO
{
    // Base of the gamma formula controllers; Create gives the controller of a GammaFormulas value.
    public abstract class GammaFormulaBase : IGammaFormula
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public abstract GammaFormulas Formula { get; }

        public abstract double GetTargetY(double stimulus, double whiteY, double blackY);

        /// <summary>Inverse of GetTargetY by bisection (every formula rises with the stimulus).</summary>
        public virtual double GetStimulus(double targetY, double whiteY, double blackY)
        {
            double lo = 0, hi = 1;
            if (targetY <= GetTargetY(0, whiteY, blackY))
                return 0;
            if (targetY >= GetTargetY(1, whiteY, blackY))
                return 1;
            for (int i = 0; i < 50; i++)
            {
                double mid = (lo + hi) / 2;
                if (GetTargetY(mid, whiteY, blackY) < targetY)
                    lo = mid;
                else
                    hi = mid;
            }
            return (lo + hi) / 2;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public static GammaFormulaBase Create(GammaFormulas formula, double gamma, double[] customData)
        {
            switch (formula)
            {
                case GammaFormulas.BT1886_MINMAX:
                case GammaFormulas.BT1886_MINMAX_RATIO:
                    return new BT1886GammaFormula(gamma, formula == GammaFormulas.BT1886_MINMAX_RATIO);
                case GammaFormulas.Custom:
                    return new CustomGammaFormula(customData);
                default:
                    return new PowerGammaFormula(gamma);
            }
        }
    }
}
