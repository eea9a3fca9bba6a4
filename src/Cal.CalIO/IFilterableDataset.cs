using System.Collections.Generic;

namespace Cal.CalIO
{
    // A data set that shows a part of its points (one run, one ramp, the last history points).
    public interface IFilterableDataset
    {
        IEnumerable<MeasureDataPoint> FilteredPoints { get; }
    }
}
