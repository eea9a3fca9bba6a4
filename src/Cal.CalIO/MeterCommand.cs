using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    // A meter read: for each point it shows the point's pattern (unless suppressed), reads the meter and stores the reading
    // in the context's data set of the run type, at that point (the cursor follows).
    public class MeterCommand : CalContextCommand
    {
        readonly int position = -1;
        readonly GamutColor[] colors;
        readonly int[] patternIndexes;

        public MeterCommand(RunType runType, MeterCommandTypes readCommand)
        {
            RunType = runType;
            ReadCommand = readCommand;
        }

        // position: the pattern index to read (READSINGLE), the gamut colour (Prepare) or the code value (Grayscale).
        public MeterCommand(RunType runType, MeterCommandTypes readCommand, int position)
            : this(runType, readCommand)
        {
            this.position = position;
        }

        // Reads the gamut colours (into the gamut set).
        public MeterCommand(RunType runType, GamutColor[] colors)
            : this(runType, MeterCommandTypes.READDATA)
        {
            this.colors = colors;
        }

        // Reads the points with these pattern indexes of the run's set.
        public MeterCommand(RunType runType, int[] patternIndexes)
            : this(runType, MeterCommandTypes.READDATA)
        {
            this.patternIndexes = patternIndexes;
        }

        public RunType RunType { get; private set; }
        public MeterCommandTypes ReadCommand { get; private set; }
        public bool SupressPatternUpdate { get; set; }
        // Shows black when the reads are done.
        public bool ForceBlackAfterRead { get; set; }
        // The last reading taken.
        public MeterReading LastReading { get; private set; }
        // Number of points read.
        public int PointsRead { get; private set; }

        protected internal override void Execute(CalContext context)
        {
            try
            {
                Read(context);
            }
            finally
            {
                if (ForceBlackAfterRead)
                {
                    IOSteps.ShowBlack(context);
                }
            }
        }

        protected virtual void Read(CalContext ctx)
        {
            if (RunType == RunType.ALL_CalibrateMeter)
            {
                ctx.MeterResponse?.Meter.DoDarkCalibration(false, true);
                return;
            }
            if (ReadCommand == MeterCommandTypes.NONE)
            {
                return;
            }
            switch (ReadCommand)
            {
                case MeterCommandTypes.READAMBIENT:
                case MeterCommandTypes.READAMBIENT_YONLY:
                    ReadAmbient(ctx);
                    return;
                case MeterCommandTypes.Prepare:
                    ReadPoints(ctx, ctx.Data.GamutData, new[] { PointOf(ctx.Data.GamutData.GetSingleMeasure((GamutColor)position)) });
                    return;
                case MeterCommandTypes.Grayscale:
                    ReadGrayLevel(ctx);
                    return;
                case MeterCommandTypes.READWHITE:
                case MeterCommandTypes.ReadNativeWhitepoint:
                    ReadWhite(ctx);
                    return;
                case MeterCommandTypes.GrayScaleAnchorSearch:
                case MeterCommandTypes.AnchorSearch:
                case MeterCommandTypes.GrayScalePeakSearch:
                case MeterCommandTypes.PeakSearch:
                    throw new NotImplementedException("Meter " + ReadCommand + " is not written yet.");
            }
            if (colors != null)
            {
                ReadPoints(ctx, ctx.Data.GamutData, colors.Select(c => PointOf(ctx.Data.GamutData.GetSingleMeasure(c))));
                return;
            }
            CalDataSet set = DataSet(ctx);
            if (set == null)
            {
                return;
            }
            if (patternIndexes != null)
            {
                ReadPoints(ctx, set, IOSteps.SeriesPoints(set).Where(kv => patternIndexes.Contains(kv.Value.PatternIndex)));
                return;
            }
            switch (ReadCommand)
            {
                case MeterCommandTypes.READSINGLE:
                case MeterCommandTypes.ReadUniformityQuadrant:
                    ReadSingle(ctx, set, false);
                    return;
                case MeterCommandTypes.READSINGLE_CONT:
                    ReadSingle(ctx, set, true);
                    return;
                default:
                    string classes = SubsetClasses(ReadCommand);
                    ReadPoints(ctx, set, IOSteps.SeriesPoints(set).Where(kv => classes == null || classes.IndexOf(IOSteps.ColorClass(kv.Value)) >= 0));
                    return;
            }
        }

        // The data set the command reads into.
        protected CalDataSet DataSet(CalContext ctx)
        {
            return CalData.GetDataSets(ctx.Data, RunType) ?? (ReadCommand == MeterCommandTypes.Grayscale ? ctx.Data.GrayScaleData : null);
        }

        static KeyValuePair<int, MeasureDataPoint> PointOf(MeasureDataPoint p)
        {
            if (p == null)
            {
                throw new InvalidOperationException("The data set has no such pattern.");
            }
            return new KeyValuePair<int, MeasureDataPoint>(-1, p);
        }

        static string SubsetClasses(MeterCommandTypes t)
        {
            switch (t)
            {
                case MeterCommandTypes.READPRIMARIESONLY:
                case MeterCommandTypes.READONLYRGB: return "KP";
                case MeterCommandTypes.READONLYWRGB: return "KWP";
                case MeterCommandTypes.READSECONDARIESONLY:
                case MeterCommandTypes.READCMYONLY: return "KS";
                case MeterCommandTypes.READWCMYONLY: return "KWS";
                default: return null;
            }
        }

        // Shows each point's pattern, reads, stores; stops when the context's IO is cancelled.
        protected void ReadPoints(CalContext ctx, CalDataSet set, IEnumerable<KeyValuePair<int, MeasureDataPoint>> points)
        {
            foreach (KeyValuePair<int, MeasureDataPoint> kv in points.ToList())
            {
                if (ctx.IOCancled)
                {
                    return;
                }
                IOSteps.MoveCursor(set, kv.Value, kv.Key);
                if (!SupressPatternUpdate)
                {
                    IOSteps.ShowPoint(ctx, kv.Value);
                }
                MeterReading r = IOSteps.Read(ctx);
                if (ctx.IOCancled)
                {
                    return;
                }
                LastReading = r;
                set.SetMeasurement(kv.Value.PatternIndex, r);
                PointsRead++;
            }
        }

        // The point at the position (pattern index) or at the cursor; continuous: again until cancelled.
        void ReadSingle(CalContext ctx, CalDataSet set, bool continuous)
        {
            int index = position >= 0 ? position : set.GetCursorPosition();
            MeasureDataPoint p = set.PointAt(index);
            if (p == null)
            {
                set.SetSingleMeasurement(LastReading = IOSteps.Read(ctx));
                PointsRead++;
                return;
            }
            do
            {
                ReadPoints(ctx, set, new[] { new KeyValuePair<int, MeasureDataPoint>(-1, p) });
            }
            while (continuous && !ctx.IOCancled);
        }

        // A grayscale code value (8-bit or 10-bit per the options) into the grayscale point nearest its level.
        void ReadGrayLevel(CalContext ctx)
        {
            CalDataSet set = ctx.Data.GrayScaleData;
            bool is8Bit = ctx.Options.Is8Bit, video = ctx.Options.IsVideoLevels;
            double level = RGB_SourcePattern.Normalize(position, is8Bit, video);
            MeasureDataPoint p = set.Measurements.Cast<MeasureDataPoint>().Where(m => IOSteps.ColorClass(m) != 'O')
                .OrderBy(m => Math.Abs(m.StimulusPercent - level)).FirstOrDefault();
            if (!SupressPatternUpdate)
            {
                IOSteps.ShowStimulus(ctx, level, level, level);
            }
            MeterReading r = IOSteps.Read(ctx);
            LastReading = r;
            PointsRead++;
            if (p != null && Math.Abs(p.StimulusPercent - level) < 0.5 / 255)
            {
                set.PatternCursor = p.PatternIndex;
                set.SetMeasurement(p.PatternIndex, r);
            }
            else
            {
                set.SetSingleMeasurement(r);
            }
        }

        // 100 % white into the grayscale white point.
        void ReadWhite(CalContext ctx)
        {
            CalDataSet set = ctx.Data.GrayScaleData;
            MeasureDataPoint white = set.Measurements.Cast<MeasureDataPoint>().FirstOrDefault(m => IOSteps.ColorClass(m) == 'W' && m.StimulusPercent >= 1);
            if (white != null)
            {
                ReadPoints(ctx, set, new[] { new KeyValuePair<int, MeasureDataPoint>(-1, white) });
                return;
            }
            if (!SupressPatternUpdate)
            {
                IOSteps.ShowStimulus(ctx, 1, 1, 1);
            }
            set.SetSingleMeasurement(LastReading = IOSteps.Read(ctx));
            PointsRead++;
        }

        // Ambient light: kept on the meter response; the Y-only read also sets the options' ambient offset
        // (the luminance the light gives a white diffuse screen: lux / pi).
        void ReadAmbient(CalContext ctx)
        {
            MeterHardwareResponse meter = ctx.MeterResponse;
            if (meter == null)
            {
                throw new InvalidOperationException("No meter is connected to the context.");
            }
            double lux;
            lock (IOManager.Instance.HardwareLock)
            {
                lux = meter.Meter.ReadAmbientLux();
            }
            meter.AmbientLux = lux;
            if (ReadCommand == MeterCommandTypes.READAMBIENT_YONLY && ctx.Options != null)
            {
                ctx.Options.AmbientOffset_Y = lux / Math.PI;
            }
            PointsRead++;
        }
    }
}
