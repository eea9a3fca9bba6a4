using System;
using Cal.CalIO;

namespace CalAppPlatform
{
    public enum CalMAN_Directories
    {
        DOCUMENTS,
        Workflow,
        CustomWorkflow,
        Reports,
        CustomReports,
        Logs,
        Calibrations,
        LUTs,
        Program
    }

    // Starts the program's platform: the configuration (data folder and loader files) and the log. One per program.
    public class Bootstrapper
    {
        private static Bootstrapper _Instance;

        public Bootstrapper(ConfigurationManager configManager)
        {
            ConfigManager = configManager ?? throw new ArgumentNullException(nameof(configManager));
            ConfigManager.UsersFileInfo.CreateFolders();
            Logger.LogFolder = ConfigManager.UsersFileInfo.LoggingDir.FullName;
        }

        // The running program's bootstrapper, made on first use with the default configuration.
        public static Bootstrapper Instance
        {
            get { return _Instance ?? (_Instance = new Bootstrapper(new ConfigurationManager())); }
            set { _Instance = value; }
        }

        public ConfigurationManager ConfigManager { get; private set; }

        public LogWriter Logger { get { return AppLogger.Logger; } }

        public static string GetSpecialPath(CalMAN_Directories directory)
        {
            var files = Instance.ConfigManager.UsersFileInfo;
            switch (directory)
            {
                // with its separator at the end: WORKFLOW.Load_Report joins "%DOCUMENTS%\name" to it by concatenation
                case CalMAN_Directories.DOCUMENTS: return files.DataFolder.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                case CalMAN_Directories.Workflow: return files.WorkflowDirPath;
                case CalMAN_Directories.CustomWorkflow: return files.CustWorkflowDirPath;
                case CalMAN_Directories.Reports: return files.ReportsDirPath;
                case CalMAN_Directories.CustomReports: return files.CustReportsDirPath;
                case CalMAN_Directories.Logs: return files.LoggingDir.FullName;
                case CalMAN_Directories.Calibrations: return files.CalibrationsDirPath;
                case CalMAN_Directories.LUTs: return files.LUT_DirPath;
                case CalMAN_Directories.Program: return AppDomain.CurrentDomain.BaseDirectory;
                default: throw new ArgumentOutOfRangeException(nameof(directory));
            }
        }
    }
}
