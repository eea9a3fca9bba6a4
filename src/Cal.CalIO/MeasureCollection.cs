using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Cal.CalIO
{
    // The points of a data set (or of one uniformity grid cell: Row, Col), observable so charts follow.
    public class MeasureCollection : ObservableCollection<MeasureDataPoint>
    {
        public MeasureCollection()
        {
        }

        public MeasureCollection(int row, int col)
        {
            Row = row;
            Col = col;
        }

        public int Row { get; private set; }
        public int Col { get; private set; }

        // Replaces every point with one reset notification.
        public void ReplaceAll(IEnumerable<MeasureDataPoint> points)
        {
            Items.Clear();
            foreach (var point in points)
            {
                Items.Add(point);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
