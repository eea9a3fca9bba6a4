using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Edits a workflow's report sources: add, remove, rename, choose each one's data and import it.
    public class ReportSourcesEditor : ShellDialog, IReportSourcesEditor
    {
        private readonly ListBox list = new ListBox();
        private readonly TextBox title = new TextBox();

        public ReportSourcesEditor(ReportSourcesManager manager) : base("Report sources", 520, 360)
        {
            SourcesManager = manager;
            var split = AddBody(new SplitContainer());
            split.Panel1.Controls.Add(list);
            list.Dock = DockStyle.Fill;
            var rows = Rows();
            rows.Dock = DockStyle.Fill;
            split.Panel2.Controls.Add(rows);
            AddRow(rows, "Title", title).Leave += (s, e) => { if (Selected != null) { Selected.TitleProp.Title = title.Text; Reload(); } };
            AddRow(rows, "Data", new Button { Text = "Choose data...", AutoSize = true }).Click += (s, e) => { Selected?.DataSourceProp.PromptNewContext(); Reload(); };
            AddRow(rows, "", new Button { Text = "Import data", AutoSize = true }).Click += (s, e) => Selected?.ImportData();
            AddButton("Close", DialogResult.OK).Click += (s, e) => { if (Selected != null) { Selected.TitleProp.Title = title.Text; } };
            AddButton("Remove", DialogResult.None).Click += (s, e) => { if (Selected != null) { SourcesManager.RemoveSource(Selected); Reload(); } };
            AddButton("Add", DialogResult.None).Click += (s, e) => { SourcesManager.AddNewSource(); Reload(); };
            list.SelectedIndexChanged += (s, e) => title.Text = Selected?.TitleProp.Title ?? string.Empty;
            Reload();
        }

        public ReportSourcesManager SourcesManager { get; private set; }

        private ReportSource Selected
        {
            get { return list.SelectedItem as ReportSource; }
        }

        private void Reload()
        {
            object keep = list.SelectedItem;
            list.Items.Clear();
            foreach (ReportSource source in SourcesManager.AvailableReportSources)
            {
                list.Items.Add(source);
            }
            list.SelectedItem = keep != null && list.Items.Contains(keep) ? keep : (list.Items.Count > 0 ? list.Items[0] : null);
        }
    }
}
