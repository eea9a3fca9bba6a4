using System;

namespace Cal.CalIO
{
    // Power-law gamma: Y = black + (white - black) * V^gamma.
    public class PowerGammaFormula : GammaFormulaBase, IGammaExponent
    {
        public PowerGammaFormula(double gamma)
        {
            this._Gamma = gamma;
        }

        public override GammaFormulas Formula => GammaFormulas.StdGamma;

        private double _Gamma;
        public double Gamma
        {
            get { return _Gamma; }
            set
            {
                if (_Gamma != value)
                {
                    _Gamma = value;
                    OnPropertyChanged("Gamma");
                }
            }
        }

        public override double GetTargetY(double stimulus, double whiteY, double blackY)
        {
            return blackY + (whiteY - blackY) * Math.Pow(Math.Max(0, Math.Min(1, stimulus)), _Gamma);
        }
    }
}
