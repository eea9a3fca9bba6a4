using System;
using System.IO;

namespace CalAppPlatform
{
    // The folders and files the program keeps under its data folder (settings, identity, logs, workflows, reports, records...).
    public class UsersFileInfo
    {
        public UsersFileInfo(string dataFolder)
        {
            if (string.IsNullOrWhiteSpace(dataFolder))
                throw new ArgumentNullException(nameof(dataFolder));
            DataFolder = Path.GetFullPath(dataFolder);
        }

        public string DataFolder { get; private set; }

        public string SettingsFilePath { get { return Path.Combine(DataFolder, "Settings.xml"); } }
        public string IdentityFilePath { get { return Path.Combine(DataFolder, "Identity.xml"); } }
        public string CompanyInfoPath { get { return Path.Combine(DataFolder, "CompanyInfo.xml"); } }
        public string CalibratorInfoPath { get { return Path.Combine(DataFolder, "CalibratorInfo.xml"); } }
        public string LicensePath { get { return Path.Combine(DataFolder, "License"); } }
        public string LicenseCachePath { get { return Path.Combine(LicensePath, "Cache"); } }
        public string ProfilesDirPath { get { return Path.Combine(DataFolder, "Meter Profiles"); } }
        public string WorkflowDirPath { get { return Path.Combine(DataFolder, "Workflows"); } }
        public string CustWorkflowDirPath { get { return Path.Combine(WorkflowDirPath, "Custom"); } }
        public string ReportsDirPath { get { return Path.Combine(DataFolder, "Reports"); } }
        public string CustReportsDirPath { get { return Path.Combine(ReportsDirPath, "Custom"); } }
        public string CDFX_DirPath { get { return Path.Combine(DataFolder, "CDFX"); } }
        public string LUT_DirPath { get { return Path.Combine(DataFolder, "LUTs"); } }
        public string CalibrationsDirPath { get { return Path.Combine(DataFolder, "Calibrations"); } }
        public string ColorSetsDirPath { get { return Path.Combine(DataFolder, "Color Sets"); } }
        public string WorkstationFilePath { get { return Path.Combine(DataFolder, "Workstation.xml"); } }
        public string DB_DefinitionsPath { get { return Path.Combine(DataFolder, "DB_Definitions.xml"); } }
        public DirectoryInfo LoggingDir { get { return new DirectoryInfo(Path.Combine(DataFolder, "Logs")); } }

        // Creates the folders that do not exist yet.
        public void CreateFolders()
        {
            foreach (var dir in new[] { DataFolder, LicensePath, ProfilesDirPath, WorkflowDirPath, CustWorkflowDirPath, ReportsDirPath,
                CustReportsDirPath, CDFX_DirPath, LUT_DirPath, CalibrationsDirPath, ColorSetsDirPath, LoggingDir.FullName })
            {
                Directory.CreateDirectory(dir);
            }
        }
    }
}
