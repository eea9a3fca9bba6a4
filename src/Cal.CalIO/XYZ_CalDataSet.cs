using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    // A data set of fixed colour patches (colour checker, patch files): one point per patch, target from its stimulus.
    public abstract class XYZ_CalDataSet : CalDataSet, IFilterableDataset
    {
        protected XYZ_CalDataSet(CalData data, RunType runType) : base(data, runType)
        {
        }

        public IEnumerable<MeasureDataPoint> FilteredPoints { get { return Measurements; } }

        // Lowest and highest measured luminance (cd/m2); NaN before any reading.
        public double Y_Min { get { var set = Measurements.Where(p => p.IsSet).ToList(); return set.Count > 0 ? set.Min(p => p.Y) : double.NaN; } }
        public double Y_Max { get { var set = Measurements.Where(p => p.IsSet).ToList(); return set.Count > 0 ? set.Max(p => p.Y) : double.NaN; } }

        // The patches: label and channel stimuli 0..1.
        protected abstract IEnumerable<(string Label, double R, double G, double B)> Patches { get; }

        protected override IEnumerable<MeasureDataPoint> BuildPoints()
        {
            return Patches.Select((p, i) => new MeasureDataPoint(this, i, p.Label, p.R, p.G, p.B));
        }
    }
}
