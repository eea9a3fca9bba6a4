using System;
using System.Linq;

namespace Cal.CalIO
{
    // A grayscale point, with the DICOM GSDF values: JND index, JNDs per digital driving level and contrast response,
    // against targets spread evenly in JNDs between the reference black and white.
    public class LuminanceMeasurementDataPoint : MeasureDataPoint
    {
        // Lowest luminance of the GSDF (cd/m2).
        private const double GSDF_MinY = 0.05;

        public LuminanceMeasurementDataPoint(CalDataSet owner, int patternIndex, string label, double stimulus)
            : base(owner, patternIndex, label, stimulus, stimulus, stimulus)
        {
        }

        public double JND { get { return IsSet ? Formulas.GSDF_JND(Math.Max(Y, GSDF_MinY)) : double.NaN; } }
        public double Target_JND { get { return JndMin + (JndMax - JndMin) * StimulusPercent; } }

        // JNDs per DDL from the previous measured point, and the target's (the whole range's).
        public double AVG_JNDperDDL
        {
            get
            {
                var prev = Previous;
                return prev == null || !IsSet ? double.NaN : (JND - prev.JND) / (DDL - prev.DDL);
            }
        }
        public double Target_AVG_JNDperDDL { get { return (JndMax - JndMin) / (DDL_Of(1) - DDL_Of(0)); } }
        public double Target_AVG_JNDperDDL_p2 { get { return Target_AVG_JNDperDDL * 1.02; } }
        public double Target_AVG_JNDperDDL_n2 { get { return Target_AVG_JNDperDDL * 0.98; } }

        // Contrast response (dL/L per JND) from the previous point, measured and target, with 10 % and 20 % bounds.
        public double Delta_GSDF
        {
            get
            {
                var prev = Previous;
                return prev == null || !IsSet ? double.NaN : Contrast(Y, prev.Y) / (Target_JND - prev.Target_JND);
            }
        }
        public double Target_GSDF
        {
            get
            {
                var prev = Previous;
                return prev == null ? double.NaN
                    : Contrast(Formulas.GSDF_Luminance(Target_JND), Formulas.GSDF_Luminance(prev.Target_JND)) / (Target_JND - prev.Target_JND);
            }
        }
        public double Target_GSDF_p10 { get { return Target_GSDF * 1.1; } }
        public double Target_GSDF_n10 { get { return Target_GSDF * 0.9; } }
        public double Target_GSDF_p20 { get { return Target_GSDF * 1.2; } }
        public double Target_GSDF_n20 { get { return Target_GSDF * 0.8; } }

        private double JndMin { get { return Formulas.GSDF_JND(Math.Max(Owner.ReferenceBlackY, GSDF_MinY)); } }
        private double JndMax { get { return Formulas.GSDF_JND(Math.Max(Owner.ReferenceWhiteY, GSDF_MinY)); } }
        private int DDL { get { return DDL_Of(StimulusPercent); } }

        private int DDL_Of(double stimulus)
        {
            return Utility.GetBitFromPercent(stimulus * 100d, Owner.Options.Is8Bit, Owner.Options.IsVideoLevels);
        }

        // The measured point of the next lower stimulus.
        private LuminanceMeasurementDataPoint Previous
        {
            get
            {
                return Owner.Measurements.OfType<LuminanceMeasurementDataPoint>()
                    .Where(p => p.StimulusPercent < StimulusPercent && (p.IsSet || !IsSet))
                    .OrderByDescending(p => p.StimulusPercent).FirstOrDefault();
            }
        }

        private static double Contrast(double y, double yPrev)
        {
            return 2 * (y - yPrev) / (y + yPrev);
        }
    }
}
