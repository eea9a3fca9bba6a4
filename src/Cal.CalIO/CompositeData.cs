using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Cal.CalIO
{
    // The additivity points of a data set, made again whenever its measurements change.
    public class CompositeData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<CompositeDataPoint> CompositePoints { get; private set; } = new ObservableCollection<CompositeDataPoint>();

        public void SetPoints(IEnumerable<CompositeDataPoint> points)
        {
            CompositePoints = new ObservableCollection<CompositeDataPoint>(points);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompositePoints)));
        }
    }
}
