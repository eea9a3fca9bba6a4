using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // Chooses data of a workflow: one data-history tab (Single), a layout (Layout) or several tabs (Multiple, ticked).
    public class SourceSelector : ShellDialog, ISourceSelector
    {
        private readonly TreeView tree = new TreeView { HideSelection = false };
        private readonly DataSourceMode mode;
        private readonly Workflow workflow;

        public SourceSelector(Workflow parentWorkflow, IContextInfo[] selectedContexts, DataSourceMode selectMode) : base("Select data", 420, 480)
        {
            workflow = parentWorkflow;
            mode = selectMode;
            tree.CheckBoxes = mode == DataSourceMode.Multiple;
            AddBody(tree);
            AddOkCancel();
            var chosen = new HashSet<IContextInfo>(selectedContexts ?? new IContextInfo[0]);
            foreach (LayoutCategory category in workflow.LayoutCategories)
            {
                TreeNode c = tree.Nodes.Add(category.ElementName);
                foreach (Layout layout in category.Layouts)
                {
                    TreeNode l = c.Nodes.Add(layout.ElementName);
                    l.Tag = layout;
                    foreach (DataHistoryReportPageBase history in layout.History)
                    {
                        TreeNode h = l.Nodes.Add(history.ElementName);
                        h.Tag = history;
                        if (history.calContext != null && chosen.Contains(history.calContext))
                        {
                            h.Checked = true;
                            tree.SelectedNode = h;
                        }
                    }
                }
            }
            tree.ExpandAll();
        }

        public Layout SelectedLayout { get; set; }

        public DataHistory SelectedHistory { get; set; }

        public ObservableCollection<ContextWithLocation> SelectedContexts { get; } = new ObservableCollection<ContextWithLocation>();

        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                SelectedContexts.Clear();
                object selected = tree.SelectedNode?.Tag;
                SelectedHistory = selected as DataHistory;
                SelectedLayout = selected as Layout ?? (SelectedHistory?.Parent as Layout);
                IEnumerable<DataHistoryReportPageBase> pages;
                if (mode == DataSourceMode.Multiple)
                    pages = All(tree.Nodes).Where(n => n.Checked).Select(n => n.Tag).OfType<DataHistoryReportPageBase>();
                else if (mode == DataSourceMode.Layout)
                    pages = SelectedLayout?.History ?? Enumerable.Empty<DataHistoryReportPageBase>();
                else
                    pages = SelectedHistory == null ? Enumerable.Empty<DataHistoryReportPageBase>() : new DataHistoryReportPageBase[] { SelectedHistory };
                foreach (CalContext context in pages.Select(p => p.calContext).OfType<CalContext>())
                {
                    SelectedContexts.Add(new ContextWithLocation(context, workflow));
                }
                if (SelectedContexts.Count == 0 && SelectedHistory == null && SelectedLayout == null)
                {
                    MessageBox.Show(this, "Choose the data first.", Text);
                    e.Cancel = true;
                }
            }
            base.OnFormClosing(e);
        }
    }
}
