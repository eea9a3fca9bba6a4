using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Cal.CalIO
{
    // The points of one run type (grayscale, gamut, ...) of a context, built from the options' levels, with their
    // measurements, the pattern cursor and the current single (continuous) measurement.
    public abstract class CalDataSet : INotifyPropertyChanged
    {
        private int _PatternCursor;
        private MeasureDataPoint _CurrentSingleMeasure;

        protected CalDataSet(CalData data, RunType runType)
        {
            Data = data;
            RunType = runType;
            Measurements = CreateCollection();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<PatternCursorEventArgs> CursorMoved;
        // A measurement came in or was cleared.
        public event EventHandler DataChanged;
        // The points were made again (levels or grid changed, data restored).
        public event EventHandler DataPointsUpdated;

        public CalData Data { get; private set; }
        public RunType RunType { get; private set; }
        public IOptions Options { get { return Data.Options; } }
        public MeasureCollection Measurements { get; private set; }

        // Index (PatternIndex) of the pattern the source shows / the meter reads next.
        public int PatternCursor
        {
            get { return _PatternCursor; }
            set
            {
                if (_PatternCursor == value)
                {
                    return;
                }
                _PatternCursor = value;
                MeasureDataPoint atCursor = PointAt(value);
                if (atCursor != null && atCursor.IsSet)
                {
                    CurrentSingleMeasure = atCursor; // single-point charts and the spectrum follow the cursor over read points
                }
                OnPropertyChanged(nameof(PatternCursor));
                CursorMoved?.Invoke(this, new PatternCursorEventArgs(value));
            }
        }

        public int GetCursorPosition()
        {
            return PatternCursor;
        }

        // The last reading of this set (a pattern's or a single/continuous one), or the read point the cursor moved to; null if none.
        public MeasureDataPoint CurrentSingleMeasure
        {
            get { return _CurrentSingleMeasure; }
            private set
            {
                _CurrentSingleMeasure = value;
                CurrentSingleMeasureCollection.ReplaceAll(value == null ? new MeasureDataPoint[0] : new[] { value });
                OnPropertyChanged(nameof(CurrentSingleMeasure));
                OnPropertyChanged(nameof(CurrentSingleMeasureCollection));
            }
        }

        // CurrentSingleMeasure as a list (empty when none): what the charts' single-point series bind to.
        public MeasureCollection CurrentSingleMeasureCollection { get; } = new MeasureCollection();

        public MeasureDataPoint GetCurrentSingleMeasure()
        {
            return CurrentSingleMeasure;
        }

        // Points the pattern indexes refer to (a multi-run set: the current run's).
        protected virtual IEnumerable<MeasureDataPoint> ActivePoints
        {
            get { return Measurements; }
        }

        public MeasureDataPoint PointAt(int patternIndex)
        {
            return ActivePoints.FirstOrDefault(p => p.PatternIndex == patternIndex);
        }

        #region Measurements

        // Stores a reading for the pattern at patternIndex (of the current run).
        public virtual void SetMeasurement(int patternIndex, MeterReading reading)
        {
            var point = PointAt(patternIndex);
            if (point == null)
            {
                throw new ArgumentOutOfRangeException(nameof(patternIndex), "No pattern " + patternIndex + " in " + RunType);
            }
            point.SetMeasurement(reading.X, reading.Y, reading.Z, SpectralMeasurement.FromReading(reading));
            CurrentSingleMeasure = point;
            MeasurementsChanged();
        }

        public virtual void SetSingleMeasurement(MeterReading reading)
        {
            var atCursor = PointAt(PatternCursor) ?? Measurements.FirstOrDefault();
            SetSingleMeasurement(reading, atCursor != null ? CreateSinglePoint(atCursor) : new MeasureDataPoint(this, 0, "", 1, 1, 1));
        }

        // A single reading of a pattern that is none of the set's points (a point made for this set by the caller).
        public void SetSingleMeasurement(MeterReading reading, MeasureDataPoint single)
        {
            single.SetMeasurement(reading.X, reading.Y, reading.Z, SpectralMeasurement.FromReading(reading));
            CurrentSingleMeasure = single;
            MeasurementsChanged();
        }

        // A point like the cursor's, to hold a single reading.
        protected virtual MeasureDataPoint CreateSinglePoint(MeasureDataPoint atCursor)
        {
            return new MeasureDataPoint(this, atCursor.PatternIndex, atCursor.Label, atCursor.RedStimulus, atCursor.GreenStimulus, atCursor.BlueStimulus);
        }

        public virtual void ClearData()
        {
            foreach (var point in Measurements)
            {
                point.ClearMeasurement();
            }
            CurrentSingleMeasure = null;
            MeasurementsChanged();
            OnDataPointsUpdated();
        }

        protected void MeasurementsChanged()
        {
            Data.InvalidatePoints(); // every set's values against the reference white this reading may have changed
            AfterMeasurementsChanged();
            DataChanged?.Invoke(this, EventArgs.Empty);
            // and what its listeners computed is dropped: a later reading's white meets no values made against this one
            Data.InvalidatePoints();
            Data.OnChildDataChanged(this);
        }

        // Values that depend on several points (JND steps, composites) are brought up to date here.
        protected virtual void AfterMeasurementsChanged()
        {
        }

        // The measured white at the point's level (gamut white, the white of a ramp), null if the set has none.
        protected internal virtual MeasureDataPoint WhiteAtLevelOf(MeasureDataPoint point)
        {
            return null;
        }

        public double ReferenceWhiteY { get { return Data.ReferenceWhiteY; } }
        public double ReferenceBlackY { get { return Data.ReferenceBlackY; } }

        public void InvalidatePoints()
        {
            foreach (var point in Measurements)
            {
                point.Invalidate();
            }
            CurrentSingleMeasure?.Invalidate();
        }

        #endregion

        #region Points from options

        protected virtual MeasureCollection CreateCollection()
        {
            return new MeasureCollection();
        }

        // The points the options ask for, unmeasured.
        protected abstract IEnumerable<MeasureDataPoint> BuildPoints();

        // Option names whose change makes the points again.
        protected virtual bool IsLevelOption(string name)
        {
            return name == nameof(IOptions.Is8Bit) || name == nameof(IOptions.IsVideoLevels);
        }

        internal void OptionChanged(string name)
        {
            if (IsLevelOption(name))
            {
                RebuildPoints();
            }
            OnOptionChanged(name);
        }

        // Any other use a set makes of an option's change.
        protected virtual void OnOptionChanged(string name)
        {
        }

        // Makes the points again; readings of patterns still present are kept.
        public void RebuildPoints()
        {
            var old = Measurements.Where(p => p.IsSet).ToList();
            var points = BuildPoints().ToList();
            foreach (var point in points)
            {
                var same = old.FirstOrDefault(o => SamePattern(o, point));
                if (same != null)
                {
                    point.CopyMeasurementFrom(same);
                }
            }
            Measurements.ReplaceAll(points);
            OnPointsReplaced();
            if (PatternCursor >= points.Count)
            {
                PatternCursor = 0;
            }
            AfterMeasurementsChanged();
            OnDataPointsUpdated();
        }

        protected virtual void OnPointsReplaced()
        {
        }

        protected virtual bool SamePattern(MeasureDataPoint a, MeasureDataPoint b)
        {
            return Math.Abs(a.RedStimulus - b.RedStimulus) < 1e-9 && Math.Abs(a.GreenStimulus - b.GreenStimulus) < 1e-9
                && Math.Abs(a.BlueStimulus - b.BlueStimulus) < 1e-9;
        }

        protected void OnDataPointsUpdated()
        {
            DataPointsUpdated?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Save, restore

        public virtual XML_DataSet GetSerializedData()
        {
            return new XML_DataSet
            {
                RunType = RunType.ToString(),
                Cursor = PatternCursor,
                Points = Measurements.Where(p => p.IsSet).Select(p => XML_DataPoint.From(p, RunOf(p))).ToList()
            };
        }

        public virtual void RestoreSerializedData(XML_DataSet data)
        {
            RebuildPoints();
            foreach (var saved in data.Points)
            {
                var point = Measurements.FirstOrDefault(p => RunOf(p) == saved.Run && Math.Abs(p.RedStimulus - saved.R) < 1e-9
                    && Math.Abs(p.GreenStimulus - saved.G) < 1e-9 && Math.Abs(p.BlueStimulus - saved.B) < 1e-9);
                point?.SetMeasurement(saved.X, saved.Y, saved.Z, saved.GetSpectrum());
            }
            PatternCursor = data.Cursor;
            MeasurementsChanged();
        }

        // Index of the run a point belongs to (0 for single-run sets).
        protected virtual int RunOf(MeasureDataPoint point)
        {
            return 0;
        }

        #endregion
    }
}
