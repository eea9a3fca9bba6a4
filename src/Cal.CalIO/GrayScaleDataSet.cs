using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Cal.CalIO
{
    // Grayscale: one point per selected grayscale level (or per expected point after a LUT spike).
    public class GrayScaleDataSet : CalDataSet, IFilterableDataset
    {
        private CalLevels _ExpectedLevels;

        public GrayScaleDataSet(CalData data) : base(data, RunType.GRAYSCALE)
        {
        }

        public IEnumerable<MeasureDataPoint> FilteredPoints { get { return Measurements; } }

        public ReadOnlyCollection<MeasureDataPoint> Measurements_NoBlack
        {
            get { return new ReadOnlyCollection<MeasureDataPoint>(Measurements.Where(p => p.StimulusPercent > 0).ToList()); }
        }

        // 8-bit code values of the points (for the display's point alignment); -1 where a point has none.
        public IEnumerable<int> AlignmentPoints
        {
            get
            {
                return Measurements.Select(p => p.StimulusPercent >= 0 && p.StimulusPercent <= 1
                    ? Utility.GetBitFromPercent(p.StimulusPercent * 100d, true, Options.IsVideoLevels) : -1).ToList();
            }
        }

        // The display was given a LUT of this many points: read that many evenly spread levels until the levels change.
        public void SetExpectedPoints(int points)
        {
            _ExpectedLevels = points > 0 ? CalLevels.EvenlySpaced(points, Options.Is8Bit, Options.IsVideoLevels) : null;
            RebuildPoints();
        }

        protected override MeasureCollection CreateCollection()
        {
            return new LuminanceRampCollection();
        }

        protected override bool IsLevelOption(string name)
        {
            if (name == nameof(IOptions.SelectedGrayscaleLevels) || name == nameof(IOptions.Is8Bit) || name == nameof(IOptions.IsVideoLevels))
            {
                _ExpectedLevels = null;
                return true;
            }
            return false;
        }

        protected override IEnumerable<MeasureDataPoint> BuildPoints()
        {
            var levels = _ExpectedLevels ?? Options.SelectedGrayscaleLevels;
            if (levels == null)
            {
                yield break;
            }
            int index = 0;
            foreach (var stimulus in levels.Stimuli)
            {
                yield return new LuminanceMeasurementDataPoint(this, index++, (stimulus * 100).ToString("0.##", CultureInfo.InvariantCulture), stimulus);
            }
        }

        protected override MeasureDataPoint CreateSinglePoint(MeasureDataPoint atCursor)
        {
            return new LuminanceMeasurementDataPoint(this, atCursor.PatternIndex, atCursor.Label, atCursor.StimulusPercent);
        }
    }
}
