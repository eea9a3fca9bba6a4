using System;
using System.IO;
using System.Linq;
using System.Threading;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN.Stubs;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    // The CGT calibrations as a workflow runs them: the display action reads the patch set (Config/<name>.csv), the colour engine
    // stand-in makes a LUT from the readings and the simulated display loads it.
    public class CgtTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "CalMAN_CgtTests_" + Guid.NewGuid().ToString("N"));
        readonly CalAppContext app;
        readonly CalContext ctx;

        public CgtTests()
        {
            UI_Provider.Provider = (IUI_Provider)new OutsideTests.HeadlessUI().GetTransparentProxy();
            CalUISync.Instance.Capture(null);
            string config = Path.Combine(folder, "program", "Config");
            Directory.CreateDirectory(config);
            int[] levels = { 0, 25, 50, 75, 100 };
            foreach (string set in new[] { "Hybrid_5", "Lightning_LUT" })
                File.WriteAllLines(Path.Combine(config, set + ".csv"), new[] { "R,G,B" }.Concat(
                    from r in levels from g in levels from b in levels select r + "," + g + "," + b));
            var manager = new ContextManager();
            Assert.NotEmpty(manager.GetMetersSerial(0, 0));
            manager.FindSource(0, ConnectionMethod.HDMI, "");
            manager.FindDisplay(0, ConnectionMethod.USB, "");
            app = new CalAppContext(new Bootstrapper(new ConfigurationManager(Path.Combine(folder, "data"), Path.Combine(folder, "program"))), manager, new LicenseServerStandIn());
            app.NewWorkflow();
            ctx = app.CurrentIOContext;
            ctx.SourceResponse.HDRMetaDataMode = HDRMetadataModes.Off;
            Assert.True(new Reset_Full(ctx.DisplayResponse).DoExecutePublic());
        }

        public void Dispose()
        {
            new Reset_Full(ctx.DisplayResponse).DoExecutePublic();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        void Run(string action)
        {
            using (var done = new ManualResetEvent(false))
            {
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction(action, new AppActionContainer(), app, ctx, o => done.Set()));
                Assert.True(done.WaitOne(120000), action);
            }
        }

        // Mean dE2000 of the patch set, the targets scaled to the white measured now.
        double MeanDeltaE()
        {
            ctx.Options.CGT_Patchset_CSV = Path.Combine(folder, "program", "Config", "Hybrid_5.csv");
            Run("METER.READLUMINANCE");
            app.SetRunType(RunType.CGT);
            Run("METER.READALL");
            var points = ctx.Data.CGTData.Measurements.ToList();
            Assert.Equal(125, points.Count);
            Assert.All(points, p => Assert.True(p.IsSet));
            return points.Average(p => p.dE2000);
        }

        // The engine's 3D LUT (Hybrid_5 patch set), and its pre-matrix-post LUT (Lightning_LUT), which the display bakes into its cube.
        [Theory]
        [InlineData("DISPLAYACTION.SETALLCUBE(true, true)", "Hybrid_5.3dl")]
        [InlineData("DISPLAYACTION.CGT_SET_MATRIX_1DLUT", "Lightning_LUT.pmp")]
        public void CalibrationBringsDetunedDisplayToTarget(string action, string result)
        {
            ctx.Options.GamutCoordinates = new CalGamut("Rec709", false, false, null, false);
            ctx.Options.GammaFormula = GammaFormulas.StdGamma;
            ctx.Options.Gamma = 2.2;
            ctx.Options.UseMeasuredWhite = true;
            DisplayDevice display = ctx.DisplayResponse.Display;
            display.GetControl("RedGain").Value = 85;
            display.GetControl("BlueOffset").Value = 8;
            display.GetControl("Contrast").Value = 46;
            ctx.DisplayResponse.CMS.GreenControl.Hue = 30;
            double before = MeanDeltaE();

            Run(action);
            Assert.False(ctx.DisplayResponse.Cube_LUT.IsIdentity);
            Assert.EndsWith(result, ctx.DisplayResponse.Cube_LUT.Source);
            double after = MeanDeltaE();
            Assert.True(before > 3, "before " + before);
            Assert.True(after < before / 3 && after < 1.2, string.Format("mean dE2000 before {0:0.00}, after {1:0.00}", before, after));
        }
    }
}
