using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    // The shell through its own classes: the start opens a workflow, the tree selects a layout, design mode adds a window;
    // actions reach its report and dialogs.
    public class ShellTests : IDisposable
    {
        private readonly HeadlessUI ui = new HeadlessUI(); // put back after the shell
        private readonly string temp = Path.Combine(Path.GetTempPath(), "calman_shell_" + Guid.NewGuid().ToString("N"));
        private MainForm main;

        public ShellTests()
        {
            Directory.CreateDirectory(temp);
            ConfigurationManager.DataFolderOverride = temp;
        }

        public void Dispose()
        {
            main?.Dispose();
            ConfigurationManager.DataFolderOverride = null;
            AppLogger.Logger.LogFolder = null;
            try { Directory.Delete(temp, true); } catch (IOException) { }
            ui.Dispose();
        }

        private static TreeNode NodeOf(TreeView tree, object tag)
        {
            Func<TreeNodeCollection, TreeNode> find = null;
            find = nodes => nodes.Cast<TreeNode>().Select(n => n.Tag == tag ? n : find(n.Nodes)).FirstOrDefault(n => n != null);
            return find(tree.Nodes);
        }

        // As AppActionQueue runs one action: decoded, then given to its agent (here on the shell's thread).
        private void Run(string actionString)
        {
            var action = new DecodedAppAction(actionString, new AppActionContainer(), main.AppContext, main.AppContext.CurrentIOContext, null);
            switch (action.Agent)
            {
                case ActionAgents.WORKFLOW: WorkflowActionAgent.ExecuteWorkflowCommand(action); break;
                case ActionAgents.OPTIONS: OptionsActionAgent.ExecuteOptionsCommand(action); break;
                case ActionAgents.DISPLAYACTION: Assert.True(DisplayActionAgent.ExecuteDisplayCommand(action)); break;
                case ActionAgents.METER: MeterActionAgent.ExecuteMeterCommand(action); break;
                case ActionAgents.DATASET: DatasetActionAgent.ExecuteDataSetCommand(action); break;
            }
        }

        // Confirms the next shell dialog shown, after fill when it is a T.
        private static void ConfirmNext<T>(Action<T> fill) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.OfType<ShellDialog>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Dispose();
                if (form is T dialog) fill(dialog);
                form.DialogResult = DialogResult.OK;
            };
            timer.Start();
        }

        [Fact]
        public void StartOpensWorkflowAndTreeSelectsLayout()
        {
            main = Program.CreateShell(new string[0]);
            main.Show();
            Workflow blank = main.CurrentWorkflow;
            Assert.NotNull(blank);
            Assert.Same(main, UI_Provider.Provider);
            Assert.Single(blank.LayoutCategories);
            Assert.NotNull(main.Page.Page);
            Assert.Same(blank.LayoutCategories[0].Layouts[0].SelectedHistory, main.Page.Page);
            // The standard buttons are captioned by their localized tool tips, not their action strings.
            Assert.Contains(main.Toolbar.Controls.OfType<Button>(), b => b.Text == Localizer.LOC("BUTTON_READ_SERIES"));

            // A second layout, chosen in the tree, becomes the workflow's selected layout and its page is shown.
            LayoutCategory category = blank.LayoutCategories[0];
            Layout second = category.AddNewLayout();
            main.BuildTree();
            TreeNode node = NodeOf(main.WorkflowTree, second);
            Assert.NotNull(node);
            main.WorkflowTree.SelectedNode = node;
            Assert.Same(second, blank.SelectedCategory.SelectedLayout);
            Assert.Same(second.SelectedHistory, main.Page.Page);

            // Saved and named on the command line, the workflow is opened from the file.
            string file = Path.Combine(temp, "saved.cwfx");
            blank.SaveToFile(file, WorkflowSaveRestoreTypes.WorkflowOnly);
            main.Dispose();
            main = Program.CreateShell(new[] { file });
            Assert.Equal(Path.GetFullPath(file), main.CurrentWorkflow.SavedFile.FullName);
            Assert.Equal(2, main.CurrentWorkflow.LayoutCategories[0].Layouts.Count);
            Assert.Equal(2, NodeOf(main.WorkflowTree, main.CurrentWorkflow.LayoutCategories[0]).Nodes.Count);
        }

        [Fact]
        public void DesignModeAddPutsChildWindowOnPageAndRemoveTakesItOff()
        {
            main = Program.CreateShell(new string[0]);
            DataHistoryReportPageBase page = main.Page.Page;
            int before = page.ChildWindows.Count;

            ChildWindow label = main.AddChildWindow(ChildWindowTypes.LABEL, new Point(40, 60));
            ChildWindow chart = main.AddChildWindow(ChildWindowTypes.GRAYSCALE, new Point(400, 60));

            Assert.True(main.IsDesignMode);
            Assert.True(main.CurrentWorkflow.DesignMode.EffectiveCheck);
            Assert.Equal(before + 2, page.ChildWindows.Count);
            ChildWindowHost labelHost = main.Page.FindHost(label);
            Assert.Equal(new Point(40, 60), labelHost.Location);
            Assert.IsType<Label>(labelHost.View);
            Assert.IsType<ChartPlotView>(main.Page.FindHost(chart).View);
            // The last added is on top.
            Assert.Equal(0, main.Page.Controls.GetChildIndex(main.Page.FindHost(chart)));

            Assert.True(main.Page.RemoveChildWindow(label));
            Assert.DoesNotContain(label, page.ChildWindows);
            Assert.Null(main.Page.FindHost(label));

            // Saved outside design mode, its windows come back locked; the workflow's lock, opened in the settings grid
            // (advanced), unlocks every window: the loaded chart can be removed.
            main.IsDesignMode = false;
            string file = Path.Combine(temp, "locked.cwfx");
            main.CurrentWorkflow.SaveToFile(file, WorkflowSaveRestoreTypes.WorkflowOnly);
            main.Dispose();
            main = Program.CreateShell(new[] { file });
            main.IsDesignMode = true;
            ChildWindow loaded = main.Page.Page.ChildWindows.Single(w => w.ItemType == ChildWindowTypes.GRAYSCALE);
            Assert.False(main.Page.RemoveChildWindow(loaded));
            LockPositionProperty locker = main.CurrentWorkflow.LockPosProp;
            TypeDescriptor.GetProperties(main.CurrentWorkflow)["LockPosProp"].Converter.GetProperties(locker)["IsLocked"].SetValue(locker, false);
            Assert.True(main.Page.RemoveChildWindow(loaded));
        }
        [Fact]
        public void ReportPdfShowsThePageWithItsChildWindows()
        {
            main = Program.CreateShell(new string[0]);
            main.Show();
            main.AddChildWindow(ChildWindowTypes.DATAGRID, new Point(40, 60));
            Run("WORKFLOW.EXPORT_PRESET_REPORT(SaveToPDF, " + temp + ", page, true)");

            byte[] pdf = File.ReadAllBytes(Path.Combine(temp, "page.pdf"));
            string text = Encoding.ASCII.GetString(pdf);
            int start = text.IndexOf("stream\n", text.IndexOf("/DCTDecode")) + 7;
            using (var image = new Bitmap(new MemoryStream(pdf, start, text.IndexOf("\nendstream", start) - start)))
            {
                Assert.Equal(main.Page.Size, image.Size);
                // Inside the data grid window its (light) cells, not the page's dark background.
                Color inside = image.GetPixel(40 + ChildWindowHost.DefaultWidth / 2, 60 + ChildWindowHost.DefaultHeight / 2);
                Assert.True(inside.GetBrightness() > 0.5, inside.ToString());
                Assert.True(image.GetPixel(10, 10).GetBrightness() < 0.3);
            }
        }

        [Fact]
        public void ReportPdfDrawsTheCieBackgroundOfAPageNotShown()
        {
            // A loaded report of two pages, each with a CIE chart; in report mode the first is shown, the second loads for the PDF.
            main = Program.CreateShell(new string[0]);
            main.Show();
            Report pages = main.AppContext.CurrentReport.ReportPages;
            var chart = new ChildWindowSaved { ItemType = ChildWindowTypes.GAMUT_CIE, Left = 10, Top = 10, Width = 300, Height = 300 };
            pages.History[0].AddNewChart(chart, false);
            pages.AddNewReportPage().AddNewChart(chart, false);
            string file = Path.Combine(temp, "two.rpt");
            main.AppContext.CurrentReport.SaveToFile(file, WorkflowSaveRestoreTypes.WorkflowOnly);
            Run("WORKFLOW.Load_Report(" + file + ")");
            main.AppContext.CurrentWindowMode = WindowDisplayModes.Report;
            Run("WORKFLOW.EXPORT_PRESET_REPORT(SaveToPDF, " + temp + ", report, true)");

            byte[] pdf = File.ReadAllBytes(Path.Combine(temp, "report.pdf"));
            string text = Encoding.ASCII.GetString(pdf);
            int start = text.IndexOf("stream\n", text.IndexOf("/DCTDecode", text.IndexOf("/DCTDecode") + 1)) + 7;
            using (var image = new Bitmap(new MemoryStream(pdf, start, text.IndexOf("\nendstream", start) - start)))
            {
                // The second page's chart has its coloured background (the chart alone has grey grid and a white point).
                int coloured = Enumerable.Range(0, 75 * 75).Count(i => image.GetPixel(10 + i % 75 * 4, 10 + i / 75 * 4).GetSaturation() > 0.5);
                Assert.True(coloured > 500, coloured.ToString());
            }
        }

        [Fact]
        public void ReportPageWindowShowsTheGeneratedReportsReading()
        {
            // A data field added to the report page in report mode, its visibility statement the default one.
            main = Program.CreateShell(new string[0]);
            main.AppContext.CurrentWindowMode = WindowDisplayModes.Report;
            ChildWindow field = main.AddChildWindow(ChildWindowTypes.DATAFIELD, new Point(40, 60));
            Run("WORKFLOW.TOGGLE_DESIGN_MODE");

            Run("METER.READSINGLEGRAYSCALE(100)");
            Run("WORKFLOW.GENERATE_REPORT");
            Assert.True(field.VisibilityProp.Statement.IsTrue, field.VisibilityProp.Statement.ToString());
            Assert.False(string.IsNullOrEmpty(((DataFieldWindow)field).FieldChooserProp.MyDataSource.PropertyValue?.ValueAsString));
        }

        // A meter field that has the focus, the meter disconnected: the box follows its value (a read-only box takes no typing).
        [Fact]
        public void AFocusedReadOnlyFieldShowsItsNewValue()
        {
            main = Program.CreateShell(new string[0]);
            main.Show();
            var field = (DataFieldWindow)main.AddChildWindow(ChildWindowTypes.DATAFIELD, new Point(40, 60));
            field.FieldChooserProp.SelectedProviderType = DataProviderTypes.METER;
            field.FieldChooserProp.MyDataSource.CurrentPropertyName = field.FieldChooserProp.MyDataSource.PropertyNames.First(n => n.Key == "DisplayName");
            var box = (TextBox)main.Page.FindHost(field).View;
            Application.DoEvents();
            Assert.True(box.Focus());
            Assert.False(string.IsNullOrEmpty(box.Text));
            Run("METER.DisconnectAll");
            Application.DoEvents();
            Assert.True(box.Focused);
            Assert.Equal("", box.Text);
        }

        [Fact]
        public void LeavingAnUneditedFieldKeepsTheRecord()
        {
            main = Program.CreateShell(new string[0]);
            main.Show();
            Func<int, TextBox> box = y =>
            {
                var field = (DataFieldWindow)main.AddChildWindow(ChildWindowTypes.DATAFIELD, new Point(40, y));
                field.FieldChooserProp.SelectedProviderType = DataProviderTypes.CUSTOMER;
                field.FieldChooserProp.MyDataSource.CurrentPropertyName = field.FieldChooserProp.MyDataSource.PropertyNames.First(n => n.Key == "Client_Email");
                return (TextBox)main.Page.FindHost(field).View;
            };
            TextBox email = box(60), other = box(140);
            Application.DoEvents();
            Assert.True(email.Focus());
            main.AppContext.ActiveCalibrationSession.ClientXML.Email = "lab@acme.test"; // picked while the box has the focus
            Application.DoEvents();
            Assert.True(other.Focus());
            Application.DoEvents();
            Assert.Equal("lab@acme.test", main.AppContext.ActiveCalibrationSession.Client.Email);
        }

        [Fact]
        public void EditTargetsMakesTheConfirmedGamutThePageTarget()
        {
            main = Program.CreateShell(new string[0]);
            CalContext context = main.AppContext.CurrentIOContext;
            ConfirmNext<GamutTargetEditorDialog>(dialog =>
            {
                dialog.Buttons.Controls.OfType<Button>().First(b => b.Text == "New").PerformClick();
                // Name, then x and y of white, red, green, blue: red x typed.
                dialog.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<TextBox>().ElementAt(3).Text = "0.6800";
            });
            Run("OPTIONS.EditTargets");
            CalGamut target = context.Options.GamutCoordinates;
            Assert.StartsWith("Custom", target.GamutName);
            Assert.Equal(0.68, target.Red.x, 6);
        }

        [Fact]
        public void WallDialogColumnsAndRowsReachTheDisplayAndUniformity()
        {
            main = Program.CreateShell(new string[0]);
            CalContext context = main.AppContext.CurrentIOContext;
            ConfirmNext<WallConfigWindow>(dialog =>
            {
                NumericUpDown[] counts = dialog.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<NumericUpDown>().ToArray();
                counts[0].Value = 3;
                counts[1].Value = 2;
            });
            Run("DISPLAYACTION.SetupVideoWall");
            Assert.Equal(3, context.DisplayResponse.WallCols);
            Assert.Equal(2, context.DisplayResponse.WallRows);
            Assert.Equal(Enumerable.Range(0, 6), context.DisplayResponse.WallSegments.Select(seg => seg.MonitorID.Value));
            Run("OPTIONS.SetUniformityFromDisplayWay");
            Assert.Equal(3, context.Options.UniformityColumns);
            Assert.Equal(2, context.Options.UniformityRows);
            context.DisplayResponse.Display.SetWall(1, 1); // the simulated display is the other tests' too
        }

        [Fact]
        public void CubeVolumeXyzExportWritesItsSixFieldsInOrder()
        {
            // Unlicensed, the export's run type stays grayscale: its fields are checked, not the cube's values.
            main = Program.CreateShell(new string[0]);
            string csv = Path.Combine(temp, "cube.csv");
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form save = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f != main);
                if (save == null) return;
                timer.Dispose();
                Func<Control, IEnumerable<Control>> all = null;
                all = c => c.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(all(child)));
                all(save).OfType<ComboBox>().First(box => box.Text.EndsWith(".csv")).Text = csv;
                ((Button)save.AcceptButton).PerformClick();
            };
            timer.Start();
            Run("DATASET.EXPORT_CubeVol_XYZ");
            Assert.Equal(new[] { "RedIndex", "GreenIndex", "BlueIndex", "Xn", "Yn", "Zn" }, File.ReadAllLines(csv).Skip(1).Select(l => l.Split(',')[0]));
        }
    }
}
