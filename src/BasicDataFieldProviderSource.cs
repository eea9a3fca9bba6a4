using System.ComponentModel;
using Cal.CalDB;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Data field source for actions outside child windows: the application context and one calibration context
    /// (the IO context, or another context of the workflow named in an action string).
    /// </summary>
    public class BasicDataFieldProviderSource : IDataProviderPropSource
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public BasicDataFieldProviderSource(CalAppContext appContext, CalContext context)
        {
            TheAppContext = appContext;
            ChildCalContext = context;
        }

        public CalAppContext TheAppContext { get; private set; }

        public bool IsInReport
        {
            get { return false; }
        }

        public IContextInfo ChildCalContext { get; private set; }

        public TemporaryCalibration CalibrationSessionInfo
        {
            get { return TheAppContext?.ActiveCalibrationSession; }
        }

        public CalibratedControlsData CalibratedControlsData
        {
            get { return TheAppContext?.CalibratedControlsData; }
        }
    }
}
