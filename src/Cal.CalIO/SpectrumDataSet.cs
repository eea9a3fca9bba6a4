using System.Collections.Generic;

namespace Cal.CalIO
{
    // Spectrum: one point whose reading (with its spectrum) is replaced by each spectral read.
    public class SpectrumDataSet : CalDataSet, IFilterableDataset
    {
        public SpectrumDataSet(CalData data) : base(data, RunType.SPECTRUM)
        {
        }

        public IEnumerable<MeasureDataPoint> FilteredPoints { get { return Measurements; } }

        // Any pattern's reading goes to the one point.
        public override void SetMeasurement(int patternIndex, MeterReading reading)
        {
            base.SetMeasurement(0, reading);
        }

        protected override IEnumerable<MeasureDataPoint> BuildPoints()
        {
            yield return new MeasureDataPoint(this, 0, "Spectrum", 1, 1, 1);
        }
    }
}
