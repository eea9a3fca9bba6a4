namespace Cal.CalIO
{
    // One level of an additivity check: measured white/secondaries against the sums of the measured primaries
    // (predicted), and the channels on a linear scale; charts read the values by name.
    public class CompositeDataPoint
    {
        public string Label { get; set; }
        // Label padded to one width, so chart categories line up.
        public string PaddedLabel { get; set; }
        public double UnitStimulusPercent { get; set; } = double.NaN;
        public double Linear_Stimulus_Percent { get; set; } = double.NaN;

        public double Measured_Y { get; set; } = double.NaN;
        public double Predicted_Y { get; set; } = double.NaN;
        public double Predicted_Cyan { get; set; } = double.NaN;
        public double Predicted_Magenta { get; set; } = double.NaN;
        public double Predicted_Yellow { get; set; } = double.NaN;
        public double PercentError { get; set; } = double.NaN;
        public double PercentErrorCyan { get; set; } = double.NaN;
        public double PercentErrorMagenta { get; set; } = double.NaN;
        public double PercentErrorYellow { get; set; } = double.NaN;
        public double PercentError_Abs { get { return System.Math.Abs(PercentError); } }
        public double PercentErrorCyan_Abs { get { return System.Math.Abs(PercentErrorCyan); } }
        public double PercentErrorMagenta_Abs { get { return System.Math.Abs(PercentErrorMagenta); } }
        public double PercentErrorYellow_Abs { get { return System.Math.Abs(PercentErrorYellow); } }

        public double Linear_White { get; set; } = double.NaN;
        public double Linear_Red { get; set; } = double.NaN;
        public double Linear_Green { get; set; } = double.NaN;
        public double Linear_Blue { get; set; } = double.NaN;
        public double Linear_Cyan { get; set; } = double.NaN;
        public double Linear_Magenta { get; set; } = double.NaN;
        public double Linear_Yellow { get; set; } = double.NaN;
        public double Linear_Predicted_Y { get; set; } = double.NaN;
        public double Linear_Predicted_Cyan { get; set; } = double.NaN;
        public double Linear_Predicted_Magenta { get; set; } = double.NaN;
        public double Linear_Predicted_Yellow { get; set; } = double.NaN;

        public double Target_Linear_White { get; set; } = double.NaN;
        public double Target_Linear_Red { get; set; } = double.NaN;
        public double Target_Linear_Green { get; set; } = double.NaN;
        public double Target_Linear_Blue { get; set; } = double.NaN;
        public double Target_Linear_Cyan { get; set; } = double.NaN;
        public double Target_Linear_Magenta { get; set; } = double.NaN;
        public double Target_Linear_Yellow { get; set; } = double.NaN;
        public double Target_Linear_Predicted_Y { get; set; } = double.NaN;
        public double Target_Linear_Predicted_Cyan { get; set; } = double.NaN;
        public double Target_Linear_Predicted_Magenta { get; set; } = double.NaN;
        public double Target_Linear_Predicted_Yellow { get; set; } = double.NaN;

        // 100 * (measured - predicted) / predicted.
        public static double Error(double measured, double predicted)
        {
            return 100d * (measured - predicted) / predicted;
        }
    }
}
