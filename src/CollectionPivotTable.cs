using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CalBinding;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Pivots a collection of measurements into a DataTable for the data grid: one row per plain property of the
    /// points (column 0 the property key, column 1 its display name) and one column per point, headed by the
    /// point's pivot property (e.g. its label); numbers are written with Decimals decimals.
    /// </summary>
    public class CollectionPivotTable : SimpleDependencyObject
    {
        public const string KEY_COLUMN = "Key";
        public const string NAME_COLUMN = "Name";

        public static readonly SimpleDependencyProperty MeasurementsProperty =
            SimpleDependencyProperty.Register("Measurements", typeof(IEnumerable), typeof(CollectionPivotTable), new PropertyChangedCallback(MeasurementsChanged));

        private readonly string _PivotColumnName;
        private DataTable _PivotTable;
        private uint _Decimals = 4;
        private CalDataSet _DataSet; // the set of the points, followed: a reading fills its points in place

        public CollectionPivotTable(string pivotColumnName)
        {
            _PivotColumnName = pivotColumnName;
        }

        public IEnumerable Measurements
        {
            get { return (IEnumerable)GetValue(MeasurementsProperty); }
            set { SetValue(MeasurementsProperty, value); }
        }

        private static void MeasurementsChanged(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var table = d as CollectionPivotTable;
            if (table == null)
            {
                return;
            }
            if (e.OldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= table.Measurements_CollectionChanged;
            }
            if (e.NewValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += table.Measurements_CollectionChanged;
            }
            table.SetDataTable();
        }

        private void Measurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetDataTable();
        }

        public DataTable PivotTable
        {
            get { return _PivotTable; }
            private set
            {
                _PivotTable = value;
                OnPropertyChanged("PivotTable");
            }
        }

        public uint Decimals
        {
            get { return _Decimals; }
            set
            {
                if (_Decimals != value)
                {
                    _Decimals = value;
                    OnPropertyChanged("Decimals");
                    SetDataTable();
                }
            }
        }

        /// <summary>
        /// Rebuilds PivotTable from the current measurements (null when there are none).
        /// </summary>
        public void SetDataTable()
        {
            var points = Measurements?.Cast<object>().Where(p => p != null).ToList();
            FollowDataSet(points?.OfType<MeasureDataPoint>().FirstOrDefault()?.Owner);
            if (points == null || points.Count == 0)
            {
                PivotTable = null;
                return;
            }

            var table = new DataTable("Pivot") { CaseSensitive = true }; // row keys x/X, y/Y differ
            table.Columns.Add(KEY_COLUMN, typeof(string));
            table.Columns.Add(NAME_COLUMN, typeof(string));
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { KEY_COLUMN, NAME_COLUMN };
            for (int i = 0; i < points.Count; i++)
            {
                string header = ReadProperty(points[i], _PivotColumnName)?.ToString();
                header = string.IsNullOrEmpty(header) ? (i + 1).ToString(CultureInfo.InvariantCulture) : header;
                string unique = header;
                for (int n = 2; !usedNames.Add(unique); n++)
                {
                    unique = $"{header} ({n})";
                }
                table.Columns.Add(unique, typeof(string));
            }

            foreach (PropertyInfo prop in RowProperties(points[0].GetType()))
            {
                var row = table.NewRow();
                row[0] = prop.Name;
                row[1] = CalAppPlatform.Localizer.LOC(prop.Name);
                for (int i = 0; i < points.Count; i++)
                {
                    row[i + 2] = FormatValue(ReadProperty(points[i], prop.Name));
                }
                table.Rows.Add(row);
            }
            table.PrimaryKey = new[] { table.Columns[0] };
            PivotTable = table;
        }

        private void FollowDataSet(CalDataSet dataSet)
        {
            if (dataSet == _DataSet)
            {
                return;
            }
            if (_DataSet != null)
            {
                _DataSet.Data.ChildDataChanged -= Data_ChildDataChanged;
                _DataSet.DataPointsUpdated -= DataSet_Changed;
                _DataSet.Options.PropertyChanged -= Options_Changed;
            }
            _DataSet = dataSet;
            if (_DataSet != null)
            {
                _DataSet.Data.ChildDataChanged += Data_ChildDataChanged;
                _DataSet.DataPointsUpdated += DataSet_Changed;
                _DataSet.Options.PropertyChanged += Options_Changed; // after the set's data, which subscribed first, has its points computed again
            }
        }

        private void DataSet_Changed(object sender, EventArgs e)
        {
            SetDataTable();
        }

        // Any set's reading: the set's own, or another's that moved the white or black its values are made against.
        private void Data_ChildDataChanged(object sender, EventArgs e)
        {
            var read = (CalDataSet)sender;
            if (read == _DataSet || read.Data.ReferenceMoved)
            {
                SetDataTable();
            }
        }

        private void Options_Changed(object sender, PropertyChangedEventArgs e)
        {
            SetDataTable();
        }

        private static IEnumerable<PropertyInfo> RowProperties(Type pointType)
        {
            return pointType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsCellType(p.PropertyType))
                .GroupBy(p => p.Name).Select(g => g.First())
                .OrderBy(p => Depth(p.GetGetMethod().GetBaseDefinition().DeclaringType)).ThenBy(p => p.MetadataToken); // as the classes declare them, the base class's first: R, G, B index before X/L/I, Y/a/Ct, Z/b/Cp, as the exports move them
        }

        private static int Depth(Type type)
        {
            return type == null ? 0 : 1 + Depth(type.BaseType);
        }

        private static bool IsCellType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }

        private static object ReadProperty(object point, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            try
            {
                return point.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(point);
            }
            catch (TargetInvocationException)
            {
                return null;
            }
        }

        private string FormatValue(object value)
        {
            switch (value)
            {
                case null:
                    return "";
                case double d:
                    return d.IsARealNumber() ? Math.Round(d, (int)Math.Min(_Decimals, 15)).ToString("F" + _Decimals, CultureInfo.CurrentCulture) : "";
                case float f:
                    return FormatValue((double)f);
                case decimal m:
                    return Math.Round(m, (int)Math.Min(_Decimals, 28)).ToString("F" + _Decimals, CultureInfo.CurrentCulture);
                default:
                    return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        protected override void DisposeManaged()
        {
            if (Measurements is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged -= Measurements_CollectionChanged;
            }
            FollowDataSet(null);
            _PivotTable = null;
            base.DisposeManaged();
        }
    }
}
