using System.Collections.ObjectModel;
using System.Linq;

namespace Cal.CalIO
{
    // Grayscale points: also offers the points in stimulus order for target curves.
    public class LuminanceRampCollection : MeasureCollection
    {
        public ReadOnlyCollection<MeasureDataPoint> LuminanceTargetCollection
        {
            get { return new ReadOnlyCollection<MeasureDataPoint>(this.OrderBy(p => p.StimulusPercent).ToList()); }
        }
    }
}
