using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Cal.CalIO
{
    // History: every reading taken for it is added as a new point (time-stamped); the last HistoryPointCount are shown.
    public class HistoryDataSet : CalDataSet, IFilterableDataset
    {
        public HistoryDataSet(CalData data) : base(data, RunType.HISTORY)
        {
        }

        public IEnumerable<MeasureDataPoint> FilteredPoints
        {
            get
            {
                int count = Math.Max(0, Options.HistoryPointCount);
                return Measurements.Skip(Math.Max(0, Measurements.Count - count)).ToList();
            }
        }

        // Adds the reading as a new point (of the full-white pattern; patternIndex is the source's pattern, not kept).
        public override void SetMeasurement(int patternIndex, MeterReading reading)
        {
            var point = Append(DateTime.Now);
            PatternCursor = point.PatternIndex;
            base.SetMeasurement(point.PatternIndex, reading);
            OnPropertyChanged(nameof(FilteredPoints));
        }

        // A single reading is a new point too.
        public override void SetSingleMeasurement(MeterReading reading)
        {
            SetMeasurement(PatternCursor, reading);
        }

        private MeasureDataPoint Append(DateTime time)
        {
            var point = new MeasureDataPoint(this, Measurements.Count, time.ToString("HH:mm:ss", CultureInfo.InvariantCulture), 1, 1, 1);
            Measurements.Add(point);
            return point;
        }

        public override void ClearData()
        {
            Measurements.Clear();
            base.ClearData();
        }

        protected override bool IsLevelOption(string name)
        {
            return false;
        }

        protected override IEnumerable<MeasureDataPoint> BuildPoints()
        {
            return Measurements.ToList();
        }

        protected override bool SamePattern(MeasureDataPoint a, MeasureDataPoint b)
        {
            return ReferenceEquals(a, b);
        }

        public override void RestoreSerializedData(XML_DataSet data)
        {
            Measurements.Clear();
            foreach (var saved in data.Points)
            {
                Append(DateTime.Now).SetMeasurement(saved.X, saved.Y, saved.Z, saved.GetSpectrum());
            }
            PatternCursor = data.Cursor;
            OnDataPointsUpdated();
        }
    }
}
