using System.ComponentModel;
using System.Xml.Serialization;
using Cal.CalIO;
using CalMAN_Workflow;

namespace CalAppPlatform
{
    // Application-wide colour and chart preferences (saved with the preferences; read by the data and chart code).
    public class AppColorspaceSettings : IUI_OptionsSource, INotifyPropertyChanged
    {
        private ChartSubType _ChartDeltaESubTypeDefault = ChartSubType.Property_CIEDE2000;
        private bool _ClearDataOnSeries;

        public event PropertyChangedEventHandler PropertyChanged;

        // The dE formula a dE chart set to "default" shows; never Property_Default itself.
        [XmlAttribute]
        public ChartSubType ChartDeltaESubTypeDefault
        {
            get { return _ChartDeltaESubTypeDefault; }
            set
            {
                if (value != ChartSubType.Property_Default && value != _ChartDeltaESubTypeDefault)
                {
                    _ChartDeltaESubTypeDefault = value;
                    OnPropertyChanged(nameof(ChartDeltaESubTypeDefault));
                }
            }
        }

        // Whether reading a series first clears the earlier readings of that series.
        [XmlAttribute]
        public bool ClearDataOnSeries
        {
            get { return _ClearDataOnSeries; }
            set
            {
                if (value != _ClearDataOnSeries)
                {
                    _ClearDataOnSeries = value;
                    OnPropertyChanged(nameof(ClearDataOnSeries));
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
