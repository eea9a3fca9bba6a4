using System;
using System.IO;
using System.Linq;
using System.Threading;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN_Workflow;
using Newtonsoft.Json.Linq;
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
    }
}
