using System;
using System.ComponentModel;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View-model of the ICC profile creator window: the description and kind of profile to make from the current
    /// context's calibration, made through the program's own DISPLAYACTION.CREATE_ICC action.
    /// </summary>
    public class ICC_CreatorVM : INotifyPropertyChanged, IDisposable
    {
        private CalAppContext _AppContext;
        private string _ProfileDescription = string.Empty;
        private bool _UseMatrixProfile;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICC_CreatorVM(CalAppContext appContext)
        {
            if (appContext == null)
            {
                throw new ArgumentNullException(nameof(appContext));
            }
            _AppContext = appContext;
        }

        /// <summary>
        /// The profile description; empty lets the program describe it from the gamut and gamma targets.
        /// </summary>
        public string ProfileDescription
        {
            get { return _ProfileDescription; }
            set { if (value != _ProfileDescription) { _ProfileDescription = value ?? string.Empty; OnPropertyChanged(nameof(ProfileDescription)); } }
        }

        /// <summary>
        /// A matrix profile instead of a table profile.
        /// </summary>
        public bool UseMatrixProfile
        {
            get { return _UseMatrixProfile; }
            set { if (value != _UseMatrixProfile) { _UseMatrixProfile = value; OnPropertyChanged(nameof(UseMatrixProfile)); } }
        }

        /// <summary>
        /// The action string that makes the profile: matrix flag, description, use the defaults without the setup window.
        /// </summary>
        public string CreateProfileAction
        {
            get { return $"{ActionAgents.DISPLAYACTION}.{DisplayActions.CREATE_ICC}({UseMatrixProfile}, {ProfileDescription.Replace(",", " ").Replace(")", " ")}, true, false)"; }
        }

        public void CreateProfile()
        {
            AppActions.PerformAction(CreateProfileAction, _AppContext, _AppContext.CurrentIOContext);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            _AppContext = null;
            PropertyChanged = null;
        }
    }
}
