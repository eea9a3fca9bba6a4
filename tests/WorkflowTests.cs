using System;
using System.IO;
using System.Linq;
using System.Xml;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN.Stubs;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    public class WorkflowTests : IDisposable
    {
        private readonly HeadlessUI _UI = new HeadlessUI();
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "CalMAN_WorkflowTests_" + Guid.NewGuid().ToString("N"));
        private readonly CalAppContext _App;

        public WorkflowTests()
        {
            Directory.CreateDirectory(_Folder);
            var config = new ConfigurationManager(_Folder, AppDomain.CurrentDomain.BaseDirectory);
            _App = new CalAppContext(new Bootstrapper(config), new ContextManager(), new LicenseServerStandIn());
        }

        public void Dispose()
        {
            try { Directory.Delete(_Folder, true); } catch (IOException) { }
            _UI.Dispose();
        }

        [Fact]
        public void WorkflowSurvivesSaveAndRestoreThroughItsFile()
        {
            string path = Path.Combine(_Folder, "Two categories.xml");
            using (var workflow = new Workflow(_App))
            {
                Assert.Single(workflow.LayoutCategories);
                var blank = (DataHistory)workflow.LayoutCategories[0].Layouts[0].History[0];
                workflow.RestoreQueue.LoadPageNow(blank);
                Assert.Equal("METER.READALL", blank.Button3.ButtonProps.PreLogicAction);

                LayoutCategory second = workflow.AddNewCategory();
                second.TitleProp.Title = "Checks";
                second.AddNewLayout().TitleProp.Title = "Second layout";
                // The first layout of "Checks" is hidden; navigation passes over it
                workflow.LayoutCategories[0].Layouts[0].VisibilityProp.Statement = new ConstantLogicComponent(true);
                second.Layouts[0].VisibilityProp.Statement = new ConstantLogicComponent(false);
                second.Layouts[1].VisibilityProp.Statement = new ConstantLogicComponent(true);
                blank.AddNewChart(new ChildWindowSaved { ItemType = ChildWindowTypes.GRAYSCALE, Left = 40, Top = 30, Width = 400, Height = 250 }, false);
                var button = new ChildWindowSaved { ItemType = ChildWindowTypes.ACTIONBUTTON, Left = 500, Top = 10, Width = 90, Height = 40 };
                button.Properties.Add(new ChildWindowSavedProperty(ButtonProperty.ACTION_KEY, "WORKFLOW.NEXT"));
                blank.AddNewChart(button, false);
                blank.Button9.ButtonProps.PreLogicAction = "METER.READSINGLE";
                workflow.UserFieldSource.TrySetField(WorkflowUserFields.WarmUpTimeKey, "12.5");
                workflow.SaveToFile(path, WorkflowSaveRestoreTypes.WorkflowOnly);
            }

            var file = new XmlDocument();
            file.Load(path);
            Assert.Equal("Workflow", file.DocumentElement.Name);
            using (var restored = Workflow.LoadFromFile(path, _App, WorkflowSaveRestoreTypes.WorkflowOnly, null, null))
            {
                Assert.Equal(2, restored.LayoutCategories.Count);
                Assert.Equal("Checks", restored.LayoutCategories[1].TitleProp.Title);
                Assert.Equal(new[] { 1, 2 }, restored.LayoutCategories.Select(c => c.Layouts.Count));
                Assert.Same(restored.LayoutCategories[1].Layouts[1], restored.FindNamedLayout("checks", "SECOND LAYOUT"));
                Layout first = restored.LayoutCategories[0].Layouts[0], last = restored.LayoutCategories[1].Layouts[1];
                Assert.Same(last, restored.GetNextLayout(first));
                Assert.Same(first, restored.GetPreviousLayout(last));
                Assert.Null(restored.GetPreviousLayout(first));
                Assert.Null(restored.GetNextLayout(last));
                Assert.Equal("12.5", restored.UserFieldSource.UserFields.First(f => f.Key == WorkflowUserFields.WarmUpTimeKey).Value);

                var history = (DataHistory)restored.LayoutCategories[0].Layouts[0].History[0];
                Assert.Equal(2, history.ItemsToRestoreCount);
                restored.RestoreQueue.LoadPageNow(history);
                Assert.Equal(0, history.ItemsToRestoreCount);
                ChildWindow chart = history.ChildWindows.Single(w => w.ItemType == ChildWindowTypes.GRAYSCALE);
                Assert.Equal(40, chart.BaseProps.Left);
                Assert.Equal(250, chart.BaseProps.ChildHeight);
                var restoredButton = (ActionButtonWindow)history.ChildWindows.Single(w => w.ItemType == ChildWindowTypes.ACTIONBUTTON);
                Assert.Equal("WORKFLOW.NEXT", restoredButton.ButtonProps.PreLogicAction);
                Assert.Equal("METER.READSINGLE", history.Button9.ButtonProps.PreLogicAction);
                Assert.Equal("WORKFLOW.NEXT", history.Button10.ButtonProps.PreLogicAction);

                WorkflowContextIndex index;
                Assert.True(restored.TryFindIndex(restored.LayoutCategories[1].Layouts[1].History[0].calContext, out index));
                Assert.Equal("CONTEXT[1][1][0]", index.ToString());
                CalContext found;
                Assert.True(restored.TryFindContext(index, out found));
                Assert.Same(restored.LayoutCategories[1].Layouts[1].History[0].calContext, found);
            }
        }

        [Fact]
        public void PassFailStatementComparesFieldsWithMargin()
        {
            using (var workflow = new Workflow(_App))
            {
                var history = workflow.LayoutCategories[0].Layouts[0].History[0];
                var context = new ChildWindowBaseVM(_App, workflow, history);
                PassFailDataFieldEvaluator Compare(string left, string right, double margin, bool percent, ComparisonOperators op = ComparisonOperators.Equal)
                {
                    var evaluator = new PassFailDataFieldEvaluator(_App, workflow, history, null)
                    {
                        EvalType = op, Margin = margin, MarginIsPercentage = percent
                    };
                    CalBinding.BindingOperations.ClearBinding(evaluator, PassFailDataFieldEvaluator.LeftSourceValueProperty);
                    CalBinding.BindingOperations.ClearBinding(evaluator, PassFailDataFieldEvaluator.RightSourceValueProperty);
                    evaluator.LeftSourceValue = left;
                    evaluator.RightSourceValue = right;
                    return evaluator;
                }

                Assert.True(Compare("101.5", "100", 2, false).IsTrue);
                Assert.False(Compare("103", "100", 2, false).IsTrue);
                Assert.True(Compare("104", "100", 0.05, true).IsTrue);
                Assert.False(Compare("100", "100", 0, false, ComparisonOperators.NotEqual).IsTrue);

                var inMargin = Compare("101.5", "100", 2, false);
                var outOfMargin = Compare("103", "100", 2, false);
                var statement = new LogicComparision(context, inMargin, LogicalOperators.And, outOfMargin);
                Assert.False(statement.IsTrue);
                statement.Operator = LogicalOperators.Or;
                Assert.True(statement.IsTrue);
                outOfMargin.Margin = 5;
                statement.Operator = LogicalOperators.And;
                Assert.True(statement.IsTrue);

                var orConstant = new LogicComparision(context, new ConstantLogicComponent(false), LogicalOperators.Or, new ConstantLogicComponent(true));
                ILogicComponent rebuilt = LogicHelper.BuildLogicComponent(orConstant.GetSavedPropertyNode(), context);
                Assert.IsType<LogicComparision>(rebuilt);
                Assert.True(rebuilt.IsTrue);
                Assert.Equal(LogicalOperators.Or, ((LogicComparision)rebuilt).Operator);
                statement.Dispose();
            }
        }
    }
}
