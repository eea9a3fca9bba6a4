namespace Cal.CalIO
{
    // One sample of a measured spectrum: wavelength (nm), spectral intensity, and that intensity weighted by the
    // CIE 1931 observer (X, Y, Z), which the spectrum chart draws as the SPD's XYZ parts.
    public class WaveLengthData : SpectrumXYZ
    {
        public WaveLengthData(double nm, double intensity)
            : base(nm, intensity * Observer(nm, 0), intensity * Observer(nm, 1), intensity * Observer(nm, 2))
        {
            this.Intensity = intensity;
        }

        public double Intensity { get; private set; }

        private static double Observer(double nm, int part)
        {
            double x, y, z;
            Observer(nm, out x, out y, out z);
            return part == 0 ? x : part == 1 ? y : z;
        }
    }
}
