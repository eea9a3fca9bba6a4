using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cal.CalIO;
using Cal.CalIO.Simulation;
using CalAppPlatform;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    // DISPLAYACTION and DATASET commands through the app action queue on the simulated devices, and the grayscale and gamut
    // auto-cals behind the (unlicensed) AutoCal check.
    public class DisplayAgentTests : IDisposable
    {
        readonly HeadlessUI ui = new HeadlessUI();
        readonly string folder = Path.Combine(Path.GetTempPath(), "DisplayAgent_" + Guid.NewGuid().ToString("N"));
        readonly ContextManager manager = new ContextManager();
        readonly CalAppContext app;
        readonly CalContext ctx;
        readonly DisplayHardwareResponse display;

        public DisplayAgentTests()
        {
            manager.GetMetersSerial(0, 0);
            app = TestApp.Start(folder, manager);
            display = manager.DisplayResponse;
            ctx = manager.GetNewContext(new OptionsMaster("Display agent"));
            ctx.SourceResponse.HDRMetaDataMode = HDRMetadataModes.Off;
            Assert.True(new Reset_Full(display).DoExecutePublic());
        }

        public void Dispose()
        {
            SimulatedDisplayModel.Bench.Gamma = 2.2;
            new Reset_Full(display).DoExecutePublic();
            manager.RemoveContext(ctx);
            try { Directory.Delete(folder, true); } catch (IOException) { }
            ui.Dispose();
        }

        void Act(string action)
        {
            using (var done = new ManualResetEvent(false))
            {
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction(action, new AppActionContainer(), app, ctx, o => done.Set()));
                Assert.True(done.WaitOne(60000), action);
            }
        }

        void Run(CalContextCommand command)
        {
            var io = new ContextIOCommand(command, ctx);
            IOManager.Instance.EnqueueSyncCommand(io);
            Assert.True(io.WaitHandle.WaitOne(60000));
            Assert.Null(io.Error);
        }

        double Average_dE(RunType runType, CalDataSet set)
        {
            set.ClearData();
            Run(new MeterCommand(runType, MeterCommandTypes.READDATA));
            return set.Measurements.Where(p => p.IsSet && p.StimulusPercent > 0.05).Average(p => p.dE2000);
        }

        DynamicControl Control(string key)
        {
            return display.AvailableControls.First(c => c.Key == key);
        }

        // A saturation grid's table: its Gamut_Yn made against the gamut white read again, the grayscale white as it was.
        [Fact]
        public void ASaturationGridFollowsTheGamutWhiteReadAgain()
        {
            foreach (string read in new[] { "METER.READGRAYSCALE", "METER.READGAMUT", "METER.READGAMUTSATURATION" }) Act(read);
            var grid = new CollectionPivotTable("Label") { Measurements = ctx.Data.GamutSaturationData.FilteredPoints };
            Act("DISPLAYACTION.SetDDC(Backlight,50)");
            Act("METER.READGAMUT");
            MeasureDataPoint point = ctx.Data.GamutSaturationData.FilteredPoints.First(); // 0 %: the white, read before at full backlight
            Assert.Equal(point.Gamut_Yn, double.Parse((string)grid.PivotTable.Rows.Find("Gamut_Yn")[point.Label]), 3);
            Assert.Equal(2, point.Gamut_Yn, 1);
        }

        [Fact]
        public void DisplayActions_WriteControlsLutsAndConfig_ThenResetRestoresDisplay()
        {
            Act("DISPLAYACTION.SetDDC(Contrast, 40)");
            Assert.Equal(40, SimulatedDisplayModel.Bench.Contrast);
            Assert.True(Control("Contrast").IsDirty);
            Act("DISPLAYACTION.COMMITDISPLAYCONTROLS");
            Assert.False(Control("Contrast").IsDirty);
            Act("DISPLAYACTION.SET_ABSOLUTE_BRIGHTNESS(0, 30, 60.4)");
            Assert.Equal(50, Control(display.LuminanceKey).Value, 6);

            // A loaded 3D LUT of another size; the reset gives the hardware's own identity cube back.
            int size = display.Cube_LUT.Size;
            string cube = Path.Combine(folder, "invert.cube");
            File.WriteAllLines(cube, new[] { "LUT_3D_SIZE 2" }.Concat(Enumerable.Range(0, 8).Select(n => (1 - n % 2) + " " + (1 - n / 2 % 2) + " " + (1 - n / 4))));
            Act("DISPLAYACTION.LOAD_3D(" + cube + ")");
            Assert.False(display.Cube_LUT.IsIdentity);
            Act("DISPLAYACTION.RESET_3D");
            Assert.True(display.Cube_LUT.IsIdentity);
            Assert.Equal(size, display.Cube_LUT.Size);

            Act("DISPLAYACTION.SPIKE_1D_LUT(anchor)");
            GrayscaleLUTPoint mid = display.ActiveGrayscaleLUT.LUT.Values.ElementAt((display.ActiveGrayscaleLUT.LUT.Count - 1) / 2);
            Assert.Equal(new[] { mid.RGB_Info.Max, mid.RGB_Info.Min, mid.RGB_Info.Max }, new[] { mid.Red, mid.Green, mid.Blue });
            Act("DISPLAYACTION.SaveConfig(" + folder + ", saved)");
            string saved = Directory.GetFiles(folder, "saved_*.ccex").Single();

            Act("DISPLAYACTION.FullReset");
            Assert.Equal(50, SimulatedDisplayModel.Bench.Contrast);
            Assert.Equal(mid.RGB_Info.Default, mid.Red);
            Act("DISPLAYACTION.RestoreConfig(" + saved + ")");
            Assert.Equal(40, Control("Contrast").Value);
            Assert.Equal(mid.RGB_Info.Max, mid.Blue);

            Act("DATASET.Clear");
            Assert.DoesNotContain(ctx.Data.GrayScaleData.Measurements, p => p.IsSet);
        }

        [Fact]
        public void GrayscaleAutoCal_BalancesEveryLutPointToTarget_AndStaysBehindLicence()
        {
            Control("BlueGain").Value = 85;
            Control("RedOffset").Value = 4;
            SimulatedDisplayModel.Bench.Gamma = 2.4;
            double before = Average_dE(RunType.GRAYSCALE, ctx.Data.GrayScaleData);
            Assert.True(before > 3, "the display starts off target: " + before);

            // Unlicensed: the action asks for the grayscale part and gets no command.
            Act("DISPLAYACTION.SETALLGRAYSCALE(true, true)");
            Assert.Equal(before, Average_dE(RunType.GRAYSCALE, ctx.Data.GrayScaleData), 6);

            var calibrate = new GrayscaleLUT_AutoCal(display, ctx.Data.GrayScaleData, ctx.Options);
            Run(calibrate);
            Assert.True(calibrate.MaxError < 0.01);
            double after = Average_dE(RunType.GRAYSCALE, ctx.Data.GrayScaleData);
            Assert.True(after < 0.3, "after the AutoCal: " + after);
            MeasureDataPoint half = ctx.Data.GrayScaleData.Measurements.First(p => p.StimulusPercent >= 0.5);
            Assert.Equal(2.2, half.GammaPoint, 1);
        }

        class Said : IUserInteraction
        {
            public readonly List<string> Messages = new List<string>();
            public void ShowUserMessage(string m, string c, MessageBoxIcon i) { Messages.Add(m); }
            public DialogResult GetUserResponse(string m, string c, MessageBoxButtons b, MessageBoxIcon i) => DialogResult.OK;
        }

        [Fact]
        public void WallPanelCalibration_RunsOnTheBenchDisplay_AndBringsPanelWhiteToTarget()
        {
            // Luxmeter-metered on the (not simulated) bench display: the wall-panel calibration asks for the AutoCal licence.
            var said = new Said();
            UI_IUserInteraction.Handler = said;
            try
            {
                Act("OPTIONS.SetProperty(UniformityRunType,LuxmeterMetered)");
                Act("DISPLAYACTION.AUTO_CAL_WallPanel(100)");
            }
            finally
            {
                UI_IUserInteraction.Handler = new MessageBoxInteraction();
            }
            Assert.Equal(new[] { Localizer.LOC("LICENSE_UNLICENSED_AUTOCAL") }, said.Messages);

            // Behind the licence: the panel's two-point command on the uniformity data brings an off-white panel to target.
            Control("BlueGain").Value = 85;
            Func<MeasureDataPoint> white = () =>
            {
                Run(new MeterCommand(RunType.GRAYSCALE, MeterCommandTypes.READDATA));
                return ctx.Data.GrayScaleData.Measurements.Last();
            };
            MeasureDataPoint before = white();
            Assert.True(Math.Abs(before.y - before.Target_y) > 0.01);
            Run(new TwoPointCal(display, ctx.Data.UniformityData, ctx.Options.SelectedGrayscaleLevels, ctx.Options, 0.1));
            MeasureDataPoint after = white();
            Assert.InRange(after.x - after.Target_x, -0.001, 0.001);
            Assert.InRange(after.y - after.Target_y, -0.001, 0.001);
        }

        [Fact]
        public void SendGamutData_BringsWhiteToTarget()
        {
            // Red at 80%: the display corrects itself from the gamut set (primaries, secondaries, white, black; no gray between).
            Act("DISPLAYACTION.SetDDC(RedGain,80)");
            Act("METER.READGAMUT");
            Act("DISPLAYACTION.SENDGAMUTDATA");
            Act("METER.READGAMUT");
            MeasureDataPoint white = ctx.Data.GamutData.Measurements.First(p => p.RedStimulus == 1 && p.GreenStimulus == 1 && p.BlueStimulus == 1);
            MeasureDataPoint red = ctx.Data.GamutData.Measurements.First(p => p.RedStimulus == 1 && p.GreenStimulus == 0 && p.BlueStimulus == 0);
            Assert.InRange(white.x - white.Target_x, -0.001, 0.001);
            Assert.InRange(white.y - white.Target_y, -0.001, 0.001);
            // Full red is all the red the white can have: Rec.709 red is 0.2126 of the white's Y.
            Assert.InRange(white.Y, 0.99 * red.Y / 0.2126, 1.01 * red.Y / 0.2126);
        }

        [Fact]
        public void GamutAutoCal_BringsPrimariesBackThroughCms()
        {
            display.CMS.RedControl.Hue = 20;
            display.CMS.GreenControl.Saturation = -30;
            CalDataSet gamut = ctx.Data.GamutData;
            Assert.True(Average_dE(RunType.GAMUT, gamut) > 2);

            Run(new CMS_AutoCal(display, gamut, ctx.Options));
            Assert.All(gamut.Measurements.Where(p => p.IsSet), p => Assert.True(p.dE2000 < 0.5, p.RedStimulus + "," + p.GreenStimulus + "," + p.BlueStimulus + ": " + p.dE2000));
            Assert.True(Average_dE(RunType.GAMUT, gamut) < 0.1);
        }
    }
}
