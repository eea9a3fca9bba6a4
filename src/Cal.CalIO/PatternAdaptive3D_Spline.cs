namespace Cal.CalIO
{
    // The virtual 3D LUT a source applies to its patterns (a calibration tried before it is written to the display).
    public class PatternAdaptive3D_Spline
    {
        public CubeLUT_Control Lut { get; private set; }

        public PatternAdaptive3D_Spline(int size)
        {
            Lut = new CubeLUT_Control(size);
        }

        public double[] Apply(double[] rgb)
        {
            return Lut.Apply(rgb);
        }
    }
}
