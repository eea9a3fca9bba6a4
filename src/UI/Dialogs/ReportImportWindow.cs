using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Picks one of the reports found in a file to import.
    public class ReportImportWindow : ShellDialog, IReportImportWindow
    {
        private readonly ListBox list = new ListBox();
        private List<XML_Layout> reports = new List<XML_Layout>();

        public ReportImportWindow() : base("Import report", 380, 320)
        {
            AddBody(list);
            list.Format += (s, e) => e.Value = TitleOf(e.ListItem as XML_Layout) ?? e.Value;
            AddOkCancel();
        }

        // The layout's title: its attribute, else its saved title property.
        private static string TitleOf(XML_Layout layout)
        {
            return layout?.Title ?? layout?.Properties?.FirstOrDefault(p => p.Name == TitleProperty.TitleProp_Key)?.Value;
        }

        public List<XML_Layout> Reports
        {
            get { return reports; }
            set
            {
                reports = value ?? new List<XML_Layout>();
                list.Items.Clear();
                foreach (XML_Layout report in reports) list.Items.Add(report);
                if (list.Items.Count > 0) list.SelectedIndex = 0;
            }
        }

        public XML_Layout SelectedReport
        {
            get { return list.SelectedItem as XML_Layout; }
            set { list.SelectedItem = value; }
        }

        public bool ImportReport
        {
            get { return DialogResult == DialogResult.OK && SelectedReport != null; }
        }
    }
}
