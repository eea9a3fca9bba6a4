using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    // A meter driver object (MeterHardwareResponse.Meter): modes, profiles, calibration tables, dark calibration, reads.
    public abstract class MeterDevice : HardwareDevice
    {
        readonly List<MeterProfile> profiles = new List<MeterProfile>();
        readonly Dictionary<int, MeterProfile> calibrationTables = new Dictionary<int, MeterProfile>();
        MeterProfile currentProfile;
        MeterMode meterMode;
        MeterSyncModes syncMode = MeterSyncModes.AUTO;
        double refreshRate = 60;
        double[] darkOffset = new double[3];
        bool isReady;

        protected MeterDevice(MeterMode[] modes)
        {
            SupportedMeterModes = modes;
            meterMode = modes.FirstOrDefault();
            MeterProfile passive = new MeterProfile("Default", meterMode, true);
            profiles.Add(passive);
            currentProfile = passive;
        }

        public abstract bool IsSpectrometer { get; }
        public abstract int MeterTypeID { get; }
        // Whether the meter must be dark calibrated before it is ready.
        protected abstract bool NeedsDarkCalibration { get; }
        // Raw sensor reading of the light the meter looks at.
        protected abstract MeterReading ReadRaw(MeterMode mode);
        // Raw reading with the sensor covered.
        protected abstract MeterReading ReadDarkRaw();
        // Illuminance at the sensor in lux (ambient reads).
        public abstract double ReadAmbientLux();

        public MeterMode[] SupportedMeterModes { get; protected set; }
        public int ReferenceMeterID { get; private set; }
        public IReadOnlyDictionary<int, MeterProfile> CalibrationTables { get { return calibrationTables; } }

        public bool IsReady
        {
            get { return isReady || !NeedsDarkCalibration; }
        }

        public MeterMode MeterMode
        {
            get { return meterMode; }
            set
            {
                if (value != null && !value.Equals(meterMode))
                {
                    meterMode = value;
                    OnPropertyChanged("MeterMode");
                }
            }
        }

        public MeterSyncModes MeterSyncMode
        {
            get { return syncMode; }
            set { syncMode = value; OnPropertyChanged("MeterSyncMode"); }
        }

        public double CRT_RefreshRate
        {
            get { return refreshRate; }
            set { refreshRate = value; OnPropertyChanged("CRT_RefreshRate"); }
        }

        public MeterProfile[] AvailableProfiles
        {
            get { lock (profiles) { return profiles.ToArray(); } }
        }

        public MeterProfile CurrentProfile
        {
            get { return currentProfile; }
            set
            {
                if (value != currentProfile)
                {
                    currentProfile = value;
                    OnPropertyChanged("CurrentProfile");
                }
            }
        }

        public MeterProfile AddProfile(string name)
        {
            MeterProfile p = new MeterProfile(name, MeterMode, false);
            lock (profiles)
            {
                profiles.Add(p);
            }
            OnPropertyChanged("AvailableProfiles");
            return p;
        }

        public void RemoveCurrentProfile()
        {
            if (currentProfile == null || currentProfile.IsPassive)
            {
                return;
            }
            lock (profiles)
            {
                profiles.Remove(currentProfile);
                CurrentProfile = profiles.FirstOrDefault();
            }
            OnPropertyChanged("AvailableProfiles");
        }

        public void SetReferenceMeterID(int referenceMeterTypeID)
        {
            ReferenceMeterID = referenceMeterTypeID;
        }

        // Arguments: target black, white, green, red, then reference black, white, green, red (X, Y, Z[, IR1, IR2]).
        public void UpdateCalibrationTableXYZIR(double[] tBlack, double[] tWhite, double[] tGreen, double[] tRed,
            double[] rBlack, double[] rWhite, double[] rGreen, double[] rRed, int table, string name)
        {
            UpdateCalibrationTableXYZ(tBlack, tWhite, tGreen, tRed, rBlack, rWhite, rGreen, rRed, table, name);
        }

        public void UpdateCalibrationTableXYZ(double[] tBlack, double[] tWhite, double[] tGreen, double[] tRed,
            double[] rBlack, double[] rWhite, double[] rGreen, double[] rRed, int table, string name)
        {
            Func<double[], double[], double[]> sub = (a, b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
            double[,] m = Matrix3.Mapping(
                new[] { sub(tWhite, tBlack), sub(tGreen, tBlack), sub(tRed, tBlack) },
                new[] { sub(rWhite, rBlack), sub(rGreen, rBlack), sub(rRed, rBlack) });
            if (m == null)
            {
                throw new InvalidOperationException("Calibration table colours are not independent.");
            }
            MeterProfile p = new MeterProfile(name, MeterMode, false);
            p.Matrix.SetMatrix(m);
            calibrationTables[table] = p;
            OnPropertyChanged("CalibrationTables");
        }

        // Measures the covered sensor and keeps it as the offset removed from every read.
        public void DoDarkCalibration(bool promptUser, bool waitForCompletion)
        {
            MeterReading dark = ReadDarkRaw();
            darkOffset = new[] { dark.X, dark.Y, dark.Z };
            isReady = true;
            OnPropertyChanged("IsReady");
        }

        // A corrected reading: dark offset removed, then the current profile's matrix.
        public MeterReading Measure()
        {
            MeterReading raw = ReadRaw(MeterMode);
            double[] xyz = { raw.X - darkOffset[0], raw.Y - darkOffset[1], raw.Z - darkOffset[2] };
            MeterProfile p = CurrentProfile;
            if (p != null && !p.IsPassive)
            {
                xyz = p.Matrix.Apply(xyz[0], xyz[1], xyz[2]);
            }
            return new MeterReading(xyz[0], xyz[1], xyz[2])
            {
                Spectrum = raw.Spectrum,
                StartNM = raw.StartNM,
                StepNM = raw.StepNM,
                IR = raw.IR
            };
        }
    }
}
