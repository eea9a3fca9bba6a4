using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Cal.CalIO;
using CalAppPlatform;
using Newtonsoft.Json;

namespace CalMAN_Workflow
{
    // The data export of a data-history tab: the tab's data as the data grid's pivot table (one row per field, one column
    // per measurement), for each chosen run type, written as CSV, XML or JSON with the export settings.
    public class DataExportLogic : IDataExportLogic, IRunTypeProvider
    {
        // The pivot column the data grid windows use (DatagridColumns.Label).
        public const string PivotColumn = "Label";

        private readonly DataHistory history;

        public DataExportLogic(DataHistory dataHistory, CalAppContext appContext)
        {
            history = dataHistory;
            RunTypeProp = new RunTypeProperty(Enum.GetValues(typeof(RunType)).Cast<RunType>().Distinct().ToArray(), appContext);
            RunTypeProp.CurrentRunType = history.RunTypeProp.CurrentRunType;
            DataGridProp = new DataGridProperty(this, new ChildWindowBaseVM(appContext, dataHistory), null, PivotColumn);
        }

        public RunTypeProperty RunTypeProp { get; private set; }

        public DataGridProperty DataGridProp { get; private set; }

        public XML_DataExportSettings Settings { get; private set; } = new XML_DataExportSettings();

        public void RestoreSettings(XML_DataExportSettings settings)
        {
            Settings = settings ?? new XML_DataExportSettings();
            // one run type: the grid shows it, so rows filtered and ordered after this are that run type's
            if (Settings.SelectedDataTypes?.Length == 1) RunTypeProp.CurrentRunType = Settings.SelectedDataTypes[0];
        }

        public string Delimiter
        {
            get
            {
                switch (Settings.Delimeter)
                {
                    case CSV_DelimeterOptions.Tab: return "\t";
                    case CSV_DelimeterOptions.SemiColon: return ";";
                    case CSV_DelimeterOptions.Other: return string.IsNullOrEmpty(Settings.CustomDelimeter) ? "," : Settings.CustomDelimeter;
                    default: return ",";
                }
            }
        }

        public string Extension
        {
            get { return Settings.CurrentExportFormat == DataExportFormat.CSV ? ".csv" : Settings.CurrentExportFormat == DataExportFormat.XML ? ".xml" : ".json"; }
        }

        // The rows to export: the fields asked for (row keys), else every field the grid does not filter out.
        public List<DataRow> ExportRows(DataTable table, ICollection<string> fields)
        {
            var filtered = new HashSet<string>(DataGridProp.CurrentRowsAndPositions.Where(r => r.Filtered).Select(r => r.RowKey));
            return table.Rows.Cast<DataRow>().Where(r =>
            {
                string key = r[0]?.ToString();
                return fields != null && fields.Count > 0 ? fields.Contains(key) : !filtered.Contains(key);
            }).ToList();
        }

        // Writes the export to a file; userFields are written first as "name, value" lines (CSV) or a header object.
        public void Export(string path, ICollection<string> fields, IDictionary<string, string> userFields)
        {
            RunType[] runTypes = Settings.SelectedDataTypes != null && Settings.SelectedDataTypes.Length > 0 ? Settings.SelectedDataTypes : new[] { RunTypeProp.CurrentRunType };
            RunType before = RunTypeProp.CurrentRunType;
            var tables = new List<Tuple<RunType, DataTable>>();
            foreach (RunType runType in runTypes)
            {
                RunTypeProp.CurrentRunType = runType;
                DataTable table = DataGridProp.TableManager.PivotTable;
                if (table == null) continue;
                DataTable copy = table.Clone();
                copy.TableName = runType.ToString();
                foreach (DataRow row in ExportRows(table, fields)) copy.ImportRow(row);
                tables.Add(Tuple.Create(runType, Settings.ExportOrientation == DataOrientations.Columns ? Transpose(copy) : copy));
            }
            RunTypeProp.CurrentRunType = before;

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            if (Settings.CurrentExportFormat == DataExportFormat.XML)
            {
                var set = new DataSet("CalMAN_Export");
                foreach (var t in tables) set.Tables.Add(t.Item2);
                set.WriteXml(path);
            }
            else if (Settings.CurrentExportFormat == DataExportFormat.JSON)
            {
                var document = new Dictionary<string, object>();
                if (userFields != null) document["UserFields"] = userFields;
                foreach (var t in tables) document[t.Item1.ToString()] = t.Item2;
                File.WriteAllText(path, JsonConvert.SerializeObject(document, Formatting.Indented));
            }
            else
            {
                File.WriteAllText(path, ToCsv(tables, userFields));
            }
        }

        private string ToCsv(List<Tuple<RunType, DataTable>> tables, IDictionary<string, string> userFields)
        {
            var text = new StringBuilder();
            string d = Delimiter;
            foreach (var field in userFields ?? new Dictionary<string, string>())
            {
                text.AppendLine(Quote(field.Key, d) + d + Quote(field.Value, d));
            }
            foreach (var t in tables)
            {
                if (Settings.ShowRunTypeHeaders) text.AppendLine(Quote(t.Item1.ToString(), d));
                if (Settings.ShowDataHeaders) text.AppendLine(string.Join(d, t.Item2.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName, d))));
                foreach (DataRow row in t.Item2.Rows)
                {
                    text.AppendLine(string.Join(d, row.ItemArray.Select(v => Quote(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture), d))));
                }
            }
            return text.ToString();
        }

        private static string Quote(string value, string delimiter)
        {
            value = value ?? string.Empty;
            return value.Contains(delimiter) || value.Contains("\"") || value.Contains("\n") ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        // Fields as columns, measurements as rows.
        public static DataTable Transpose(DataTable table)
        {
            var result = new DataTable(table.TableName);
            result.Columns.Add(table.Columns.Count > 0 ? table.Columns[0].ColumnName : "Key");
            foreach (DataRow row in table.Rows) result.Columns.Add(Convert.ToString(row[0]) ?? string.Empty);
            for (int c = 1; c < table.Columns.Count; c++)
            {
                var values = new List<object> { table.Columns[c].ColumnName };
                values.AddRange(table.Rows.Cast<DataRow>().Select(r => r[c]));
                result.Rows.Add(values.ToArray());
            }
            return result;
        }
    }
}
