using System.ComponentModel;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One axis (X or Y) of an AxisProperty: its current minimum and maximum (null when not set yet).
    /// A single edit raises "MinOnly"/"MaxOnly"; a pair set through MinMaxPair raises "MinMaxPair".
    /// </summary>
    public class AxisRange : INotifyPropertyChanged
    {
        private double? _Min;
        private double? _Max;

        public event PropertyChangedEventHandler PropertyChanged;

        public AxisRange(bool isEditable)
        {
            IsEditable = isEditable;
        }

        /// <summary>
        /// False for category axes: the user cannot set their range.
        /// </summary>
        public bool IsEditable { get; private set; }

        public double? Min
        {
            get { return _Min; }
            set { SetBound(ref _Min, value, "Min"); }
        }

        public double? Max
        {
            get { return _Max; }
            set { SetBound(ref _Max, value, "Max"); }
        }

        public RangeAxisMinMaxPair MinMaxPair
        {
            get { return (_Min.HasValue && _Max.HasValue) ? new RangeAxisMinMaxPair(_Min.Value, _Max.Value) : null; }
            set
            {
                if (value == null || (_Min == value.Min && _Max == value.Max))
                {
                    return;
                }
                _Min = value.Min;
                _Max = value.Max;
                OnPropertyChanged("Min");
                OnPropertyChanged("Max");
                OnPropertyChanged("MinMaxPair");
            }
        }

        // A single edit of one bound: raises its name and name + "Only".
        private void SetBound(ref double? field, double? value, string name)
        {
            if (field != value)
            {
                field = value;
                OnPropertyChanged(name);
                OnPropertyChanged(name + "Only");
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
