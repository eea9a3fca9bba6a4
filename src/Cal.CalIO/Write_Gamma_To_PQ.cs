namespace Cal.CalIO
{
    // Programs the display to show a gamma curve between min and peak luminance inside a PQ signal (min_max: 1 = use min).
    public class Write_Gamma_To_PQ : DisplayHardwareCommand
    {
        readonly uint minMax;
        readonly double gamma, peak, min;

        public Write_Gamma_To_PQ(DisplayHardwareResponse response, uint minMax, double gamma, double peak, double min)
            : base(response)
        {
            this.minMax = minMax;
            this.gamma = gamma;
            this.peak = peak;
            this.min = min;
        }

        protected override bool DoExecute()
        {
            return Response.Display.WriteGammaToPQ(minMax, gamma, peak, min);
        }
    }
}
