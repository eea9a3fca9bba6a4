// Stand-in for a colorimeter aimed at the same screen as the spectro-radiometer: its filters see the screen's XYZ through
// a fixed 3x3 error of its own (no spectrum), which a meter profile made against the spectro-radiometer takes away.
using CalAppPlatform;

namespace Cal.CalIO.Simulation
{
    public class SimulatedColorimeter : SimulatedMeter
    {
        static readonly double[,] FilterError = { { 1.05, 0.03, -0.02 }, { 0.02, 0.96, 0.01 }, { -0.01, 0.04, 1.08 } };

        public SimulatedColorimeter(SimulatedDisplayModel screen)
            : base(screen)
        {
            Name = "Simulated Colorimeter";
            Model = "SimColor";
            SerialNumber = "SC0002";
        }

        public override bool IsSpectrometer { get { return false; } }
        public override int MeterTypeID { get { return 9002; } }

        protected override MeterReading ReadRaw(MeterMode mode)
        {
            return ThroughFilters(base.ReadRaw(mode));
        }

        protected override MeterReading ReadDarkRaw()
        {
            return ThroughFilters(base.ReadDarkRaw());
        }

        static MeterReading ThroughFilters(MeterReading r)
        {
            double[] xyz = Matrix3.Multiply(FilterError, new[] { r.X, r.Y, r.Z });
            return new MeterReading(xyz[0], xyz[1], xyz[2]);
        }
    }
}
