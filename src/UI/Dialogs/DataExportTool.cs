using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    // The data export tool of a data-history tab: format, delimiter, orientation, headers and run types, then the file.
    public class DataExportTool : ShellDialog, IDataExportTool
    {
        private readonly DataHistory history;
        private readonly DataExportLogic logic;
        private readonly ComboBox format = Combo(typeof(DataExportFormat)), delimiter = Combo(typeof(CSV_DelimeterOptions)), orientation = Combo(typeof(DataOrientations));
        private readonly CheckBox dataHeaders = new CheckBox { Text = "Data headers" }, runTypeHeaders = new CheckBox { Text = "Run type headers" };
        private readonly CheckedListBox runTypes = new CheckedListBox { Height = 120, CheckOnClick = true };

        public DataExportTool(DataHistory dataHistory, CalAppContext context) : base("Export data", 420, 440)
        {
            history = dataHistory;
            logic = new DataExportLogic(dataHistory, context);
            var rows = AddBody(Rows());
            AddRow(rows, "Format", format);
            AddRow(rows, "Delimiter", delimiter);
            AddRow(rows, "Orientation", orientation);
            AddRow(rows, "", dataHeaders);
            AddRow(rows, "", runTypeHeaders);
            AddRow(rows, "Run types", runTypes);
            // The licensed run types.
            foreach (RunType rt in logic.RunTypeProp.SupportedRunTypes.Distinct()) runTypes.Items.Add(rt);
            AddButton("Cancel", DialogResult.Cancel);
            AddButton("Export...", DialogResult.None).Click += (s, e) =>
            {
                if (SaveData(false, string.Empty, string.Empty, string.Empty, null)) { DialogResult = DialogResult.OK; }
            };
            ShowSettings();
        }

        public IDataExportLogic ExportLogic { get { return logic; } }

        private static ComboBox Combo(Type enumType)
        {
            var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (object v in Enum.GetValues(enumType)) box.Items.Add(v);
            return box;
        }

        private void ShowSettings()
        {
            XML_DataExportSettings s = logic.Settings;
            format.SelectedItem = s.CurrentExportFormat;
            delimiter.SelectedItem = s.Delimeter;
            orientation.SelectedItem = s.ExportOrientation;
            dataHeaders.Checked = s.ShowDataHeaders;
            runTypeHeaders.Checked = s.ShowRunTypeHeaders;
            for (int i = 0; i < runTypes.Items.Count; i++) runTypes.SetItemChecked(i, s.SelectedDataTypes.Contains((RunType)runTypes.Items[i]));
        }

        private void TakeSettings()
        {
            XML_DataExportSettings s = logic.Settings;
            s.CurrentExportFormat = (DataExportFormat)format.SelectedItem;
            s.Delimeter = (CSV_DelimeterOptions)delimiter.SelectedItem;
            s.ExportOrientation = (DataOrientations)orientation.SelectedItem;
            s.ShowDataHeaders = dataHeaders.Checked;
            s.ShowRunTypeHeaders = runTypeHeaders.Checked;
            s.SelectedDataTypes = runTypes.CheckedItems.Cast<RunType>().ToArray();
        }

        void IDataExportTool.SaveData(bool unattended, string expopt, string listruntypes, string listfields, List<string> fields)
        {
            SaveData(unattended, expopt, listruntypes, listfields, fields);
        }

        // Saves the export (the DATASET.EXPORT action passes: unattended, file name, folder, fields, user fields).
        // unattended: no file dialog (default name and the data folder's export folder where none is given);
        // fileName/folder: where; fieldList: comma-separated row keys (empty = the unfiltered grid rows);
        // userFields: user fields of the workflow written at the top of the file. True when a file was written.
        public bool SaveData(bool unattended, string fileName, string folder, string fieldList, List<string> userFields)
        {
            if (Visible) TakeSettings();
            string name = string.IsNullOrWhiteSpace(fileName) ? (history.ElementName ?? "Data") + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") : fileName;
            if (string.IsNullOrEmpty(Path.GetExtension(name))) name += logic.Extension;
            string dir = string.IsNullOrWhiteSpace(folder) ? Path.Combine(Bootstrapper.GetSpecialPath(CalMAN_Directories.DOCUMENTS), "Exports") : folder;
            string path = Path.Combine(dir, name);
            if (!unattended)
            {
                using (var dialog = new SaveFileDialog { FileName = name, Filter = "Export|*" + logic.Extension })
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return false;
                    path = dialog.FileName;
                }
            }
            var fields = (fieldList ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).ToList();
            Dictionary<string, string> header = null;
            WorkflowUserFields source = (history.ParentWorkflow as Workflow)?.UserFieldSource;
            if (userFields != null && source != null)
            {
                header = source.UserFields.Where(f => userFields.Contains(f.Key)).ToDictionary(f => f.Key, f => f.Value);
            }
            logic.Export(path, fields, header);
            return true;
        }
    }
}
