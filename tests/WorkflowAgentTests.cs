using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN_Workflow;
using CalMAN_Workflow.SkyExport;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using Xunit;

namespace CalMAN.Tests
{
    // WORKFLOW and APPLICATION_SHELL actions run through the action queue on a workflow with the simulated hardware.
    public class WorkflowAgentTests : IDisposable
    {
        readonly HeadlessUI ui = new HeadlessUI();
        readonly string folder = Path.Combine(Path.GetTempPath(), "WfAgent_" + Guid.NewGuid().ToString("N"));
        readonly ContextManager manager = new ContextManager();
        readonly CalAppContext app;

        public WorkflowAgentTests()
        {
            app = TestApp.Start(folder, manager);
            app.NewWorkflow();
        }

        public void Dispose()
        {
            app.CurrentWorkflow.Dispose();
            try { Directory.Delete(folder, true); } catch (IOException) { }
            ui.Dispose();
        }

        void Run(string action)
        {
            using (var done = new ManualResetEvent(false))
            {
                AppActions.PerfomButtonAction(action, new AppActionContainer(), app, app.CurrentIOContext, null);
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("WORKFLOW.NOACTION", app, null, o => done.Set()));
                Assert.True(done.WaitOne(60000), action);
            }
        }

        string Field(string key)
        {
            return app.CurrentWorkflow.UserFieldSource.UserFields.First(f => f.Key == key).Value;
        }

        [Fact]
        public void NavigationPassesHiddenLayoutsOnly_AndUserFieldsAreSetFromActionsCsvAndCalculation()
        {
            LayoutCategory category = app.CurrentWorkflow.LayoutCategories[0];
            Layout first = category.Layouts[0], second = category.AddNewLayout(), third = category.AddNewLayout();
            // A layout's own default statement compares the grayscale RGB triplet with itself: shown.
            ILogicComponent statement = second.VisibilityProp.Statement;
            Assert.Equal("(Grayscale.RGB_Triplet = Grayscale.RGB_Triplet)", statement.ToString());
            Assert.True(statement.IsDefault && statement.IsTrue);
            Run("WORKFLOW.NEXT");
            Assert.Same(second, category.SelectedLayout);
            second.VisibilityProp.Statement = new ConstantLogicComponent(false);
            Run("WORKFLOW.PREVIOUS");
            Assert.Same(first, category.SelectedLayout);
            Run("WORKFLOW.NEXT");
            Assert.Same(third, category.SelectedLayout);

            var fields = app.CurrentWorkflow.UserFieldSource.UserFields;
            fields.Add(new StringUserField("WF_File") { Value = "wfA" });
            fields.Add(new StringUserField("Name"));
            fields.Add(new NumericUserField("Num"));
            Run("WORKFLOW.SetUserField(Name, Bob);WORKFLOW.AppendUserField(Name, _x)");
            Assert.Equal("Bob_x", Field("Name"));
            // The row whose WF_File column holds the value of USER.WF_File fills the fields (an absolute path of this system).
            string csv = Path.Combine(folder, "fields.csv");
            File.WriteAllText(csv, "WF_File,Name,Num\nwfB,no,1\nwfA,FromCsv,12.5\n");
            Run("WORKFLOW.SET_USERFIELDS_CSV(USER.WF_File, " + csv + ", COMMA)");
            Assert.Equal("FromCsv", Field("Name"));
            Run("APPLICATION_SHELL.Calculate(Num, {0}*2+1, USER.Num)");
            Assert.Equal(26, double.Parse(Field("Num")));
        }

        [Fact]
        public void DolbyUpdateAndSkyCdfHoldTheMeasuredGamut()
        {
            manager.GetMetersSerial(0, 0);
            string cdf = Path.Combine(folder, "sky.cdf"), dolby = Path.Combine(Path.GetTempPath(), ReadWriteDolbyUpdate.FileName);
            EventHandler<ShellDialogRequestEventArgs> save = (o, e) => { e.Handled = e.Accepted = true; e.Result = cdf; };
            app.ShellDialogRequest += save;
            try
            {
                Run("METER.READGAMUT;METER.READ_DOLBY_UPDATE(true,true);WORKFLOW.EXPORT_SKY_CDF");
                var gamut = app.CurrentIOContext.Data.GamutData.Measurements.Where(p => p.IsSet).ToList();
                Assert.Equal(8, gamut.Count);
                // Dolby: white, primaries, secondaries and black at full level, as the gamut series read them.
                string[][] rows = File.ReadAllLines(dolby).Skip(1).Select(l => l.Split(',')).ToArray();
                Assert.Equal(gamut.Select(p => p.Label + "," + p.RGB_Triplet.Replace(", ", ",")), rows.Select(r => string.Join(",", r.Take(4))));
                Func<string, double> num = v => double.Parse(v, CultureInfo.InvariantCulture);
                Assert.All(gamut.Zip(rows, (p, r) => Math.Abs(p.Y - num(r[5])) + Math.Abs(p.x - num(r[7]))), d => Assert.InRange(d, 0, 1e-4));
                // Sky CDF: one step, the page with the measurements, holding them.
                using (var zip = new ZipArchive(File.OpenRead(cdf)))
                {
                    var steps = (SkyCalibrationStepXML[])new XmlSerializer(typeof(SkyCalibrationStepXML[])).Deserialize(zip.Entries.Single().Open());
                    SkyCalibrationStepXML step = steps.Single();
                    Assert.Equal(gamut.Select(p => p.Label + p.X + p.y), step.Points.Select(p => p.Name + p.X + p.y));
                }
            }
            finally
            {
                app.ShellDialogRequest -= save;
                File.Delete(dolby);
            }
        }

        [Fact]
        public void OpenedWorkflowRunsTheEnterActionsOfItsFirstPageOnce_InOrder()
        {
            // Entered while the workflow loads, they wait until it has opened; the second layout's page is not entered.
            app.CurrentWorkflow.UserFieldSource.UserFields.Add(new StringUserField("Name"));
            LayoutCategory category = app.CurrentWorkflow.LayoutCategories[0];
            Layout first = category.Layouts[0];
            first.PreActionProp.LogicActionString = "WORKFLOW.AppendUserField(Name, a)";
            first.History[0].PreActionProp.LogicActionString = "WORKFLOW.AppendUserField(Name, h)";
            category.AddNewLayout().History[0].PreActionProp.LogicActionString = "WORKFLOW.AppendUserField(Name, b)";
            string path = Path.Combine(folder, "enter.cwfx");
            app.CurrentWorkflow.SaveToFile(path, WorkflowSaveRestoreTypes.WorkflowOnly);
            app.LoadWorkFlowFromFile(path);
            Run("WORKFLOW.NOACTION");
            Assert.Equal("ah", Field("Name"));
            Assert.Null(AppActions.DeferredActions);
        }

        [Fact]
        public void JsonExportWritesEachContextAsItsDataPointsWithoutSharedHardwareOrRepeatedViews()
        {
            Assert.NotNull(app.CurrentIOContext.DisplayResponse);
            string path = Path.Combine(folder, "export");
            Run("WORKFLOW.EXPORT_JSON(" + path + ")");
            var file = new FileInfo(path + ".json");
            Assert.InRange(file.Length, 1000, 4000000);
            JObject json = JObject.Parse(File.ReadAllText(file.FullName));
            JToken context = json["Workflow"]["LayoutCategories"][0]["Layouts"][0]["History"][0]["calContext"];
            JToken grayscale = context["Data"]["GrayScaleData"];
            Assert.Equal(app.CurrentIOContext.Data.GrayScaleData.Measurements.Count, grayscale["Measurements"].Count());
            Assert.Equal("0, 0, 0", (string)grayscale["Measurements"][0]["RGB_Triplet"]);
            Assert.All(new[] { "DisplayResponse", "DisplayData", "MeterData", "SourceData" }, k => Assert.Null(context[k]));
            Assert.Null(context["Data"]["DataSets"]);
            Assert.Null(grayscale["FilteredPoints"]);
        }

        [Fact]
        public void ExportedTargetsBringBackTheOptionsGamma()
        {
            string file = Path.Combine(folder, "targets.ctfx");
            app.ShellDialogRequest += (s, e) => { e.Result = file; e.Handled = e.Accepted = true; }; // the file the user picks
            Run("OPTIONS.SetProperty(Gamma,2.4);OPTIONS.ExportTargets;OPTIONS.SetProperty(Gamma,2.2);OPTIONS.ImportTargets");
            Assert.Equal(2.4, app.CurrentIOContext.Options.Gamma, 9);
        }

        [Fact]
        public void ClearDataClearsAReopenedCalibration_AndTheOverwriteAfterWritesANewFile()
        {
            var grays = app.CurrentIOContext.Data.GrayScaleData;
            grays.SetMeasurement(grays.Measurements.Last().PatternIndex, new MeterReading(95, 100, 108));
            Run("WORKFLOW.SAVE_DATA(run3, " + folder + ", false)");
            string saved = app.ActiveCalibrationSession.CalibrationFileNameFullPath, text = File.ReadAllText(saved);
            app.LoadWorkFlowFromFile(saved);
            Run("WORKFLOW.CLEAR_DATA;WORKFLOW.SAVE_DATA_OVERWRITE_NOPROMPT");
            var context = (CalContext)app.CurrentWorkflow.LayoutCategories[0].Layouts[0].History[0].calContext;
            Assert.DoesNotContain(context.Data.GrayScaleData.Measurements, p => p.IsSet);
            Assert.Equal(text, File.ReadAllText(saved));
            Assert.NotEqual(saved, app.ActiveCalibrationSession.CalibrationFileNameFullPath);
        }

        [Fact]
        public void LoadReportOpensAReportNamedInTheDocumentsFolder()
        {
            var before = app.CurrentReport;
            before.SaveToFile(Path.Combine(Bootstrapper.GetSpecialPath(CalMAN_Directories.DOCUMENTS), "pick.rpt"), WorkflowSaveRestoreTypes.WorkflowOnly);
            Run(@"WORKFLOW.Load_Report(%DOCUMENTS%\pick.rpt)");
            Assert.NotSame(before, app.CurrentReport);
        }
    }
}
