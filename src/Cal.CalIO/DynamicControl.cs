using System;
using System.ComponentModel;

namespace Cal.CalIO
{
    // One display control (DDC/vendor): setting Value writes it to the display at once; IsDirty until committed.
    public class DynamicControl : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        readonly Action<DynamicControl, double> writer;
        double value;
        double committedValue;

        public DynamicControl(string key, string displayName, DisplayControlTypes type, double min, double max, double defaultValue, Action<DynamicControl, double> writer)
        {
            Key = key;
            DisplayName = displayName;
            Type = type;
            Min = min;
            Max = max;
            DefaultValue = defaultValue;
            value = committedValue = defaultValue;
            IsEnabled = true;
            IsFastUpdate = true;
            this.writer = writer;
        }

        public string Key { get; private set; }
        public string DisplayName { get; private set; }
        public DisplayControlTypes Type { get; private set; }
        public double Min { get; private set; }
        public double Max { get; private set; }
        public double DefaultValue { get; private set; }
        public bool IsEnabled { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsFastUpdate { get; set; }
        // Text of a TextControl.
        public string TextValue { get; set; }

        public bool IsDirty
        {
            get { return value != committedValue; }
        }

        public double Value
        {
            get { return value; }
            set
            {
                if (IsReadOnly)
                {
                    return;
                }
                double v = Math.Max(Min, Math.Min(Max, value));
                if (v != this.value)
                {
                    this.value = v;
                    writer?.Invoke(this, v);
                    OnPropertyChanged("Value");
                    OnPropertyChanged("IsDirty");
                }
            }
        }

        // Value read back from the device (no write).
        internal void SetFromDevice(double v)
        {
            value = committedValue = v;
            OnPropertyChanged("Value");
            OnPropertyChanged("IsDirty");
        }

        public void Commit()
        {
            committedValue = value;
            OnPropertyChanged("IsDirty");
        }

        void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
