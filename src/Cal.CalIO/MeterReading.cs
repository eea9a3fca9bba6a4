namespace Cal.CalIO
{
    // One meter reading: tristimulus XYZ (Y in cd/m2), optional spectrum (W/sr/m2/nm from StartNM in StepNM steps).
    public class MeterReading
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double[] Spectrum { get; set; }
        public double StartNM { get; set; }
        public double StepNM { get; set; }
        // Two infrared channels of meters that have them (empty otherwise).
        public double[] IR { get; set; }

        public MeterReading()
        {
            IR = new double[0];
        }

        public MeterReading(double x, double y, double z) : this()
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
