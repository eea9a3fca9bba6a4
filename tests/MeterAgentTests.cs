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
    // METER, SOURCE and OPTIONS action strings run by their agents on a blank workflow with the simulated devices found.
    public class MeterAgentTests : IDisposable
    {
        private readonly HeadlessUI ui = new HeadlessUI(); // put back after the shell
        private readonly string folder = Path.Combine(Path.GetTempPath(), "calman_meteragent_" + Guid.NewGuid().ToString("N"));
        private readonly MainForm main;
        private readonly CalAppContext app;
        private readonly CalContext ctx;
        private readonly SimulatedDisplayModel screen = SimulatedDisplayModel.Bench;

        public MeterAgentTests()
        {
            // The program's own start: the devices found, the app context, a blank workflow (its context on those devices).
            Directory.CreateDirectory(folder);
            ConfigurationManager.DataFolderOverride = folder;
            main = Program.CreateShell(new string[0]);
            app = main.AppContext;
            ctx = app.CurrentIOContext;
            Assert.True(new Reset_Full(ctx.DisplayResponse).DoExecutePublic());
            ctx.MeterResponse.TrySetProperty("ReadTimeMs", "1");
        }

        public void Dispose()
        {
            UI_IUserInteraction.Handler = new MessageBoxInteraction();
            ctx.SourceResponse?.TrySetProperty("HDRMetaDataMode", "Off");
            screen.HdrMode = HDRMetadataModes.Off;
            main.Dispose();
            ConfigurationManager.DataFolderOverride = null;
            AppLogger.Logger.LogFolder = null;
            try { Directory.Delete(folder, true); } catch (IOException) { }
            ui.Dispose();
        }

        // As AppActionQueue runs one action: decoded, then given to its agent.
        private void Run(string actionString)
        {
            var action = new DecodedAppAction(actionString, new AppActionContainer(), app, ctx, null);
            switch (action.Agent)
            {
                case ActionAgents.METER: MeterActionAgent.ExecuteMeterCommand(action); break;
                case ActionAgents.SOURCE: SourceActionAgent.ExecuteSourceCommand(action); break;
                case ActionAgents.OPTIONS: OptionsActionAgent.ExecuteOptionsCommand(action); break;
                case ActionAgents.DATASET: DatasetActionAgent.ExecuteDataSetCommand(action); break;
            }
        }

        private MeasureDataPoint Single { get { return ctx.Data.GrayScaleData.CurrentSingleMeasure; } }

        [Fact]
        public void PeakAndAnchorSearchesFindTheGreyLevelsOnTheDisplay()
        {
            // SDR gamma 2.2: the peak is full white; the anchor is the 8-bit level nearest the white target.
            ctx.Options.WhiteLevelTarget = 100;
            Run("METER.PeakSearch");
            Assert.Equal(1, Single.StimulusPercent, 6);
            double peak = Single.Y_Absolute;
            Run("METER.AnchorSearch");
            int code = (int)Math.Round(Single.StimulusPercent * 255);
            Func<int, double> y = c => screen.BlackNits + (peak - screen.BlackNits) * Math.Pow(c / 255.0, screen.Gamma);
            Assert.True(Math.Abs(y(code) - 100) <= Math.Min(Math.Abs(y(code - 1) - 100), Math.Abs(y(code + 1) - 100)), "code " + code);
            Assert.Equal(y(code), Single.Y_Absolute, 1);

            // HDR10: PQ clips at the panel's peak, first reached near PQ 0.526 (code 135); among the grayscale points at 60 %.
            Run("SOURCE.SET_HDR_MODE(HDR10)");
            Run("METER.PeakSearch");
            Assert.Equal(135, (int)Math.Round(Single.StimulusPercent * 255));
            Run("METER.GrayScalePeakSearch");
            Assert.Equal(0.6, Single.StimulusPercent, 6);
            Assert.Equal(ctx.Data.GrayScaleData.PatternCursor, Single.PatternIndex);
            Assert.Equal(peak, Single.Y_Absolute, 1);
        }

        [Fact]
        public void ColourVolumeReadsFillTheSetTheCubeVolumeExportsRead()
        {
            // 160 patterns hold a 6-level shell (152), scaled to 50 %, read into the export's set; a whole shell gives the cube's volume.
            Run("METER.READ_CUBE_VOLUME_SHELL(160,50)");
            var set = CalData.GetDataSets(ctx.Data, RunType.COLOR_CHECKER);
            Assert.Equal(152, set.Measurements.Count);
            Assert.All(set.Measurements, p => Assert.True(p.IsSet));
            Assert.Equal(0.5, set.Measurements.Max(p => p.RedStimulus), 9);
            Assert.Contains(set.Measurements, p => Math.Abs(p.GreenStimulus - 0.2) < 1e-9);
            Assert.True(ctx.Data.CubeData.InnerGamut.Volume > 0);
            // Saved and restored (a calibration file), the read patterns come back with their readings.
            var saved = set.GetSerializedData();
            ctx.Data.ColorCheckerData.SetPatterns(null);
            set.RestoreSerializedData(saved);
            Assert.Equal(152, set.Measurements.Count(p => p.IsSet));
            Assert.True(ctx.Data.CubeData.InnerGamut.Volume > 0);

            // Ramps: black and 4 steps to each of 7 colours fit in 30; the rows the exports name hold each point's values.
            Run("METER.READ_CUBE_VOLUME_RAMPS(30)");
            Assert.Equal(29, set.Measurements.Count(p => p.IsSet));
            var red = set.Measurements.First(p => p.GreenStimulus == 0 && p.BlueStimulus == 0 && p.RedStimulus > 0.7);
            Assert.Equal(0.75, red.RedStimulus, 9);
            var table = new CollectionPivotTable("Label") { Measurements = set.Measurements }.PivotTable;
            Func<string, double> row = key => double.Parse((string)table.Rows.Find(key)[red.Label], System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal(RGB_SourcePattern.FromNormalized(0.75, ctx.Options.Is8Bit, ctx.Options.IsVideoLevels), row("RedIndex"));
            Assert.Equal(0, row("GreenIndex"));
            Assert.Equal(red.Xn, row("Xn"), 3);
            Assert.Equal(red.L, row("L"), 3);
            Formulas.XYZ_to_ICtCp(red.X, red.Y, red.Z, out double i, out double ct, out double cp);
            Assert.Equal(new[] { i, ct, cp }.Select(v => Math.Round(v, 4)), new[] { row("I"), row("Ct"), row("Cp") });
        }

        [Fact]
        public void SubsetReadsTakeWholeSweepsAndParametersAreResolved()
        {
            // A saturation sweep goes from white to its colour: CMY reads the cyan, magenta and yellow sweeps whole.
            Run("METER.READGAMUTSATURATION(CMY)");
            var sat = ctx.Data.GamutSaturationData;
            Assert.Equal(15, sat.Measurements.Count(p => p.IsSet));
            Assert.All(sat.Measurements.Where(p => p.IsSet), p => Assert.True(new[] { p.RedStimulus, p.GreenStimulus, p.BlueStimulus }.Count(v => v == 1) >= 2));

            Run("OPTIONS.SetHistoryCount(7)");
            Run("OPTIONS.SetProperty(Gamma,2.4)");
            Assert.Equal(7, ctx.Options.HistoryPointCount);
            Assert.Equal(2.4, ctx.Options.Gamma, 9);
        }

        class Shown : IUserInteraction
        {
            internal readonly List<string> Messages = new List<string>();
            public void ShowUserMessage(string m, string c, MessageBoxIcon i) { lock (Messages) Messages.Add(m); }
            public DialogResult GetUserResponse(string m, string c, MessageBoxButtons b, MessageBoxIcon i) => DialogResult.OK;
        }

        [Fact]
        public void AFailingCommandIsReportedWithItsErrorAndStopsTheActions()
        {
            // Through the action queue: the read without a meter reports HW_NO_METER_CONNECTED; what follows it does not run.
            var shown = new Shown();
            UI_IUserInteraction.Handler = shown;
            var errors = new List<int>();
            EventHandler<DllErrorEventArgs> record = (s, e) => errors.Add(e.ErrorValue);
            DllMessages.DllErrorEncountered += record;
            try
            {
                using (var done = new ManualResetEvent(false))
                {
                    AppActions.PerfomButtonAction("METER.DisconnectAll;METER.READSINGLEGRAYSCALE(100);OPTIONS.SetProperty(Gamma,2.6)", new AppActionContainer(), app, ctx, null);
                    AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("WORKFLOW.NOACTION", app, null, o => done.Set()));
                    Assert.True(done.WaitOne(60000));
                }
                // the program's own error handler (first to hear of the error) cancels the queue before this test's handler records it
                Assert.True(SpinWait.SpinUntil(() => shown.Messages.Count > 0 && errors.Count > 0, 10000));
                Assert.Equal(new[] { (int)Errors.HW_NO_METER_CONNECTED }, errors);
                Assert.StartsWith("Error 1 - No meter is connected to CalMAN. No meter is connected to the context.", shown.Messages.Single());
                Assert.NotEqual(2.6, ctx.Options.Gamma, 9);

                // The Dolby update that fails is reported; the action does not go on to tell of a file written.
                shown.Messages.Clear();
                Run("METER.READ_DOLBY_UPDATE(true)");
                Assert.Equal(new[] { (int)Errors.HW_NO_METER_CONNECTED }, errors.Skip(1));
                Assert.StartsWith("Error 1 - ", shown.Messages.Single());

                // An action that throws (a file stands where the save's folder is) stops its button's actions too, and frees the button.
                string taken = Path.Combine(folder, "taken");
                File.WriteAllText(taken, "");
                var page = (DataHistory)app.CurrentWorkflow.LayoutCategories[0].Layouts[0].History[0];
                app.CurrentWorkflow.RestoreQueue.LoadPageNow(page);
                page.Button9.ButtonProps.PreLogicAction = "WORKFLOW.SAVE_DATA_NOPROMPT(Data," + taken + ");OPTIONS.SetProperty(Gamma,2.6)";
                page.Button9.ActionButton_Click(true);
                // the save runs on this, the shell's, thread
                Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return !page.Button9.InAction; }, 20000));
                Assert.NotEqual(2.6, ctx.Options.Gamma, 9);
            }
            finally
            {
                DllMessages.DllErrorEncountered -= record;
            }
        }

        [Fact]
        public void AReadAfterAPatternMoveMeasuresTheNewPattern()
        {
            // SOURCE.NEXT does not wait for its pattern; the read of what is shown (true: no pattern of its own) comes after it.
            Run("METER.READSINGLE");
            double black = Single.Y_Absolute;
            Run("SOURCE.NEXT");
            Run("METER.READSINGLE(true)");
            double shown = Single.Y_Absolute;
            Run("METER.READSINGLE");
            Assert.True(shown > 2 * black);
            Assert.Equal(Single.Y_Absolute, shown, 3);
        }

        [Fact]
        public void EachReadingIntoTheHistoryAddsAPoint()
        {
            Run("DATASET.SetRunType(HISTORY)");
            HistoryDataSet history = ctx.Data.HistoryData;
            Run("METER.READSINGLE");
            Run("METER.READMULTIPLE_Minutes(2,0)");
            Assert.Equal(3, history.Measurements.Count(p => p.IsSet));
            Run("METER.READCONTINUOUS");
            bool added = SpinWait.SpinUntil(() => history.Measurements.Count >= 6, 20000);
            Run("METER.STOP");
            Assert.True(added);
            Run("METER.READSINGLE"); // queued after the continuous read, it runs once that has stopped
            int count = history.Measurements.Count;
            Thread.Sleep(200);
            Assert.Equal(count, history.Measurements.Count(p => p.IsSet));
        }

        // Holds the IO thread until let go.
        class Busy : ICalCommand
        {
            public readonly ManualResetEvent Started = new ManualResetEvent(false), Go = new ManualResetEvent(false);
            public CalCommandOrderPosition IsLastCommand { get; set; }
            public ManualResetEvent WaitHandle { get; } = new ManualResetEvent(false);
            public bool IsFor(CalContext context) => false;
            public void Run() { Started.Set(); Go.WaitOne(); WaitHandle.Set(); }
            public void Drop() => WaitHandle.Set();
        }

        [Fact]
        public void AContinuousReadStoppedBeforeItRanEndsItsAction()
        {
            var busy = new Busy();
            IOManager.Instance.EnqueueSyncCommand(busy);
            Assert.True(busy.Started.WaitOne(10000));
            using (var ended = new ManualResetEvent(false))
            {
                try
                {
                    MeterActionAgent.ExecuteMeterCommand(new DecodedAppAction("METER.READCONTINUOUS", new AppActionContainer(), app, ctx, o => ended.Set()));
                    AppActionQueue.Instance.CancelAll(); // Stop all, the read still queued
                    Assert.True(ended.WaitOne(10000));
                }
                finally
                {
                    busy.Go.Set();
                }
            }

            // Stopping one context's actions keeps what another context queued after them
            var other = new CalContext(new OptionsMaster("other"));
            lock (AppActionQueue.Instance.SyncRoot)
            {
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("OPTIONS.SetProperty(Gamma,2.6)", new AppActionContainer(), app, ctx, null));
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("OPTIONS.SetProperty(Gamma,2.6)", new AppActionContainer(), app, other, null));
                AppActionQueue.AppCancelPending(ctx);
            }
            // an option change is shown on this, the shell's, thread
            Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return other.Options.Gamma == 2.6; }, 20000));
            Assert.NotEqual(2.6, ctx.Options.Gamma, 9);
        }

        [Fact]
        public void DisconnectAllLeavesNoDevices()
        {
            Run("SOURCE.DisconnectAll");
            Run("METER.DisconnectAll");
            Assert.Empty(app.TheContextManager.ConnectedSourceResponses);
            Assert.Empty(app.TheContextManager.ConnectedMeterResponses);
            Assert.Null(ctx.SourceResponse);
            Assert.Null(ctx.MeterResponse);
        }
    }
}
