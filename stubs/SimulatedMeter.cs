// Stand-in for a spectro-radiometer aimed at the screen: it measures XYZ and the spectrum of what the simulated screen
// emits for the pattern now shown, with a small sensor dark offset and a read time; ambient reads give the illuminance
// of the simulated room light.
using System;
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO.Simulation
{
    public class SimulatedMeter : MeterDevice
    {
        static readonly MeterMode[] Modes =
        {
            new MeterMode { Value = (int)ModeValues.LCD_LED, Key = "LCD_LED", Name = "LCD (LED)" },
            new MeterMode { Value = (int)ModeValues.OLED, Key = "OLED", Name = "OLED" },
            new MeterMode { Value = (int)ModeValues.FRONT_PROJECTOR_OFF, Key = "FRONT_PROJECTOR_OFF", Name = "Projector" }
        };

        readonly SimulatedDisplayModel screen;

        public SimulatedMeter(SimulatedDisplayModel screen)
            : base(Modes)
        {
            this.screen = screen;
            Name = "Simulated Meter";
            Manufacturer = "CalMAN";
            Model = "SimSpectro";
            SerialNumber = "SM0001";
            Firmware = "SIM-1.0";
            Connection = ConnectionMethod.Simulated;
            ReadTimeMs = 5;
            AmbientLux = 20;
        }

        public override bool IsSimulated { get { return false; } }
        public override bool IsSpectrometer { get { return true; } }
        public override int MeterTypeID { get { return 9001; } }
        protected override bool NeedsDarkCalibration { get { return false; } }

        // Time one read takes (ms).
        public int ReadTimeMs { get; set; }
        // Illuminance of the room light at the sensor (lux).
        public double AmbientLux { get; set; }
        // Sensor offset (cd/m2 in Y) the dark calibration removes.
        public double SensorOffset { get; set; } = 0.002;

        protected override MeterReading ReadRaw(MeterMode mode)
        {
            if (ReadTimeMs > 0)
            {
                Thread.Sleep(ReadTimeMs);
            }
            double[] xyz = screen.EmitXYZ();
            double[] spectrum = screen.EmitSpectrum();
            return new MeterReading(xyz[0] + SensorOffset * 0.95, xyz[1] + SensorOffset, xyz[2] + SensorOffset * 1.09)
            {
                Spectrum = spectrum,
                StartNM = 380,
                StepNM = 5
            };
        }

        protected override MeterReading ReadDarkRaw()
        {
            return new MeterReading(SensorOffset * 0.95, SensorOffset, SensorOffset * 1.09);
        }

        public override double ReadAmbientLux()
        {
            return AmbientLux;
        }
    }
}
