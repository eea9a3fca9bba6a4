using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Cal.CalDB;
using Cal.CalIO;
using CalMAN_Workflow;

namespace CalAppPlatform
{
    // The application hub every agent, window and workflow class reaches: the open workflow and report, the IO context and
    // run type, design mode and the active element, the settings, configuration, hardware, licence, help, the calibration
    // session and its records, and the requests the shell answers (child windows, reports, dialogs).
    public partial class CalAppContext : INotifyPropertyChanged
    {
        private Workflow _CurrentWorkflow;
        private ReportWorkflow _CurrentReport;
        private CalContext _CurrentIOContext;
        private RunType _CurrentRunType = RunType.GRAYSCALE;
        private RunType _DataTypeOnlyRunType = RunType.GRAYSCALE;
        private object _ActiveElement;
        private WindowDisplayModes _CurrentWindowMode;
        private TemporaryCalibration _ActiveCalibrationSession;

        public event PropertyChangedEventHandler PropertyChanged;
        public event ChildWindowRequestEventHandler ChildWindowRequest;
        public event ReportRequestEventHandler ReportRequest;
        public event EventHandler<ShellDialogRequestEventArgs> ShellDialogRequest;

        public CalAppContext(Bootstrapper loader, ContextManager contextManager, ILicenseServer licenseServer)
        {
            Loader = loader ?? throw new ArgumentNullException(nameof(loader));
            Bootstrapper.Instance = loader;
            TheContextManager = contextManager ?? throw new ArgumentNullException(nameof(contextManager));
            LicensedFeatures = new ApplicationLicensing(licenseServer);

            var files = ConfigManager.UsersFileInfo;
            CurrentAppSettings = AppSettings.GetSettings(files.SettingsFilePath, ConfigManager, contextManager);
            LanguageManager.TrySelectLanguage(CurrentAppSettings.UI_Preferences.language);
            LanguageManager.SelectedLanguageChanged += LanguageManager_SelectedLanguageChanged;
            BaseOptions.UI_OptionsSource = CurrentAppSettings.UI_Preferences.UI_OptionsSource;

            CalDB = new CalibrationDatabase(files);
            CalDB.Localizer = File.Exists(files.DB_DefinitionsPath)
                ? new DB_Localizer(files.DB_DefinitionsPath, ConfigManager, CurrentAppSettings.UI_Preferences)
                : new DB_Localizer();
            _ActiveCalibrationSession = CalDB.NewSession();

            WFLoadSave = new WorkflowLoadSavePaths(files.WorkflowDirPath, files.ReportsDirPath);
            DesignMode = new CheckBoxProperty(CheckBoxTypes.DESIGN_MODE, false);
            GlobalHardware = new AppContextAsHardwareConsumer(this);
            CalibratedControlsData = new CalibratedControlsData();
            AppHelp = LoadAppHelp();
            if (RoboHelp == null)
                RoboHelp = new Cal_Help(ConfigManager.LoaderFileInfo);
        }

        #region Services

        public Bootstrapper Loader { get; private set; }
        public ConfigurationManager ConfigManager { get { return Loader.ConfigManager; } }
        public ContextManager TheContextManager { get; private set; }
        public IHardwareConsumer GlobalHardware { get; private set; }
        public ApplicationLicensing LicensedFeatures { get; private set; }
        public AppSettings CurrentAppSettings { get; private set; }
        public CalibrationDatabase CalDB { get; private set; }
        public CalibratedControlsData CalibratedControlsData { get; private set; }
        public Localizer Localizer { get { return Localizer.Instance; } }
        public AppUIProvider UIProvider { get; } = new AppUIProvider();
        public WorkflowLoadSavePaths WFLoadSave { get; private set; }
        public AppHelpContent AppHelp { get; private set; }

        // The help system, made by the first context from the loader's help configuration.
        public static Cal_Help RoboHelp { get; set; }

        public bool IsUnitTestRunning { get { return AppUtility.IsUnitTestRunning; } }

        public Version UIVersion { get { return typeof(CalAppContext).Assembly.GetName().Version; } }
        public Version IOVersion { get { return typeof(ContextManager).Assembly.GetName().Version; } }
        public string DLLVersion { get { return typeof(CalContext).Assembly.GetName().Version.ToString(); } }

        public bool ShowDLLWarnings
        {
            get { return DllErrorHandler.ShowDllWarnings; }
            set { DllErrorHandler.ShowDllWarnings = value; }
        }

        #endregion

        #region Workflow, report, context and run type

        public Workflow CurrentWorkflow
        {
            get { return _CurrentWorkflow; }
            private set { Set(ref _CurrentWorkflow, value, nameof(CurrentWorkflow)); }
        }

        public ReportWorkflow CurrentReport
        {
            get { return _CurrentReport; }
            private set { Set(ref _CurrentReport, value, nameof(CurrentReport)); }
        }

        public CalContext CurrentIOContext
        {
            get { return _CurrentIOContext; }
            set { Set(ref _CurrentIOContext, value, nameof(CurrentIOContext)); }
        }

        public RunType CurrentRunType
        {
            get { return _CurrentRunType; }
            private set { Set(ref _CurrentRunType, value, nameof(CurrentRunType)); }
        }

        // The last run type that names a data set (GRAYSCALE..CGT): what a read stores into while other runs come and go.
        public RunType DataTypeOnlyRunType
        {
            get { return _DataTypeOnlyRunType; }
            private set { Set(ref _DataTypeOnlyRunType, value, nameof(DataTypeOnlyRunType)); }
        }

        public void SetRunType(RunType runType)
        {
            CurrentRunType = runType;
            if ((int)runType <= (int)RunType.CGT)
                DataTypeOnlyRunType = runType;
            else if (runType == RunType.CreateValidation)
                DataTypeOnlyRunType = RunType.CGT; // the colour engine's patch set is read (METER.READALL) into the CGT data
        }

        public object ActiveElement
        {
            get { return _ActiveElement; }
            set { Set(ref _ActiveElement, value, nameof(ActiveElement)); }
        }

        public WindowDisplayModes CurrentWindowMode
        {
            get { return _CurrentWindowMode; }
            set { Set(ref _CurrentWindowMode, value, nameof(CurrentWindowMode)); }
        }

        // Design mode of the whole program; workflows bind theirs to it.
        public CheckBoxProperty DesignMode { get; private set; }

        public void HandleUserRequestedDesignMode(bool requested)
        {
            DesignMode.IsRequested = requested;
        }

        // Action buttons ignore clicks until this time: a page just entered must not take the click that opened it.
        public DateTime ButtonsDelayedUntil { get; private set; }

        public void DelayButtons()
        {
            ButtonsDelayedUntil = DateTime.Now.AddMilliseconds(500);
            OnPropertyChanged(nameof(ButtonsDelayedUntil));
        }

        #endregion

        #region Requests the shell answers

        public void MakeChildWindowRequest(ChildWindow window, ChildWindowRequestType request)
        {
            ChildWindowRequest?.Invoke(window, new ChildWindowRequestEventArgs(request));
        }

        public void MakeReportRequest(ReportRequestType type)
        {
            ReportRequest?.Invoke(this, new ReportRequestEventArgs(type));
        }

        // A report saved as fileName in folder filePath; an existing file is replaced only with overwrite.
        public void MakeReportRequest(ReportRequestType type, string fileName, bool overwrite, string filePath)
        {
            string path = null;
            if (!string.IsNullOrEmpty(fileName))
            {
                path = Path.Combine(string.IsNullOrEmpty(filePath) ? ConfigManager.UsersFileInfo.CustReportsDirPath : filePath, fileName);
                if (!overwrite)
                    path = UniquePath(path);
            }
            ReportRequest?.Invoke(this, new ReportRequestEventArgs(type, path));
        }

        // Asks the shell for a dialog; false (and a log line) when no shell shows it.
        internal bool RequestShellDialog(ShellDialogRequestEventArgs request)
        {
            ShellDialogRequest?.Invoke(this, request);
            if (!request.Handled)
                AppLogger.LogMessage(LoggingCategory.Warning, "No shell to show the dialog " + request.Dialog);
            return request.Handled && request.Accepted;
        }

        #endregion

        public TemporaryCalibration ActiveCalibrationSession
        {
            get { return _ActiveCalibrationSession; }
            private set { Set(ref _ActiveCalibrationSession, value, nameof(ActiveCalibrationSession)); }
        }

        // At program end: saves the settings and the user's disc players (their learned IR codes), closes the workflow.
        public void Close()
        {
            LanguageManager.SelectedLanguageChanged -= LanguageManager_SelectedLanguageChanged;
            CurrentAppSettings.CloseSettings();
            ConfigManager.SaveDVDPlayers();
            CurrentWorkflow?.Dispose();
            CurrentReport?.Dispose();
        }

        private void LanguageManager_SelectedLanguageChanged(object sender, EventArgs e)
        {
            CurrentAppSettings.UI_Preferences.language = LanguageManager.SelectedLanguage.Name;
        }

        private AppHelpContent LoadAppHelp()
        {
            string path;
            if (ConfigManager.LoaderFileInfo.AllXmlNodes.TryGetValue("AppHelpFile", out path) && File.Exists(path))
            {
                try
                {
                    return (AppHelpContent)CalXML_Writer.GetSerializedData(typeof(AppHelpContent), path);
                }
                catch (InvalidOperationException ex)
                {
                    AppLogger.WriteExceptionMessage(ex);
                }
            }
            return new AppHelpContent();
        }

        private static string UniquePath(string path)
        {
            var dir = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            for (int i = 2; File.Exists(path); i++)
                path = Path.Combine(dir, name + " (" + i + ")" + ext);
            return path;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
