namespace Cal.CalIO
{
    // Base of the gamma formulas driven by one exponent (power law, BT.1886).
    public abstract class ExponentGammaFormula : GammaFormulaBase, IGammaExponent
    {
        private double _Gamma;

        protected ExponentGammaFormula(double gamma)
        {
            _Gamma = gamma;
        }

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
    }
}
