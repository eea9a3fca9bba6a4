/*
 * Tracks one table row's fixed key and name together with its mutable filtered flag and row index,
 * raising PropertyChanged only when the flag or index actually changes value so bound listeners
 * can react.
 */
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public class DataTableRowState : INotifyPropertyChanged
    {
        public string RowKey { get; private set; }
        public string RowName { get; private set; }
        private bool _Filtered;
        private int _RowIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        public DataTableRowState(string RowKey, string RowName, int RowIndex, bool Filtered)
        {
            this.RowKey = RowKey;
            this.RowName = RowName;
            // Set through the properties, but no handler can be attached yet, so these raise
            // nothing.
            this.RowIndex = RowIndex;
            this.Filtered = Filtered;
        }

        public bool Filtered
        {
            get { return _Filtered; }
            set
            {
                // Assigning an unchanged value raises no event.
                if (_Filtered != value)
                {
                    _Filtered = value;
                    OnPropertyChanged(nameof(Filtered));
                }
            }
        }

        public int RowIndex
        {
            get { return _RowIndex; }
            set
            {
                if (_RowIndex != value)
                {
                    _RowIndex = value;
                    OnPropertyChanged(nameof(RowIndex));
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed after the null check is not invoked as null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
