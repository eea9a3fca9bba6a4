using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cal.CalDB;
using Cal.CalIO;
using Cal.CalIO.Simulation;
using CalAppPlatform;
using CalMAN_Workflow;
using Xunit;
using W = CalMAN_Workflow.ChildWindowTypes;

namespace CalMAN.Tests
{
    // The child windows on a page, with reads through the simulated devices (unlicensed: each window keeps its first run type).
    public class WindowsTests : IDisposable
    {
        readonly HeadlessUI ui = new HeadlessUI();
        readonly string folder = Path.Combine(Path.GetTempPath(), "CalMAN_Windows_" + Guid.NewGuid().ToString("N"));
        readonly CalAppContext app;
        readonly DataHistory page;
        readonly CalContext ctx;

        class AnswerOK : IUserInteraction
        {
            public void ShowUserMessage(string m, string c, MessageBoxIcon i) { }
            public DialogResult GetUserResponse(string m, string c, MessageBoxButtons b, MessageBoxIcon i) => DialogResult.OK;
        }

        public WindowsTests()
        {
            var manager = new ContextManager();
            manager.GetMetersSerial(0, 0);
            app = TestApp.Start(folder, manager);
            app.NewWorkflow();
            page = (DataHistory)app.CurrentWorkflow.LayoutCategories[0].Layouts[0].History[0];
            app.CurrentWorkflow.RestoreQueue.LoadPageNow(page);
            ctx = (CalContext)page.calContext;
        }

        public void Dispose()
        {
            UI_IUserInteraction.Handler = new MessageBoxInteraction();
            app.CurrentWorkflow.Dispose();
            try { Directory.Delete(folder, true); } catch (IOException) { }
            ui.Dispose();
        }

        void Read(RunType run, MeterCommandTypes type = MeterCommandTypes.READDATA)
        {
            var io = new ContextIOCommand(new MeterCommand(run, type), ctx);
            IOManager.Instance.EnqueueSyncCommand(io);
            Assert.True(io.WaitHandle.WaitOne(60000));
        }

        ChildWindow Add(W type, int at = 0)
        {
            return page.AddNewChart(new ChildWindowSaved { ItemType = type, Left = 10 + at, Top = 20 + at, Width = 300, Height = 200 }, false);
        }

        static string State(ChildWindow w) => string.Join("|", w.GetType().Name, w.ChartTitle, w.BaseProps.Left, w.BaseProps.Top, w.SubTypeProps.SelectedSubType,
            w.RunTypeProp.CurrentRunType, string.Join(",", w.CheckBoxProps.CheckBoxes.Select(c => c.CheckBoxType + "=" + c.IsRequested)));

        static IEnumerable Bound(SeriesBindingInfo series) => (IEnumerable)series.GetCurrentBoundObject();

        [Fact]
        public void WindowsAreMadeWithoutData_AndComeBackFromTheFileAsLeft()
        {
            // A window of each type for each sub-type it offers (enum values joined from other versions come back by value), its
            // check boxes changed and its title (its run type is the licence's to give). Unread points (NaN) break no window. Buttons and
            // graphics stay transparent; a text window leaves edit mode.
            var states = new List<string>();
            foreach (W type in Enum.GetValues(typeof(W)).Cast<W>().Distinct().Where(t => t != W.CUSTOMERDATABASE && t != W.EDITOR))
            {
                ChildWindow first = Add(type, states.Count);
                ChartSubType[] offered = first.SubTypeProps.AvailableSubTypes;
                for (int i = 0; i < Math.Max(1, offered.Length); i++)
                {
                    ChildWindow w = i == 0 ? first : Add(type, states.Count);
                    if (offered.Length > 0)
                        w.SubTypeProps.SelectedSubType = offered[offered.Length - 1 - i];
                    foreach (CheckBoxProperty box in w.CheckBoxProps.CheckBoxes.Where(b => b.CheckBoxType != CheckBoxTypes.TRANSPARENT_BACKGROUND && b.CheckBoxType != CheckBoxTypes.TEXT_EDITMODE))
                        box.IsRequested = !box.IsRequested;
                    w.ChartTitle = "Title " + states.Count;
                    states.Add(State(w));
                }
            }

            string path = Path.Combine(folder, "windows.cwfx");
            app.CurrentWorkflow.SaveToFile(path, WorkflowSaveRestoreTypes.WorkflowOnly);
            app.LoadWorkFlowFromFile(path);
            DataHistoryReportPageBase back = app.CurrentWorkflow.LayoutCategories[0].Layouts[0].History[0];
            app.CurrentWorkflow.RestoreQueue.LoadPageNow(back);
            Assert.Equal(states, back.ChildWindows.Select(State).ToList());
        }

        [Fact]
        public void ChartsPlotReadsWithinTheirAxes_SpectrumFollowsCursor()
        {
            Read(RunType.GRAYSCALE);
            Read(RunType.GAMUT);
            foreach (W type in new[] { W.GRAYSCALE, W.GAMMA, W.CCT, W.GAMUT_CIE, W.DELTAE })
            {
                var chart = (BaseChartWindow)Add(type);
                SeriesBindingInfo m = chart.CurrentChartVM.MeasuredBindings.First();
                var ys = Bound(m).Cast<object>().Select(p => Convert.ToDouble(ChartPlotView.ReadPath(p, m.DependentPath))).ToList();
                Assert.True(ys.Count > 5 && ys.Count(double.IsNaN) <= 2, type + " plots the reads"); // gamma: none at 0, 100 %
                Assert.True(chart.CurrentChartVM.GetDependentMinMax(out double min, out double max, true));
                AxisRange y = chart.AxisProp.Y;
                Assert.True(y.Max == null || y.Min <= min && max <= y.Max, type + " axis holds its values");
            }

            var spectrum = (SpectrumWindow)Add(W.SPECTRUM); // on the grayscale set
            CalDataSet grays = ctx.Data.GrayScaleData;
            double Peak() => Bound(spectrum.CurrentChartVM.MeasuredBindings.Single()).Cast<WaveLengthData>().Max(w => w.Intensity);
            grays.PatternCursor = grays.Measurements.First(p => p.StimulusPercent > 0).PatternIndex;
            double dark = Peak();
            grays.PatternCursor = grays.Measurements.Last().PatternIndex;
            Assert.Equal(1, grays.GetCurrentSingleMeasure().StimulusPercent, 6);
            Assert.InRange(Peak(), Math.Max(spectrum.AxisProp.Y.Max.Value / 10, 5 * dark), spectrum.AxisProp.Y.Max.Value);
        }

        [Fact]
        public void ToolsMatchDisplays_ProfileAMeter_ReadUniformityCell()
        {
            UI_IUserInteraction.Handler = new AnswerOK();
            foreach (int col in new[] { 1, 2 })
                app.ActiveCalibrationSession.Workstation.Displays.Add(new DisplayRecord { Name = "D" + col, Row = 1, Col = col });
            var matching = ((DisplayMatchingWindow)Add(W.DISPLAY_MATCHING_TOOL)).MatchingVM;
            var luminance = ctx.DisplayResponse.AvailableControls.First(c => c.Key == ctx.DisplayResponse.LuminanceKey);
            double full = luminance.Value;
            foreach (WorkstationDisplayInfo display in matching.DisplaysInfo.Where(d => !d.IsTotalRow).ToList())
            {
                var done = new ManualResetEvent(false);
                matching.MeasureDisplay(display, () => done.Set());
                Assert.True(done.WaitOne(60000));
                luminance.Value = full / 2; // the second display is half as bright
            }
            luminance.Value = full;
            matching.CalcTargets(false);
            var rows = matching.DisplaysInfo.ToList();
            Assert.Equal(0.98 * rows[1].MaxY, rows[2].MaxY, 3);
            Assert.Equal(Math.Max(rows[0].MinY, rows[1].MinY), rows[2].MinY, 3);
            Assert.True(rows[1].MaxY_Low && !rows[0].MaxY_Low);

            var profiler = ((MeterProfilerWindow)Add(W.METER_PROFILER)).ProfilerVM;
            profiler.ReferenceContext.MeterResponse = new MeterHardwareResponse(new SimulatedMeter(SimulatedDisplayModel.Bench), "");
            profiler.AddProfile();
            MeterDevice target = profiler.TargetContext.MeterResponse.Meter;
            profiler.SinglePassCreation();
            Assert.True(SpinWait.SpinUntil(() => target.CalibrationTables.Count > 0, 60000));
            Assert.Equal(1, target.CurrentProfile.Matrix.Rows[0][1], 3); // both meters see the same display

            var uniformity = (UniformityWindow)Add(W.UNIFORMITY);
            uniformity.SetCollection(1, 0);
            Read(RunType.UNIFORMITY, MeterCommandTypes.READSINGLE);
            var read = uniformity.UniformityData.UniformityCollections.Where(c => c.Any(p => p.IsSet));
            Assert.Equal(new[] { "1,0" }, read.Select(c => c.Col + "," + c.Row));
        }
    }
}
