using System.ComponentModel;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One part of the AutoCal setup: whether it is cancelled (it is until asked for) and whether the display has the
    /// controls it needs; each part makes its own IO command.
    /// </summary>
    public abstract class AutoCalSettingBase : INotifyPropertyChanged, IAutoCalSetting
    {
        private bool _IsCancled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsValidHardware { get; protected set; }

        public bool IsCancled
        {
            get { return _IsCancled; }
            set { if (value != _IsCancled) { _IsCancled = value; OnPropertyChanged(nameof(IsCancled)); } }
        }

        public abstract ICalCommand GetCommand(CalAppContext theAppContext, CalContext IO_Context);

        /// <summary>
        /// Whether the licence allows AutoCal; tells the user when it does not.
        /// </summary>
        protected static bool CheckAutoCalLicense(CalAppContext theAppContext)
        {
            if (!theAppContext.LicensedFeatures.CurrentPermissions.Features.AutomatedControl)
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("LICENSE_UNLICENSED_AUTOCAL"), "", System.Windows.Forms.MessageBoxIcon.Asterisk);
                return false;
            }
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
