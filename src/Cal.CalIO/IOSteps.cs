using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    // The device steps the context commands are made of: show a pattern on the context's source, read its meter.
    // Each step holds IOManager.HardwareLock.
    internal static class IOSteps
    {
        public const int DefaultWindow = 10;

        // Shows a 0..1 RGB stimulus (through the virtual 3D LUT when it is on). False when no source or patterns are suppressed.
        public static bool ShowStimulus(CalContext ctx, double r, double g, double b, int window = DefaultWindow)
        {
            SourceHardwareResponse src = ctx.SourceResponse;
            if (src == null || src.SupressPatterns)
            {
                return false;
            }
            double[] rgb = { r, g, b };
            DisplayHardwareResponse disp = ctx.DisplayResponse;
            if (disp != null && disp.IsVirtualLutEnabled)
            {
                rgb = disp.Pattern3DLUT.Apply(rgb);
            }
            bool is8Bit = ctx.Options == null || ctx.Options.Is8Bit;
            bool video = ctx.Options != null && ctx.Options.IsVideoLevels;
            RGB_SourcePattern p = new RGB_SourcePattern
            {
                RedLevel = RGB_SourcePattern.FromNormalized(rgb[0], is8Bit, video),
                GreenLevel = RGB_SourcePattern.FromNormalized(rgb[1], is8Bit, video),
                BlueLevel = RGB_SourcePattern.FromNormalized(rgb[2], is8Bit, video),
                Is8Bit = is8Bit,
                IsVideoLevel = video,
                CommandWindowSize = window
            };
            Show(ctx, p, PatternShowTypes.FULL);
            return true;
        }

        public static void Show(CalContext ctx, ISourcePattern pattern, PatternShowTypes showType)
        {
            SourceHardwareResponse src = ctx.SourceResponse;
            if (src == null || (src.SupressPatterns && showType != PatternShowTypes.Clear_SkipPatterns))
            {
                return;
            }
            lock (IOManager.Instance.HardwareLock)
            {
                src.ShowPattern(pattern, showType);
            }
            DisplayHardwareResponse disp = ctx.DisplayResponse;
            if (disp != null && disp.Display.CGT)
            {
                CalAppPlatform.AppLogger.LogMessage(CalAppPlatform.LoggingCategory.IO, "Pattern done: " + pattern.Description + " (" + showType + ")");
            }
        }

        public static bool ShowPoint(CalContext ctx, MeasureDataPoint point)
        {
            return ShowStimulus(ctx, point.RedStimulus, point.GreenStimulus, point.BlueStimulus);
        }

        public static void ShowBlack(CalContext ctx)
        {
            ShowStimulus(ctx, 0, 0, 0);
        }

        // Shows the stimulus and reads it (as XYZ: ShowAndReadXYZ).
        public static MeterReading ShowAndRead(CalContext ctx, double r, double g, double b)
        {
            ShowStimulus(ctx, r, g, b);
            return Read(ctx);
        }

        public static double[] ShowAndReadXYZ(CalContext ctx, double r, double g, double b)
        {
            MeterReading m = ShowAndRead(ctx, r, g, b);
            return new[] { m.X, m.Y, m.Z };
        }

        public static MeterReading Read(CalContext ctx)
        {
            MeterHardwareResponse meter = ctx.MeterResponse;
            if (meter == null)
            {
                throw new HardwareException(Errors.HW_NO_METER_CONNECTED, "No meter is connected to the context.");
            }
            lock (IOManager.Instance.HardwareLock)
            {
                return meter.Meter.Measure();
            }
        }

        // Stores the reading at the first point of the set that matches, with the cursor moved there (nothing without one).
        public static void StoreReading(CalDataSet set, MeterReading r, Func<MeasureDataPoint, bool> match)
        {
            MeasureDataPoint p = r == null || set == null ? null : set.Measurements.FirstOrDefault(match);
            if (p != null)
            {
                set.PatternCursor = p.PatternIndex;
                set.SetMeasurement(p.PatternIndex, r);
            }
        }

        // Moves the set's cursor (and run) to the point.
        public static void MoveCursor(CalDataSet set, MeasureDataPoint point, int run)
        {
            UniformityDataSet uni = set as UniformityDataSet;
            if (uni != null && run >= 0 && run < uni.UniformityCollections.Count)
            {
                uni.CurrentRow = uni.UniformityCollections[run].Row;
                uni.CurrentCol = uni.UniformityCollections[run].Col;
            }
            IMultiRunDataSet multi = set as IMultiRunDataSet;
            if (multi != null && run >= 0 && multi.CurrentRunIndex != run)
            {
                multi.CurrentRunIndex = run;
            }
            set.PatternCursor = point.PatternIndex;
        }

        // Points of the set in read order with their run (-1 for single-run sets).
        public static List<KeyValuePair<int, MeasureDataPoint>> SeriesPoints(CalDataSet set)
        {
            List<KeyValuePair<int, MeasureDataPoint>> list = new List<KeyValuePair<int, MeasureDataPoint>>();
            UniformityDataSet uni = set as UniformityDataSet;
            if (uni != null)
            {
                for (int cell = 0; cell < uni.UniformityCollections.Count; cell++)
                {
                    list.AddRange(uni.UniformityCollections[cell].Select(p => new KeyValuePair<int, MeasureDataPoint>(cell, p)));
                }
                return list;
            }
            IMultiRunDataSet multi = set as IMultiRunDataSet;
            if (multi == null)
            {
                list.AddRange(Points(set).Select(p => new KeyValuePair<int, MeasureDataPoint>(-1, p)));
                return list;
            }
            int keep = multi.CurrentRunIndex;
            for (int run = 0; run < multi.RunCount; run++)
            {
                multi.CurrentRunIndex = run;
                list.AddRange(Points(set).Select(p => new KeyValuePair<int, MeasureDataPoint>(run, p)));
            }
            multi.CurrentRunIndex = keep;
            return list;
        }

        static IEnumerable<MeasureDataPoint> Points(CalDataSet set)
        {
            IFilterableDataset f = set as IFilterableDataset;
            return (f != null ? f.FilteredPoints : set.Measurements).ToList();
        }

        // Colour class of a pattern: 'K' black, 'W' grey/white, 'P' primary, 'S' secondary, 'O' other.
        public static char ColorClass(MeasureDataPoint p)
        {
            double[] v = { p.RedStimulus, p.GreenStimulus, p.BlueStimulus };
            int on = v.Count(x => x > 0);
            if (on == 0)
            {
                return 'K';
            }
            if (on == 3 && v[0] == v[1] && v[1] == v[2])
            {
                return 'W';
            }
            if (on == 1)
            {
                return 'P';
            }
            double max = v.Max();
            return on == 2 && v.Where(x => x > 0).All(x => x == max) ? 'S' : 'O';
        }
    }
}
