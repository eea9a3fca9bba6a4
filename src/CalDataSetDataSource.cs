using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Data fields of a measured data set: the plain properties of its current measurement (Y, x, y, dE2000,
    /// GammaPoint...). Follows the cursor and new data.
    /// </summary>
    public class CalDataSetDataSource : BaseCalDataSource
    {
        private CalDataSet _DataSet;

        protected override void OnProviderChanged(object newProvider)
        {
            if (_DataSet != null)
            {
                _DataSet.CursorMoved -= DataSet_CursorMoved;
                _DataSet.DataChanged -= DataSet_Changed;
                _DataSet.DataPointsUpdated -= DataSet_Changed;
            }
            _DataSet = newProvider as CalDataSet;
            if (_DataSet != null)
            {
                _DataSet.CursorMoved += DataSet_CursorMoved;
                _DataSet.DataChanged += DataSet_Changed;
                _DataSet.DataPointsUpdated += DataSet_Changed;
            }
            base.OnProviderChanged(newProvider);
        }

        private void DataSet_CursorMoved(object sender, PatternCursorEventArgs e)
        {
            RefreshPropertyNames();
        }

        private void DataSet_Changed(object sender, EventArgs e)
        {
            RefreshPropertyNames();
        }

        protected override void Provider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentSingleMeasure")
            {
                RefreshPropertyNames();
            }
            else
            {
                base.Provider_PropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// The measurement the fields show: the last reading, else the point under the cursor, else the first point.
        /// </summary>
        protected static MeasureDataPoint CurrentPoint(CalDataSet dataSet)
        {
            return dataSet == null ? null
                : dataSet.CurrentSingleMeasure ?? dataSet.PointAt(dataSet.PatternCursor) ?? dataSet.Measurements?.FirstOrDefault();
        }

        protected override IList<KeyValuePair<string, string>> ListPropertyNames(object provider)
        {
            var names = new List<KeyValuePair<string, string>>();
            // with no point (a history before its first reading), the fields a point has
            AddReflectedFields(names, CurrentPoint(provider as CalDataSet), "", false, CalAppPlatform.Localizer.LOC, typeof(MeasureDataPoint));
            // The RGB triplet leads: it is the default field (the default pass/fail statement compares it with itself).
            int triplet = names.FindIndex(n => n.Key == "RGB_Triplet");
            if (triplet > 0)
            {
                KeyValuePair<string, string> first = names[triplet];
                names.RemoveAt(triplet);
                names.Insert(0, first);
            }
            return names;
        }

        protected override void DisposeManaged()
        {
            OnProviderChanged(null);
            base.DisposeManaged();
        }
    }
}
