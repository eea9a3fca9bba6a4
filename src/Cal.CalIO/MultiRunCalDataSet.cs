using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Cal.CalIO
{
    // A data set of one run per gamut colour, each a sweep of steps; the current run is the one shown and measured.
    public abstract class MultiRunCalDataSet : CalDataSet, IFilterableDataset, IMultiRunDataSet
    {
        private int _CurrentRunIndex;

        protected MultiRunCalDataSet(CalData data, RunType runType, GamutColor[] runs, double[] steps) : base(data, runType)
        {
            Runs = runs;
            Steps = steps;
        }

        public GamutColor[] Runs { get; private set; }
        // The sweep of a run (fractions 0..1: saturation or luminance).
        public double[] Steps { get; private set; }
        public int RunCount { get { return Runs.Length; } }

        public int CurrentRunIndex
        {
            get { return _CurrentRunIndex; }
            set
            {
                if (_CurrentRunIndex == value || value < 0 || value >= Runs.Length)
                {
                    return;
                }
                _CurrentRunIndex = value;
                OnPropertyChanged(nameof(CurrentRunIndex));
                OnPropertyChanged(nameof(FilteredPoints));
                OnDataPointsUpdated();
            }
        }

        public IEnumerable<MeasureDataPoint> FilteredPoints
        {
            get { return RunPoints(Runs[CurrentRunIndex]); }
        }

        public List<MeasureDataPoint> RunPoints(GamutColor color)
        {
            return Measurements.OfType<GamutMeasureDataPoint>().Where(p => p.Color == color).Cast<MeasureDataPoint>().ToList();
        }

        protected override IEnumerable<MeasureDataPoint> ActivePoints { get { return FilteredPoints; } }

        protected override int RunOf(MeasureDataPoint point)
        {
            return System.Array.IndexOf(Runs, ((GamutMeasureDataPoint)point).Color);
        }

        protected override bool IsLevelOption(string name)
        {
            return name == nameof(IOptions.GamutLevel) || base.IsLevelOption(name);
        }

        protected override IEnumerable<MeasureDataPoint> BuildPoints()
        {
            foreach (var color in Runs)
            {
                for (int i = 0; i < Steps.Length; i++)
                {
                    var s = StepStimuli(color, Steps[i]);
                    yield return new GamutMeasureDataPoint(this, i, color + " " + (Steps[i] * 100).ToString("0.#", CultureInfo.InvariantCulture) + "%", color, s[0], s[1], s[2]);
                }
            }
        }

        // Channel stimuli of a step of a colour's run.
        protected abstract double[] StepStimuli(GamutColor color, double step);

        protected override MeasureDataPoint CreateSinglePoint(MeasureDataPoint atCursor)
        {
            var g = (GamutMeasureDataPoint)atCursor;
            return new GamutMeasureDataPoint(this, g.PatternIndex, g.Label, g.Color, g.RedStimulus, g.GreenStimulus, g.BlueStimulus);
        }

        public override XML_DataSet GetSerializedData()
        {
            var data = base.GetSerializedData();
            data.Run = CurrentRunIndex;
            return data;
        }

        public override void RestoreSerializedData(XML_DataSet data)
        {
            base.RestoreSerializedData(data);
            CurrentRunIndex = data.Run;
        }
    }
}
