using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    // The shell through its own classes: the start opens a workflow, the tree selects a layout, design mode adds a window.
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
    }
}
