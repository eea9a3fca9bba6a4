using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Cal.CalIO
{
    // Luminance ramps of white, primaries and secondaries from 10 % to 100 %, with the additivity of each level.
    public class GamutLuminanceRampsDataSet : MultiRunCalDataSet
    {
        private static readonly GamutColor[] RampColors =
            { GamutColor.White, GamutColor.Red, GamutColor.Green, GamutColor.Blue, GamutColor.Cyan, GamutColor.Magenta, GamutColor.Yellow };

        public GamutLuminanceRampsDataSet(CalData data)
            : base(data, RunType.LUMINANCE, RampColors, Enumerable.Range(1, 10).Select(i => i / 10d).ToArray())
        {
            CompositeData = new CompositeData();
        }

        public CompositeData CompositeData { get; private set; }
        public MeasureCollection WhiteMeasurementCollection { get; } = new MeasureCollection();
        public MeasureCollection RedMeasurementCollection { get; } = new MeasureCollection();
        public MeasureCollection GreenMeasurementCollection { get; } = new MeasureCollection();
        public MeasureCollection BlueMeasurementCollection { get; } = new MeasureCollection();
        public MeasureCollection CyanMeasurementCollection { get; } = new MeasureCollection();
        public MeasureCollection MagentaMeasurementCollection { get; } = new MeasureCollection();
        public MeasureCollection YellowMeasurementCollection { get; } = new MeasureCollection();

        protected override bool IsLevelOption(string name)
        {
            return name == nameof(IOptions.Is8Bit) || name == nameof(IOptions.IsVideoLevels);
        }

        protected override double[] StepStimuli(GamutColor color, double step)
        {
            return GamutMeasureDataPoint.Stimuli(color, step);
        }

        protected override void OnPointsReplaced()
        {
            WhiteMeasurementCollection.ReplaceAll(RunPoints(GamutColor.White));
            RedMeasurementCollection.ReplaceAll(RunPoints(GamutColor.Red));
            GreenMeasurementCollection.ReplaceAll(RunPoints(GamutColor.Green));
            BlueMeasurementCollection.ReplaceAll(RunPoints(GamutColor.Blue));
            CyanMeasurementCollection.ReplaceAll(RunPoints(GamutColor.Cyan));
            MagentaMeasurementCollection.ReplaceAll(RunPoints(GamutColor.Magenta));
            YellowMeasurementCollection.ReplaceAll(RunPoints(GamutColor.Yellow));
        }

        protected internal override MeasureDataPoint WhiteAtLevelOf(MeasureDataPoint point)
        {
            return WhiteMeasurementCollection.FirstOrDefault(w => Math.Abs(w.StimulusPercent - point.StimulusPercent) < 1e-9);
        }

        // Additivity per level: white against R+G+B, each secondary against its two primaries; channels on a linear
        // scale (each ramp against its own 100 %), measured and target.
        protected override void AfterMeasurementsChanged()
        {
            var gamma = Options.GammaController;
            var points = new List<CompositeDataPoint>();
            for (int i = 0; i < Steps.Length; i++)
            {
                double step = Steps[i];
                Func<GamutColor, MeasureDataPoint> at = c => RunPoints(c).FirstOrDefault(p => p.PatternIndex == i);
                Func<GamutColor, double> y = c => { var p = at(c); return p != null && p.IsSet ? p.Y : double.NaN; };
                Func<GamutColor, double> ty = c => at(c)?.Target_Y ?? double.NaN;
                Func<GamutColor, double> top = c => { var p = RunPoints(c).LastOrDefault(); return p != null && p.IsSet ? p.Y : double.NaN; };
                Func<GamutColor, double> ttop = c => RunPoints(c).LastOrDefault()?.Target_Y ?? double.NaN;

                double r = y(GamutColor.Red), g = y(GamutColor.Green), b = y(GamutColor.Blue);
                double tr = ty(GamutColor.Red), tg = ty(GamutColor.Green), tb = ty(GamutColor.Blue);
                var point = new CompositeDataPoint
                {
                    Label = (step * 100).ToString("0", CultureInfo.InvariantCulture) + "%",
                    UnitStimulusPercent = step * 100,
                    Linear_Stimulus_Percent = 100 * gamma.GetTargetY(step, 1, 0),
                    Measured_Y = y(GamutColor.White),
                    Predicted_Y = r + g + b,
                    Predicted_Cyan = g + b,
                    Predicted_Magenta = r + b,
                    Predicted_Yellow = r + g,
                    Linear_White = 100 * y(GamutColor.White) / top(GamutColor.White),
                    Linear_Red = 100 * r / top(GamutColor.Red),
                    Linear_Green = 100 * g / top(GamutColor.Green),
                    Linear_Blue = 100 * b / top(GamutColor.Blue),
                    Linear_Cyan = 100 * y(GamutColor.Cyan) / top(GamutColor.Cyan),
                    Linear_Magenta = 100 * y(GamutColor.Magenta) / top(GamutColor.Magenta),
                    Linear_Yellow = 100 * y(GamutColor.Yellow) / top(GamutColor.Yellow),
                    Linear_Predicted_Y = 100 * (r + g + b) / top(GamutColor.White),
                    Linear_Predicted_Cyan = 100 * (g + b) / top(GamutColor.Cyan),
                    Linear_Predicted_Magenta = 100 * (r + b) / top(GamutColor.Magenta),
                    Linear_Predicted_Yellow = 100 * (r + g) / top(GamutColor.Yellow),
                    Target_Linear_White = 100 * ty(GamutColor.White) / ttop(GamutColor.White),
                    Target_Linear_Red = 100 * tr / ttop(GamutColor.Red),
                    Target_Linear_Green = 100 * tg / ttop(GamutColor.Green),
                    Target_Linear_Blue = 100 * tb / ttop(GamutColor.Blue),
                    Target_Linear_Cyan = 100 * ty(GamutColor.Cyan) / ttop(GamutColor.Cyan),
                    Target_Linear_Magenta = 100 * ty(GamutColor.Magenta) / ttop(GamutColor.Magenta),
                    Target_Linear_Yellow = 100 * ty(GamutColor.Yellow) / ttop(GamutColor.Yellow),
                    Target_Linear_Predicted_Y = 100 * (tr + tg + tb) / ttop(GamutColor.White),
                    Target_Linear_Predicted_Cyan = 100 * (tg + tb) / ttop(GamutColor.Cyan),
                    Target_Linear_Predicted_Magenta = 100 * (tr + tb) / ttop(GamutColor.Magenta),
                    Target_Linear_Predicted_Yellow = 100 * (tr + tg) / ttop(GamutColor.Yellow),
                };
                point.PaddedLabel = point.Label.PadLeft(4);
                point.PercentError = CompositeDataPoint.Error(point.Measured_Y, point.Predicted_Y);
                point.PercentErrorCyan = CompositeDataPoint.Error(y(GamutColor.Cyan), point.Predicted_Cyan);
                point.PercentErrorMagenta = CompositeDataPoint.Error(y(GamutColor.Magenta), point.Predicted_Magenta);
                point.PercentErrorYellow = CompositeDataPoint.Error(y(GamutColor.Yellow), point.Predicted_Yellow);
                points.Add(point);
            }
            CompositeData.SetPoints(points);
        }
    }
}
