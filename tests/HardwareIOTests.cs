using System;
using System.Linq;
using System.Threading;
using Cal.CalIO;
using Cal.CalIO.Simulation;
using Xunit;

namespace CalMAN.Tests
{
    // Reads through the IO queue with the simulated meter, pattern generator and display the context manager finds.
    public class HardwareIOTests : IDisposable
    {
        readonly ContextManager manager = new ContextManager();
        readonly CalContext ctx;
        readonly SimulatedDisplayModel screen = SimulatedDisplayModel.Bench;

        public HardwareIOTests()
        {
            Assert.NotEmpty(manager.GetMetersSerial(0, 0));
            Assert.NotNull(manager.FindSource(0, ConnectionMethod.HDMI, ""));
            Assert.NotNull(manager.FindDisplay(0, ConnectionMethod.USB, ""));
            ctx = manager.GetNewContext(new OptionsMaster("Hardware test"));
            ctx.SourceResponse.HDRMetaDataMode = HDRMetadataModes.Off;
            Assert.True(new Reset_Full(ctx.DisplayResponse).DoExecutePublic());
            ctx.MeterResponse.Meter.DoDarkCalibration(false, true);
        }

        public void Dispose()
        {
            ctx.MeterResponse.TrySetProperty("ReadTimeMs", "5");
            new Reset_Full(ctx.DisplayResponse).DoExecutePublic();
            manager.RemoveContext(ctx);
        }

        ContextIOCommand Run(CalContextCommand command)
        {
            ContextIOCommand io = new ContextIOCommand(command, ctx);
            IOManager.Instance.EnqueueSyncCommand(io);
            Assert.True(io.WaitHandle.WaitOne(60000));
            Assert.Null(io.Error);
            return io;
        }

        // Luminance of a grayscale stimulus by the display model: the code value sent, gamma 2.2 between black and peak.
        double ExpectedY(double stimulus)
        {
            bool is8 = ctx.Options.Is8Bit, video = ctx.Options.IsVideoLevels;
            double v = RGB_SourcePattern.Normalize(RGB_SourcePattern.FromNormalized(stimulus, is8, video), is8, video);
            return screen.BlackNits + (screen.PeakNits - screen.BlackNits) * Math.Pow(v, screen.Gamma);
        }

        static void Near(double expected, double actual)
        {
            Assert.True(Math.Abs(expected - actual) <= 1e-3 + 1e-3 * expected, $"expected {expected}, read {actual}");
        }

        [Fact]
        public void GrayscaleSeries_FillsSetAlongDisplayModel_AndCancelStopsIt()
        {
            CalDataSet gray = ctx.Data.GrayScaleData;
            Assert.True(gray.Measurements.Count >= 5);
            MeterCommand series = new MeterCommand(RunType.GRAYSCALE, MeterCommandTypes.READDATA);
            Run(series);
            Assert.Equal(gray.Measurements.Count, series.PointsRead);
            foreach (MeasureDataPoint p in gray.Measurements)
            {
                Assert.True(p.IsSet);
                Near(ExpectedY(p.StimulusPercent), p.Y_Absolute);
            }
            MeasureDataPoint mid = gray.Measurements.First(p => p.StimulusPercent > 0.4);
            Assert.Equal(0.3127, mid.x, 3);
            Assert.Equal(0.3290, mid.y, 3);

            gray.ClearData();
            Assert.True(ctx.MeterResponse.TrySetProperty("ReadTimeMs", "150"));
            ContextIOCommand io = new ContextIOCommand(new MeterCommand(RunType.GRAYSCALE, MeterCommandTypes.READDATA), ctx);
            IOManager.Instance.EnqueueSyncCommand(io);
            Assert.True(SpinWait.SpinUntil(() => gray.Measurements.Any(p => p.IsSet), 20000));
            IOManager.Instance.Cancel(ctx);
            Assert.True(io.WaitHandle.WaitOne(5000));
            int read = gray.Measurements.Count(p => p.IsSet);
            Assert.InRange(read, 1, gray.Measurements.Count - 2);
            Assert.True(ctx.IOCancled);
            Thread.Sleep(400);
            Assert.Equal(read, gray.Measurements.Count(p => p.IsSet));
        }

        [Fact]
        public void DisplayControlChange_ChangesNextReading()
        {
            CalDataSet gray = ctx.Data.GrayScaleData;
            int white = gray.Measurements.Last().PatternIndex;
            Run(new MeterCommand(RunType.GRAYSCALE, MeterCommandTypes.READSINGLE, white));
            double before = gray.PointAt(white).Y_Absolute;
            double xBefore = gray.PointAt(white).x;

            ctx.DisplayResponse.AvailableControls.First(c => c.Key == ctx.DisplayResponse.LuminanceKey).Value = 50;
            ctx.DisplayResponse.AvailableControls.First(c => c.Key == "BlueGain").Value = 80;
            Run(new MeterCommand(RunType.GRAYSCALE, MeterCommandTypes.READSINGLE, white));
            MeasureDataPoint after = gray.PointAt(white);

            Assert.InRange(after.Y_Absolute / before, 0.45, 0.5);
            Assert.True(after.x > xBefore + 0.005, "less blue gain makes white warmer");
        }

        [Fact]
        public void PatternMoveThenSingleRead_LandsAtCursorPoint()
        {
            CalDataSet gray = ctx.Data.GrayScaleData;
            MeasureDataPoint target = gray.Measurements[gray.Measurements.Count / 2];
            Run(new PatternSourceDirectCommand(RunType.GRAYSCALE, target.PatternIndex));
            Assert.Equal(target.PatternIndex, gray.PatternCursor);
            Assert.Equal(target.StimulusPercent, screen.Signal[1], 2);

            Run(new MeterCommand(RunType.GRAYSCALE, MeterCommandTypes.READSINGLE));
            Assert.Equal(new[] { target.PatternIndex }, gray.Measurements.Where(p => p.IsSet).Select(p => p.PatternIndex).ToArray());
            Near(ExpectedY(target.StimulusPercent), target.Y_Absolute);
            Assert.Same(target, gray.GetCurrentSingleMeasure());
        }
    }
}
