namespace Cal.CalIO
{
    // Programs the display's HDR tone curve: EOTF id, gamma, peak/min luminance, gamma formula (GammaFormulas value), adjust.
    public class Write_Gamma_To_HDR : DisplayHardwareCommand
    {
        readonly uint eotf, formula;
        readonly double gamma, peak, min, adjust;

        public Write_Gamma_To_HDR(DisplayHardwareResponse response, uint eotf, double gamma, double peak, double min, uint formula, double adjust)
            : base(response)
        {
            this.eotf = eotf;
            this.gamma = gamma;
            this.peak = peak;
            this.min = min;
            this.formula = formula;
            this.adjust = adjust;
        }

        protected override bool DoExecute()
        {
            return Response.Display.WriteGammaToHDR(eotf, gamma, peak, min, formula, adjust);
        }
    }
}
