using System.ComponentModel;

namespace Cal.CalIO
{
    // Base of the meter, source and display responses: a connected device as the program sees it.
    public abstract class ContextHardwareResponse : INotifyPropertyChanged, CalMAN_Workflow.ICalDataSourceProvider
    {
        public event PropertyChangedEventHandler PropertyChanged;

        HardwareDataFields dataFields;

        HardwareConnectionStatus status = HardwareConnectionStatus.CONNECTED;

        protected ContextHardwareResponse(HardwareDevice device)
        {
            Device = device;
            if (device != null)
            {
                device.PropertyChanged += (s, e) => OnPropertyChanged(e.PropertyName);
            }
        }

        public HardwareDevice Device { get; private set; }

        public HardwareConnectionStatus Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        public string DisplayName
        {
            get { return Device == null ? "" : Device.Name; }
        }

        public bool IsSimulated
        {
            get { return Device != null && Device.IsSimulated; }
        }

        public virtual bool TrySetProperty(string name, string value)
        {
            return HardwareDevice.SetPropertyByName(this, name, value) || (Device != null && Device.TrySetProperty(name, value));
        }

        #region Data fields (data field windows, reports)

        string[] CalMAN_Workflow.ICalDataSourceProvider.PropertyNames
        {
            get { return DataFields.PropertyNames; }
        }

        CalMAN_Workflow.IFieldValue CalMAN_Workflow.ICalDataSourceProvider.GetPropertyValue(string propertyName)
        {
            return DataFields.GetPropertyValue(propertyName);
        }

        HardwareDataFields DataFields
        {
            get { return dataFields ?? (dataFields = new HardwareDataFields(this, false)); }
        }

        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
