using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;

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
        // The grey level (0..1) a search found, NaN before.
        public double SearchStimulus { get; private set; } = double.NaN;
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
                    Search(ctx);
                    return;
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
                    List<KeyValuePair<int, MeasureDataPoint>> series = IOSteps.SeriesPoints(set);
                    // a sweep (one run of a multi-run set) goes by the colour it ends in
                    Dictionary<int, char> runClass = series.Where(kv => kv.Key >= 0 && set is IMultiRunDataSet).GroupBy(kv => kv.Key)
                        .ToDictionary(g => g.Key, g => IOSteps.ColorClass(g.Last().Value));
                    ReadPoints(ctx, set, series.Where(kv => classes == null
                        || classes.IndexOf(runClass.TryGetValue(kv.Key, out char c) ? c : IOSteps.ColorClass(kv.Value)) >= 0));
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

        // The point at the position (pattern index) or at the cursor, else what is shown (always so for the history); continuous:
        // again until cancelled, the IO queued meanwhile running between the readings.
        void ReadSingle(CalContext ctx, CalDataSet set, bool continuous)
        {
            int index = position >= 0 ? position : set.GetCursorPosition();
            MeasureDataPoint p = set is HistoryDataSet ? null : set.PointAt(index);
            int generation = ctx.CancelGeneration; // a command run between the readings clears IOCancled when it starts
            do
            {
                if (p == null)
                {
                    set.SetSingleMeasurement(LastReading = IOSteps.Read(ctx));
                    PointsRead++;
                }
                else
                {
                    ReadPoints(ctx, set, new[] { new KeyValuePair<int, MeasureDataPoint>(-1, p) });
                }
                if (continuous)
                {
                    IOManager.Instance.RunQueued();
                }
            }
            while (continuous && !ctx.IOCancled && ctx.CancelGeneration == generation);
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

        // Grey-level searches. Peak: the lowest level giving the most luminance (where the display clips or peaks). Anchor: the
        // level whose luminance is nearest the options' white target (cd/m2), below the peak. The GrayScale... searches pick
        // among the grayscale set's levels, the others among every code value. The luminance is taken to rise up to its peak:
        // a coarse scan brackets the answer, then a bisection in code values narrows it. The found level's reading goes into
        // the grayscale set (at its point, else as the single reading).
        void Search(CalContext ctx)
        {
            bool is8Bit = ctx.Options.Is8Bit, video = ctx.Options.IsVideoLevels;
            bool peak = ReadCommand == MeterCommandTypes.PeakSearch || ReadCommand == MeterCommandTypes.GrayScalePeakSearch;
            bool onSet = ReadCommand == MeterCommandTypes.GrayScalePeakSearch || ReadCommand == MeterCommandTypes.GrayScaleAnchorSearch;
            CalDataSet set = ctx.Data.GrayScaleData;
            double[] levels;
            if (onSet)
            {
                levels = set.Measurements.Cast<MeasureDataPoint>().Where(m => IOSteps.ColorClass(m) != 'O')
                    .Select(m => m.StimulusPercent).Distinct().OrderBy(v => v).ToArray();
            }
            else
            {
                int lo = RGB_SourcePattern.FromNormalized(0, is8Bit, video), hi = RGB_SourcePattern.FromNormalized(1, is8Bit, video);
                levels = Enumerable.Range(lo, hi - lo + 1).Select(code => RGB_SourcePattern.Normalize(code, is8Bit, video)).ToArray();
            }
            if (levels.Length == 0)
            {
                throw new InvalidOperationException("There are no grey levels to search.");
            }
            Dictionary<int, MeterReading> read = new Dictionary<int, MeterReading>();
            Func<int, double> y = i =>
            {
                MeterReading r;
                if (!read.TryGetValue(i, out r))
                {
                    read[i] = r = IOSteps.ShowAndRead(ctx, levels[i], levels[i], levels[i]);
                    PointsRead++;
                }
                return r.Y;
            };
            const double tolerance = 0.001;
            int step = Math.Max(1, (levels.Length - 1) / 16);
            List<int> coarse = Enumerable.Range(0, (levels.Length - 1) / step + 1).Select(k => k * step).ToList();
            if (coarse.Last() != levels.Length - 1)
            {
                coarse.Add(levels.Length - 1);
            }
            double max = double.MinValue;
            foreach (int i in coarse)
            {
                if (ctx.IOCancled)
                {
                    return;
                }
                max = Math.Max(max, y(i));
            }
            int top = coarse.First(i => y(i) >= max * (1 - tolerance));
            Func<int, bool> reached;
            if (peak)
            {
                reached = i => y(i) >= max * (1 - tolerance);
            }
            else
            {
                double target = ctx.Options.WhiteLevelTarget;
                reached = i => y(i) >= target;
            }
            // the first coarse level reaching it, then bisection between it and the coarse level before
            int hiIdx = coarse.FirstOrDefault(i => i <= top && reached(i));
            if (!reached(hiIdx))
            {
                hiIdx = top;
            }
            int loIdx = coarse.LastOrDefault(i => i < hiIdx);
            if (loIdx >= hiIdx || reached(loIdx))
            {
                loIdx = hiIdx;
            }
            while (hiIdx - loIdx > 1 && !ctx.IOCancled)
            {
                int mid = (loIdx + hiIdx) / 2;
                if (reached(mid))
                {
                    hiIdx = mid;
                }
                else
                {
                    loIdx = mid;
                }
            }
            if (ctx.IOCancled)
            {
                return;
            }
            int found = hiIdx;
            if (!peak && loIdx != hiIdx && Math.Abs(y(loIdx) - ctx.Options.WhiteLevelTarget) < Math.Abs(y(hiIdx) - ctx.Options.WhiteLevelTarget))
            {
                found = loIdx;
            }
            SearchStimulus = levels[found];
            LastReading = read[found];
            IOSteps.ShowStimulus(ctx, SearchStimulus, SearchStimulus, SearchStimulus);
            MeasureDataPoint p = set.Measurements.Cast<MeasureDataPoint>().Where(m => IOSteps.ColorClass(m) != 'O')
                .OrderBy(m => Math.Abs(m.StimulusPercent - SearchStimulus)).FirstOrDefault();
            if (p != null && Math.Abs(p.StimulusPercent - SearchStimulus) < 1e-9)
            {
                set.PatternCursor = p.PatternIndex;
                set.SetMeasurement(p.PatternIndex, LastReading);
            }
            else
            {
                set.SetSingleMeasurement(LastReading, new LuminanceMeasurementDataPoint(set, set.PatternCursor,
                    (SearchStimulus * 100).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture), SearchStimulus));
            }
            AppLogger.LogMessage(LoggingCategory.IO, string.Format("{0}: {1:0.###} % gives {2:0.###} cd/m2", ReadCommand, SearchStimulus * 100, LastReading.Y));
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
                throw new HardwareException(Errors.HW_NO_METER_CONNECTED, "No meter is connected to the context.");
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
