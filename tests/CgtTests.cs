using System;
using System.IO;
using System.Linq;
using System.Threading;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    // The CGT calibrations as a workflow runs them: the display action reads the shipped patch set (Config/<name>.csv beside the
    // program), the colour engine stand-in makes a LUT from the readings and the simulated display loads it.
    public class CgtTests : IDisposable
    {
        readonly HeadlessUI ui = new HeadlessUI();
        readonly string folder = Path.Combine(Path.GetTempPath(), "CalMAN_CgtTests_" + Guid.NewGuid().ToString("N"));
        readonly CalAppContext app;
        readonly CalContext ctx;

        public CgtTests()
        {
            var manager = new ContextManager();
            Assert.NotEmpty(manager.GetMetersSerial(0, 0));
            app = TestApp.Start(folder, manager);
            app.NewWorkflow();
            ctx = app.CurrentIOContext;
            ctx.SourceResponse.HDRMetaDataMode = HDRMetadataModes.Off;
            Assert.True(new Reset_Full(ctx.DisplayResponse).DoExecutePublic());
        }

        public void Dispose()
        {
            new Reset_Full(ctx.DisplayResponse).DoExecutePublic();
            try { Directory.Delete(folder, true); } catch (IOException) { }
            ui.Dispose();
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
            ctx.Options.CGT_Patchset_CSV = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Hybrid_5.csv");
            Run("METER.READLUMINANCE");
            app.SetRunType(RunType.CGT);
            Run("METER.READALL");
            var points = ctx.Data.CGTData.Measurements.ToList();
            Assert.Equal(141, points.Count);
            Assert.All(points, p => Assert.True(p.IsSet));
            return points.Average(p => p.dE2000);
        }

        // The engine's 3D LUT (Hybrid_5 patch set), and its pre-matrix-post LUT (Lightning_LUT), which the display bakes into its cube;
        // readings sent to the display (Matrix_LUT's as MDFF, or the validation results), from which it makes its own cube.
        [Theory]
        [InlineData("DISPLAYACTION.SETALLCUBE(true, true)", "Hybrid_5.3dl")]
        [InlineData("DISPLAYACTION.CGT_SET_MATRIX_1DLUT", "Lightning_LUT.pmp")]
        [InlineData("DISPLAYACTION.CGT_SET_MATRIX_MDFF", "SimDisplay_received.3dl")]
        [InlineData("DISPLAYACTION.CreateValidation(Matrix_LUT, true, true);DISPLAYACTION.SendValidation", "SimDisplay_received.3dl")]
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

            foreach (string step in action.Split(';'))
                Run(step);
            Assert.False(ctx.DisplayResponse.Cube_LUT.IsIdentity);
            Assert.EndsWith(result, ctx.DisplayResponse.Cube_LUT.Source);
            double after = MeanDeltaE();
            Assert.True(before > 3, "before " + before);
            Assert.True(after < before / 3 && after < 1.2, string.Format("mean dE2000 before {0:0.00}, after {1:0.00}", before, after));
        }

        // The display's ICC profile (made by the program: the engine makes none for this display), a foreign 3D LUT retargeted
        // to the display's cube size, and a shipped patch set added as a user colour set.
        [Fact]
        public void ProfileRetargetAndColorSet()
        {
            Run("DISPLAYACTION.CREATE_ICC(true, Sim profile, true, true)");
            byte[] icc = ctx.DisplayResponse.Display.IccProfile;
            Assert.Equal("acsp", System.Text.Encoding.ASCII.GetString(icc, 36, 4));

            string cube = Path.Combine(folder, "invert.cube");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(cube, new[] { "LUT_3D_SIZE 2" }.Concat(Enumerable.Range(0, 8).Select(n => (1 - n % 2) + " " + (1 - n / 2 % 2) + " " + (1 - n / 4))));
            Run("DISPLAYACTION.CGT_RETARGET_3DL(" + cube + ")");
            CubeLUT_Control lut = ctx.DisplayResponse.Cube_LUT;
            Assert.Equal(17, lut.Size);
            Assert.Equal(new[] { 0.75, 0.5, 0.0 }, lut.Apply(new[] { 0.25, 0.5, 1.0 }).Select(v => Math.Round(v, 3)));

            Run("DATASET.AddCustomColorSet(Matrix_LUT, FullRange)");
            Assert.Equal(45, app.ConfigManager.ColorSets.Single(c => c.Name == "Matrix_LUT").Patches.Count());

            // PQ optimised: the patches are fitted under the PQ code of the peak the validation read measured.
            Run("DISPLAYACTION.CreateValidation(Matrix_LUT, true, true)");
            ctx.DisplayResponse.PatchsetPQOptimization = true;
            Run("DATASET.AddCustomColorSet(Matrix_LUT, FullRange)");
            double top = app.ConfigManager.ColorSets.Single(c => c.Name == "Matrix_LUT").Patches.Max(p => p.Max());
            Assert.InRange(top, 0.45, 0.6);
        }
    }
}
