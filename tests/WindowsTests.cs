using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cal.CalDB;
using Cal.CalIO;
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

        // METER.DisconnectAll run by its agent, then the shell's search of APPLICATION_SHELL.FindMeter(serialMask).
        void FindMeterAfresh(int serialMask)
        {
            MeterActionAgent.ExecuteMeterCommand(new DecodedAppAction("METER.DisconnectAll", new AppActionContainer(), app, ctx, null));
            app.ShowFindMeter(serialMask);
        }

        ChildWindow Add(W type, int at = 0)
        {
            return page.AddNewChart(new ChildWindowSaved { ItemType = type, Left = 10 + at, Top = 20 + at, Width = 300, Height = 200 }, false);
        }

        // A data field as a workflow file restores it.
        DataFieldWindow Field(DataProviderTypes provider, string field)
        {
            var saved = new ChildWindowSaved { ItemType = W.DATAFIELD, Left = 10, Top = 20, Width = 300, Height = 50 };
            saved.Properties.Add(new ChildWindowSavedProperty("DataProvider", provider.ToString()));
            saved.Properties.Add(new ChildWindowSavedProperty("Field", field));
            return (DataFieldWindow)page.AddNewChart(saved, false);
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

            // The views hold what they draw: the 3D gamut chart its Lab points (b* < 0), the RGB balance bars its outer groups whole
            var lab = (BaseChartWindow)Add(W.GAMUT_CIE_3D);
            lab.SubTypeProps.SelectedSubType = ChartSubType.CIE_LAB;
            foreach (var view in new[] { new ChartPlotView(lab), new ChartPlotView((BaseChartWindow)Add(W.GRAYSCALE)) })
            {
                view.GetRanges(out double x0, out double x1, out double y0, out double y1);
                var points = view.Series.SelectMany(p => p.Points).Where(p => !float.IsNaN(p.X) && !float.IsNaN(p.Y)).ToList();
                Assert.True(points.Count > 5 && points.All(p => x0 <= p.X && p.X <= x1 && y0 <= p.Y && p.Y <= y1), "in range");
                var xs = points.Select(p => (double)p.X).Distinct().OrderBy(x => x).ToList();
                double half = view.Series.Any(p => p.AsBars) ? 0.4 * xs.Zip(xs.Skip(1), (a, b) => b - a).Min() : 0;
                Assert.True(x0 <= xs[0] - half && xs.Last() + half <= x1, "bars whole");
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
        public void GridAndPassFailViewsFollowARead()
        {
            var grid = (DataGridView)ChildWindowViews.CreateView(Add(W.DATAGRID));
            var passFail = (PassFailWindow)Add(W.PASS_FAIL_LOGIC);
            var statement = new PassFailDataFieldEvaluator(app, app.CurrentWorkflow, page, null) { UserDefinedTarget = true, TargetValue = "50", EvalType = ComparisonOperators.GreaterThan };
            statement.LeftDataProviderProp.SelectedProviderType = DataProviderTypes.GS;
            statement.LeftDataProviderProp.MyDataSource.CurrentPropertyName = statement.LeftDataProviderProp.MyDataSource.PropertyNames.First(n => n.Key == "Y");
            passFail.PassFailLogic.Statement = statement;
            Control verdict = ChildWindowViews.CreateView(passFail);
            Assert.StartsWith(Localizer.LOC("FAIL"), verdict.Text);

            Read(RunType.GRAYSCALE);
            DataRow y = ((DataView)grid.DataSource).Table.Rows.Find("Y");
            Assert.Equal(ctx.Data.GrayScaleData.Measurements.Last().Y, double.Parse((string)y[y.Table.Columns.Count - 1]), 2);
            Assert.StartsWith(Localizer.LOC("PASS"), verdict.Text);
        }

        [Fact]
        public void AGrayscaleGridShowsItsPointsValuesAsTheyAreNow()
        {
            var grid = (DataGridView)ChildWindowViews.CreateView(Add(W.DATAGRID));
            ctx.Options.WhiteLevelTarget = 50; // the reference until a white is read: the 100 % point, read last
            Read(RunType.GRAYSCALE);
            DataTable table = ((DataView)grid.DataSource).Table;
            var keys = table.Rows.Cast<DataRow>().Select(r => (string)r[0]).ToList();
            Assert.True(keys.IndexOf("Y") < keys.IndexOf("JND"), "a point's base rows come first");
            Func<string, string> cell = key => (string)table.Rows.Find(key)[table.Columns.Count - 2];
            var point = ctx.Data.GrayScaleData.Measurements[ctx.Data.GrayScaleData.Measurements.Count - 2];
            double shown = double.Parse(cell("GammaPoint"));
            ctx.Data.GrayScaleData.InvalidatePoints(); // its values worked out anew, as an export does
            Assert.Equal(point.GammaPoint, shown, 3);
            ctx.Options.UseMeasuredWhite = false;
            table = ((DataView)grid.DataSource).Table;
            Assert.Equal(point.Target_Y, double.Parse(cell("Target_Y")), 3);
        }

        [Fact]
        public void AGridShowsValuesAgainstTheWhiteAnotherSetRead()
        {
            var grid = (DataGridView)ChildWindowViews.CreateView(Add(W.DATAGRID)); // the grayscale's
            ctx.Options.WhiteLevelTarget = 50; // the reference until a white is read
            Read(RunType.GRAYSCALE, MeterCommandTypes.READSINGLE); // its first point, not its white
            MeasureDataPoint point = ctx.Data.GrayScaleData.Measurements.Single(p => p.IsSet);
            Func<string> shown = () => (string)((DataView)grid.DataSource).Table.Rows.Find("L")[2 + ctx.Data.GrayScaleData.Measurements.IndexOf(point)];
            string before = shown();
            Read(RunType.GAMUT); // its white is the reference now
            ctx.Data.GrayScaleData.InvalidatePoints();
            Assert.NotEqual(before, shown());
            Assert.Equal(point.L, double.Parse(shown()), 3);
        }

        [Fact]
        public void AUniformityCellClickedAfterAHeaderClickIsTheOneReadNext()
        {
            var uniformity = (UniformityWindow)Add(W.UNIFORMITY);
            var cells = (DataGridView)ChildWindowViews.CreateView(uniformity);
            Read(RunType.UNIFORMITY, MeterCommandTypes.READSINGLE); // R1 C1
            Action<string, object> raise = (name, e) => typeof(DataGridView).GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(cells, new[] { e });
            for (int i = 0; i < 2; i++) raise("OnColumnHeaderMouseClick", new DataGridViewCellMouseEventArgs(1, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
            int r1 = cells.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "R1").Index;
            raise("OnCellClick", new DataGridViewCellEventArgs(2, r1)); // C2 of the row named R1
            Read(RunType.UNIFORMITY, MeterCommandTypes.ReadUniformityQuadrant);
            Assert.Equal(new[] { "0,0", "1,0" }, uniformity.UniformityData.UniformityCollections.Where(c => c.Any(p => p.IsSet)).Select(c => c.Col + "," + c.Row).OrderBy(c => c));
        }

        [Fact]
        public void ToolWindowButtonRunsItsViewModelsCommand()
        {
            var editor = (Disc_IR_EditorWindow)Add(W.DISC_IR_EDITOR);
            int players = editor.DiscEditorVM.SupportedDVDPlayers.Length;
            Control view = ChildWindowViews.CreateView(editor);
            Button add = view.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == nameof(Disc_IR_EditorVM.AddNewPlayer));
            add.PerformClick();
            Assert.Equal(players + 1, editor.DiscEditorVM.SupportedDVDPlayers.Length);
            Assert.Same(editor.DiscEditorVM.SupportedDVDPlayers.Last(), editor.DiscEditorVM.CurrentPlayer);
        }

        [Fact]
        public void ToolViewChoosesTheIR_EditorsPlayerFromItsList()
        {
            var editor = (Disc_IR_EditorWindow)Add(W.DISC_IR_EDITOR);
            Disc_IR_EditorVM vm = editor.DiscEditorVM;
            vm.AddNewPlayer();
            vm.CopyCurrentPlayer();
            DVDPlayer first = vm.SupportedDVDPlayers[vm.SupportedDVDPlayers.Length - 2];
            var grid = ChildWindowViews.CreateView(editor).Controls.OfType<PropertyGrid>().Single();
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null) root = root.Parent;
            GridItem player = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).Single(i => i.Label == nameof(vm.CurrentPlayer));
            TypeConverter converter = player.PropertyDescriptor.Converter;
            Assert.Equal(vm.SupportedDVDPlayers, converter.GetStandardValues(player as ITypeDescriptorContext).Cast<DVDPlayer>());
            player.PropertyDescriptor.SetValue(vm, converter.ConvertFromString(player as ITypeDescriptorContext, first.ToString()));
            Assert.Same(first, vm.CurrentPlayer);
            Assert.Same(first.Commands[0], vm.CurrentCommand);
            Assert.True(player.Expanded);
        }

        [Fact]
        public void ViewsFollowVisibilityAndEnableStatementsThroughARead()
        {
            // Each window's statement "grayscale Y > 1": false before the read, true after it
            ChildWindow label = Add(W.LABEL), button = Add(W.ACTIONBUTTON), field = Add(W.DATAFIELD);
            ILogicComponent YOver1()
            {
                var s = new PassFailDataFieldEvaluator(app, app.CurrentWorkflow, page, null) { EvalType = ComparisonOperators.GreaterThan, UserDefinedTarget = true, TargetValue = "1" };
                BaseCalDataSource y = s.LeftDataProviderProp.MyDataSource;
                y.CurrentPropertyName = y.PropertyNames.First(n => n.Key == "Y");
                return s;
            }
            label.VisibilityProp.Statement = YOver1();
            ((ActionButtonWindow)button).EnableLogic.Statement = YOver1();
            ((DataFieldWindow)field).EnableLogic.Statement = YOver1();
            using (var form = new Form())
            {
                var view = new PageView { Page = page, Dock = DockStyle.Fill };
                form.Controls.Add(view);
                form.Show();
                string State() => string.Join(",", new[] { label, button, field }.Select(w => view.FindHost(w)).Select(h => h.Visible + "/" + h.View.Enabled));
                Assert.Equal("False/True,True/False,True/False", State());
                Read(RunType.GRAYSCALE);
                SpinWait.SpinUntil(() => { Application.DoEvents(); return State() == "True/True,True/True,True/True"; }, 5000);
                Assert.Equal("True/True,True/True,True/True", State());
            }
        }

        [Fact]
        public void PatternViewDrawsNamedPatterns_DisplayGridShowsTextAndListControls()
        {
            var window = (PatternWindow)Add(W.PATTERN_WINDOW);
            var view = new PatternView(window) { Size = new Size(70, 40) };
            Color Shown(string pattern)
            {
                using (var done = new ManualResetEvent(false))
                using (var bitmap = new Bitmap(70, 40))
                {
                    AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("SOURCE.PATTERN(" + pattern + ")", new AppActionContainer(), app, ctx, o => done.Set()));
                    Assert.True(done.WaitOne(60000) && SpinWait.SpinUntil(() => window.CurrentPattern?.MetaCommand == pattern, 5000));
                    view.DrawToBitmap(bitmap, new Rectangle(0, 0, 70, 40));
                    return bitmap.GetPixel(4, 30); // below the description
                }
            }
            Assert.Equal(Color.White.ToArgb(), Shown("WHITE").ToArgb());
            Assert.Equal(Color.FromArgb(191, 191, 191), Shown("COLOR")); // the 75 % white bar leads

            var grid = new DdcControlsView(() => ctx.DisplayResponse.AvailableControls);
            Control Box(string name) => grid.Controls.Cast<Control>().Single(r => r.Controls[0].Text == name).Controls[1];
            Assert.Equal(ctx.DisplayResponse.Display.Model, Box("Model").Text);
            Assert.IsType<ComboBox>(Box("Monitor"));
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

            // The found spectrometer is the reference, the colorimeter (its own filter error) the target; reference then target
            // reads make the profile, and the validation read of the target through it meets the reference's white.
            var profiler = ((MeterProfilerWindow)Add(W.METER_PROFILER)).ProfilerVM;
            Assert.True(profiler.ReferenceContext.MeterResponse.Meter.IsSpectrometer && !profiler.TargetContext.MeterResponse.Meter.IsSpectrometer);
            profiler.AddProfile();
            Func<CalContext, MeasureDataPoint> white = c => c.Data.GamutData.GetSingleMeasure(GamutColor.White);
            Action<ProfilerRun> run = r =>
            {
                profiler.ExecuteReadCommand(r);
                var after = new ContextIOCommand(new MeterCommand(RunType.GAMUT, MeterCommandTypes.NONE), ctx);
                IOManager.Instance.EnqueueSyncCommand(after);
                Assert.True(after.WaitHandle.WaitOne(60000));
            };
            run(ProfilerRun.Reference);
            Assert.True(Math.Abs(white(profiler.TargetContext).y - white(profiler.ReferenceContext).y) > 0.01);
            run(ProfilerRun.Validate);
            MeasureDataPoint target = white(profiler.TargetContext), reference = white(profiler.ReferenceContext);
            Assert.InRange(target.x - reference.x, -0.001, 0.001);
            Assert.InRange(target.y - reference.y, -0.001, 0.001);

            var uniformity = (UniformityWindow)Add(W.UNIFORMITY);
            uniformity.SetCollection(1, 0);
            Read(RunType.UNIFORMITY, MeterCommandTypes.READSINGLE);
            var read = uniformity.UniformityData.UniformityCollections.Where(c => c.Any(p => p.IsSet));
            Assert.Equal(new[] { "1,0" }, read.Select(c => c.Col + "," + c.Row));
        }

        [Fact]
        public void AnOptionFieldShowsThePagesOwnValue()
        {
            ctx.Options.WhiteLevelTarget = 120;
            Assert.Equal(100, ((BaseOptions)ctx.Options).Parent.WhiteLevelTarget);
            var field = (DataFieldWindow)Add(W.DATAFIELD);
            field.FieldChooserProp.SelectedProviderType = DataProviderTypes.OPTION;
            BaseCalDataSource source = field.FieldChooserProp.MyDataSource;
            source.CurrentPropertyName = source.PropertyNames.First(n => n.Key == "WhiteLevelTarget");
            Assert.Equal(120, double.Parse(field.CurrentDataField.ValueAsString));
        }

        [Fact]
        public void AHistoryFieldKeepsItsFieldBeforeTheFirstReading_AndShowsIt()
        {
            DataFieldWindow y = Field(DataProviderTypes.History, "Y"); // the history has no point yet
            Assert.Equal("Y", y.FieldChooserProp.MyDataSource.CurrentPropertyName.Key);
            Read(RunType.HISTORY, MeterCommandTypes.READSINGLE);
            Assert.Equal(ctx.Data.HistoryData.Measurements.Single().Y, double.Parse(y.CurrentDataField.ValueAsString), 3);
        }

        [Fact]
        public void ARecordFieldKeepsItsFieldThroughASaveWithoutRecords_AndShowsIt()
        {
            Assert.Null(app.ActiveCalibrationSession.Display); // no display record yet
            Field(DataProviderTypes.RECORD_DISPLAY, "Display_Name");
            string path = Path.Combine(folder, "record.cwfx");
            app.CurrentWorkflow.SaveToFile(path, WorkflowSaveRestoreTypes.WorkflowOnly);
            app.LoadWorkFlowFromFile(path);
            DataHistoryReportPageBase back = app.CurrentWorkflow.LayoutCategories[0].Layouts[0].History[0];
            app.CurrentWorkflow.RestoreQueue.LoadPageNow(back);
            app.NewDisplaySystem(true, "2", "3", false);
            Assert.Equal(app.ActiveCalibrationSession.Display.Name, back.ChildWindows.OfType<DataFieldWindow>().Single().CurrentDataField.ValueAsString);
        }

        [Fact]
        public void ACustomerFieldSavedAsClientNameShowsTheClientsName()
        {
            DataFieldWindow name = Field(DataProviderTypes.CUSTOMER, "Client_Name"); // as a file saved before the contact records
            app.ActiveCalibrationSession.ClientXML.Name = "Acme Labs";
            app.ActiveCalibrationSession.ClientXML.Email = "lab@acme.test";
            Assert.Equal("Acme Labs", name.CurrentDataField.ValueAsString);
        }

        [Fact]
        public void AMeterFieldFollowsAMeterSwitch()
        {
            DataFieldWindow name = Field(DataProviderTypes.METER, "DisplayName");
            FindMeterAfresh(2); // the colorimeter
            Assert.False(ctx.MeterResponse.Meter.IsSpectrometer);
            Assert.Equal(ctx.MeterResponse.DisplayName, name.CurrentDataField.ValueAsString);
        }

        [Fact]
        public void AMeterFieldOpenedWhileTheMeterIsGoneKeepsItsFieldThroughASave()
        {
            MeterActionAgent.ExecuteMeterCommand(new DecodedAppAction("METER.DisconnectAll", new AppActionContainer(), app, ctx, null));
            Field(DataProviderTypes.METER, "DisplayName");
            string path = Path.Combine(folder, "meter.cwfx");
            app.CurrentWorkflow.SaveToFile(path, WorkflowSaveRestoreTypes.WorkflowOnly);
            app.ShowFindMeter(2);
            app.LoadWorkFlowFromFile(path);
            DataHistoryReportPageBase back = app.CurrentWorkflow.LayoutCategories[0].Layouts[0].History[0];
            app.CurrentWorkflow.RestoreQueue.LoadPageNow(back);
            Assert.Equal(app.TheContextManager.MeterResponse.DisplayName, back.ChildWindows.OfType<DataFieldWindow>().Single().CurrentDataField.ValueAsString);
        }

        [Fact]
        public void ACrossCheckComparesAgainstTheWhiteReadLast()
        {
            var cross = (DeltaE_CrossCheckWindow)Add(W.dE_CrossCheck);
            Add(W.DATAGRID, 5); // reads every point on each reading
            Read(RunType.GRAYSCALE);
            List<MeasureDataPoint> points = cross.CurrentDataset.Measurements.Cast<MeasureDataPoint>().ToList();
            int white = points.Count - 1;
            foreach (int row in new[] { white, white - 1 }) // the white's row and one read before the white
            {
                Assert.Equal(new PointComparision(points[row], points[0], ctx.Options).dE.dE76_Lab, cross.ComparisionArray[row, 0].dE.dE76_Lab, 6);
            }
        }

        [Fact]
        public void ACrossCheckTargetFollowsTheTargetWhite()
        {
            var cross = (DeltaE_CrossCheckWindow)Add(W.dE_CrossCheck);
            var table = ChildWindowViews.CreateView(cross).Controls.OfType<DataGridView>().Single();
            ctx.Options.UseMeasuredWhite = false; // the target white is the reference; the measured black stays in use
            Read(RunType.GRAYSCALE);
            ctx.Options.WhiteLevelTarget = 1;
            List<MeasureDataPoint> points = cross.CurrentDataset.Measurements.Cast<MeasureDataPoint>().ToList();
            Assert.EndsWith($"({new PointComparision(points[1], points[0], ctx.Options).Target_dE.dE76_Lab:0.0})", (string)table.Rows[1].Cells[1].Value);
        }

        [Fact]
        public void AnotherSetsReadingThatLeavesTheWhiteKeepsTheGridAndCrossCheck()
        {
            var grid = (DataGridView)ChildWindowViews.CreateView(Add(W.DATAGRID)); // the grayscale's
            var cross = ChildWindowViews.CreateView(Add(W.dE_CrossCheck, 5)).Controls.OfType<DataGridView>().Single();
            Read(RunType.GRAYSCALE); // its white is the reference
            DataTable table = ((DataView)grid.DataSource).Table;
            DataGridViewColumn column = cross.Columns[1];
            Read(RunType.COLORCHECKER);
            Assert.Same(table, ((DataView)grid.DataSource).Table);
            Assert.Same(column, cross.Columns[1]);
        }

        [Fact]
        public void DeviceSearchWorksWithAMeterProfilerOpen()
        {
            Add(W.METER_PROFILER);
            FindMeterAfresh(1); // the spectrometer
            Assert.True(ctx.MeterResponse.Meter.IsSpectrometer);
            Assert.Same(ctx.MeterResponse, app.TheContextManager.MeterResponse);
        }

        [Fact]
        public void IccCreatorProfileHoldsTheTypedDescription()
        {
            var creator = ((ICC_CreatorWindow)Add(W.ICC_CREATOR)).ICC_VM;
            creator.ProfileDescription = "Bench ICC A";
            using (var done = new ManualResetEvent(false))
            {
                creator.CreateProfile();
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("WORKFLOW.NOACTION", app, null, o => done.Set()));
                Assert.True(done.WaitOne(120000));
            }
            Assert.Contains("Bench ICC A", System.Text.Encoding.ASCII.GetString(app.CurrentIOContext.DisplayResponse.Display.IccProfile));
        }
    }
}
