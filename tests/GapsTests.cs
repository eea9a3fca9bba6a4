using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Cal.CalIO;
using Cal.CalIO.Simulation;
using CalAppPlatform;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    // Hardware search actions through the action queue; legacy cube auto-cal and table ICC profile on the simulator.
    public class GapsTests : IDisposable
    {
        readonly HeadlessUI ui = new HeadlessUI();
        readonly string folder = Path.Combine(Path.GetTempPath(), "Gaps_" + Guid.NewGuid().ToString("N"));
        readonly ContextManager manager = new ContextManager();
        readonly CalAppContext app;

        public GapsTests()
        {
            app = TestApp.Start(folder, manager);
        }

        public void Dispose()
        {
            new Reset_Full(manager.DisplayResponse).DoExecutePublic();
            try { Directory.Delete(folder, true); } catch (IOException) { }
            ui.Dispose();
        }

        void Run(string action)
        {
            using (var done = new ManualResetEvent(false))
            {
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("APPLICATION_SHELL." + action, new AppActionContainer(), app, null, o => done.Set()));
                Assert.True(done.WaitOne(60000), action);
            }
        }

        CalContext RunIO(Func<CalContext, CalContextCommand> command)
        {
            manager.GetMetersSerial(0, 0);
            CalContext ctx = manager.GetNewContext(new OptionsMaster("Gaps"));
            ctx.Options.Gamma = 2.4;
            ctx.Options.UI_Options.ICC_Type = ICC_Types.TABLE;
            var io = new ContextIOCommand(command(ctx), ctx);
            IOManager.Instance.EnqueueSyncCommand(io);
            Assert.True(io.WaitHandle.WaitOne(60000) && io.Error == null);
            return ctx;
        }

        [Fact]
        public void ShellFindActions_UsbMeter_NetworkSourceWithSensors_WallDisplayWindow()
        {
            DynamicControl monitor = manager.DisplayResponse.AvailableControls.First(c => c.Key == CalDisplay.MonitorID_Key);
            monitor.Value = -1;
            Run("FindDisplay(0, 127.0.0.1, 1, 0)");
            Run("FindDisplay(0, 127.0.0.1, 0, 5)");
            Assert.Equal(-1, monitor.Value);
            Run("FindDisplay(0, 127.0.0.1, 0, 0)");
            Assert.Equal(0, monitor.Value);
            Run("FindSource(127.0.0.1, 7)");
            Assert.Empty(manager.ConnectedMeterResponses);
            Run("FindSource(127.0.0.1, 1)");
            Assert.Equal("127.0.0.1", manager.MeterResponse.XMLInit.Address);
            manager.RemoveMeter(manager.MeterResponse);
            Run("FindMeterUSB");
            Assert.Equal("", manager.MeterResponse.XMLInit.Address);
        }

        [Fact]
        public void LegacyCubeAutoCal_BringsHueShiftedDisplayToTargetColourWhiteAndGamma()
        {
            DisplayHardwareResponse display = manager.DisplayResponse;
            display.CMS.RedControl.Hue = 40;
            display.Display.GetControl("BlueGain").Value = 85;
            Assert.Null(new CubeAutoCalSettings(display).GetCommand(app, manager.GetNewContext(new OptionsMaster("x"))));
            CalContext ctx = RunIO(c => new CubeLUT_AutoCal(display, c.Options));
            var screen = SimulatedDisplayModel.Bench;
            Func<double, double, double, double[]> emit = (r, g, b) => { screen.SetSignal(new[] { r, g, b }, 10); return screen.EmitXYZ(); };
            Action<double[], double[]> xy = (t, m) => Assert.All(new[] { 0, 1 }, k => Assert.InRange(m[k] / m.Sum() - t[k] / t.Sum(), -0.003, 0.003));
            double[] white = emit(1, 1, 1), black = emit(0, 0, 0), gray = emit(0.5, 0.5, 0.5), d65 = { 0.9505, 1, 1.089 };
            double g = Math.Pow(0.5, 2.4);
            xy(Matrix3.Multiply(ctx.Options.GamutCoordinates.RGB_to_XYZ, new[] { 1, g, g }), emit(1, 0.5, 0.5));
            xy(d65, white);
            xy(d65, gray);
            Assert.InRange((gray[1] - black[1]) / (white[1] - black[1]), g - 0.005, g + 0.005);
        }

        [Fact]
        public void TableIccProfile_HasLut16TablesFromMeasuredCorners()
        {
            var icc = new CreateICC_Command(2);
            CalContext ctx = RunIO(c => icc);
            byte[] p = File.ReadAllBytes(icc.ProfilePath);
            Assert.Equal(p, ctx.DisplayResponse.Display.IccProfile);
            Func<int, int> u32 = o => (p[o] << 24) | (p[o + 1] << 16) | (p[o + 2] << 8) | p[o + 3];
            Func<int, double> u16 = o => ((p[o] << 8) | p[o + 1]) / 32768.0;
            Func<int, string> sig = o => Encoding.ASCII.GetString(p, o, 4);
            Func<string, int> tag = s => Enumerable.Range(0, u32(128)).Select(i => 132 + 12 * i).Where(t => sig(t) == s).Select(t => u32(t + 4)).Single();
            int a2b = tag("A2B0"), b2a = tag("B2A0");
            Assert.Equal("mft2mft2", sig(a2b) + sig(b2a));
            // the header's illuminant, at offset 68, is D50
            Assert.InRange(u32(68) / 65536.0, 0.964, 0.965);
            Assert.Equal(new byte[] { 3, 3, 2 }, p.Skip(a2b + 8).Take(3));
            // CLUT after the 52-byte head and 3 x 256 input entries: white corner is D50, red corner's Y is Rec.709 red's
            int clut = a2b + 52 + 3 * 256 * 2;
            Assert.InRange(u16(clut + 7 * 6), 0.962, 0.966);
            Assert.InRange(u16(clut + 4 * 6 + 2), 0.220, 0.225);
            // The inverse table's last node (full colorant RGB) drives full red, green and blue
            int last = b2a + 52 + 3 * 2 * 2 + (17 * 17 * 17 - 1) * 6;
            Assert.All(new[] { 0, 2, 4 }, k => Assert.InRange(u16(last + k) * 32768 / 65535, 0.995, 1.0));
        }
    }
}
