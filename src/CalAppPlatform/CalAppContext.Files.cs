using System;
using System.IO;
using System.Windows.Forms;
using Cal.CalDB;
using Cal.CalIO;
using CalMAN_Workflow;

namespace CalAppPlatform
{
    // Workflow, report and calibration files; target files; the workflow's JSON export.
    public partial class CalAppContext
    {
        public const string CalibrationFileExtension = ".calwf";

        // Folder a calibration is saved to (empty: the calibrations folder), whether saving asks the user, and whether the save
        // was asked for by a workflow action.
        public string FolderLocation { get; set; }
        public bool Prompt { get; set; } = true;
        public bool IsSaveDataAction { get; set; }

        // True once the session's calibration file exists (a save can then overwrite it).
        public bool IsSessionStarted
        {
            get { return !string.IsNullOrEmpty(ActiveCalibrationSession.CalibrationFileNameFullPath); }
        }

        public void NewWorkflow()
        {
            SetWorkflow(new Workflow(this));
        }

        // Opens a workflow file; a calibration file brings its data along.
        public void LoadWorkFlowFromFile(string path)
        {
            if (!CheckFileExists(path))
                return;
            var restore = string.Equals(Path.GetExtension(path), CalibrationFileExtension, StringComparison.OrdinalIgnoreCase)
                ? WorkflowSaveRestoreTypes.WorkflowAndData : WorkflowSaveRestoreTypes.WorkflowOnly;
            var splash = UI_Provider.Provider?.NewWorkflowSplash();
            SetWorkflow(Workflow.LoadFromFile(path, this, restore, splash, null));
            CurrentAppSettings.UI_Preferences.LastWorkflowPath = Path.GetFullPath(path);
            AppLogger.LogMessage(LoggingCategory.Information, "Workflow loaded: " + path);
        }

        public void LoadReportFromFile(string path)
        {
            if (!CheckFileExists(path))
                return;
            var splash = UI_Provider.Provider?.NewWorkflowSplash();
            var old = CurrentReport;
            CurrentReport = ReportWorkflow.LoadFromFile(path, this, WorkflowSaveRestoreTypes.WorkflowOnly, splash, null);
            old?.Dispose();
            PerformDeferredActions();
            CurrentAppSettings.UI_Preferences.LastReportPath = Path.GetFullPath(path);
            AppLogger.LogMessage(LoggingCategory.Information, "Report loaded: " + path);
        }

        // Saves the calibration where FolderLocation says without asking when Prompt is off; else the shell's save dialog picks.
        public void ShowSaveCalibration()
        {
            try
            {
                var suggested = NewCalibrationPath();
                if (!Prompt && !string.IsNullOrEmpty(FolderLocation))
                {
                    SaveActiveCalTo(suggested);
                    return;
                }
                var request = new ShellDialogRequestEventArgs(ShellDialogs.SaveCalibration, ActiveCalibrationSession, suggested, IsSaveDataAction);
                if (RequestShellDialog(request))
                    SaveActiveCalTo(request.Result as string ?? suggested);
            }
            finally
            {
                IsSaveDataAction = false;
            }
        }

        // Saves the workflow with its data as the session's calibration file: over the last one with overwrite, else a new file.
        public void SaveActiveCal(bool overwrite)
        {
            var path = overwrite && IsSessionStarted ? ActiveCalibrationSession.CalibrationFileNameFullPath : NewCalibrationPath();
            SaveActiveCalTo(path);
        }

        private void SaveActiveCalTo(string path)
        {
            if (CurrentWorkflow == null)
                throw new InvalidOperationException("No workflow is open.");
            CurrentWorkflow.SaveToFile(path, WorkflowSaveRestoreTypes.WorkflowAndData);
            ActiveCalibrationSession.CalibrationFileNameFullPath = Path.GetFullPath(path);
            CalDB.SaveCalibration(ActiveCalibrationSession);
            AppLogger.LogMessage(LoggingCategory.Information, "Calibration data saved: " + path);
        }

        private string NewCalibrationPath()
        {
            var folder = string.IsNullOrEmpty(FolderLocation) ? CalDB.CalibrationsFolder : ConfigManager.ExpandEnvironmentVariables(FolderLocation);
            var name = ActiveCalibrationSession.Name;
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return UniquePath(Path.Combine(folder, name + CalibrationFileExtension));
        }

        // Writes the workflow, session and settings as JSON (to the custom reports folder when no path is given).
        public void ExportJSON(string path)
        {
            if (string.IsNullOrEmpty(path))
                path = UniquePath(Path.Combine(ConfigManager.UsersFileInfo.CustReportsDirPath, ActiveCalibrationSession.Name + ".json"));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            WorkflowJSON.ExportToJSON(this, path);
            AppLogger.LogMessage(LoggingCategory.Information, "JSON exported: " + path);
        }

        // Saves the current context's colour-space targets to a target file the user picks.
        public void ExportTargets()
        {
            if (CurrentIOContext == null)
                return;
            var request = new ShellDialogRequestEventArgs(ShellDialogs.SaveFile, "Colorspace targets (*.ctfx)|*.ctfx");
            if (!RequestShellDialog(request) || !(request.Result is string path))
                return;
            try
            {
                CalXML_Writer.WriteXMLString(path, ConfigurationManager.ExportTargets(CurrentIOContext.Options));
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("FILE_WRITTEN").Replace("{0}", path), "", MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("FILE_NOT_WRITTEN").Replace("{0}", path), "", MessageBoxIcon.Error);
            }
        }

        // Sets the current context's targets from a target file the user picks, and keeps them as the workstation's targets.
        public void ImportTargets()
        {
            ImportTargets("Colorspace targets (*.ctfx)|*.ctfx");
        }

        private void ImportTargets(string filter)
        {
            if (CurrentIOContext == null)
                return;
            var request = new ShellDialogRequestEventArgs(ShellDialogs.OpenFile, filter);
            if (!RequestShellDialog(request) || !(request.Result is string path))
                return;
            try
            {
                var xml = (FullColorspaceTargets_XML)CalXML_Writer.GetSerializedData(typeof(FullColorspaceTargets_XML), path);
                var targets = new FullColorspaceTargets(xml);
                CurrentIOContext.Options.SetFromTargets(targets);
                ActiveCalibrationSession.Workstation.AuxData.Targets = targets;
                ActiveCalibrationSession.Workstation.SaveChanges();
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("FILE_IMPORT_OK").Replace("{0}", path), "", MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("FILE_IMPORT_NG").Replace("{0}", path), "", MessageBoxIcon.Error);
            }
        }

        private void SetWorkflow(Workflow workflow)
        {
            var old = CurrentWorkflow;
            CurrentWorkflow = workflow;
            CurrentIOContext = workflow?.GetSelectedContext();
            old?.Dispose();
            // Until a report is loaded, the current report is a blank one (workflow actions put images into it too).
            if (CurrentReport == null && workflow != null)
                CurrentReport = new ReportWorkflow(this);
            PerformDeferredActions();
        }

        // The enter actions buffered while a workflow was opening (those of the page it opens on) run now, in order.
        private static void PerformDeferredActions()
        {
            var deferred = AppActions.DeferredActions;
            AppActions.DeferredActions = null;
            deferred?.ForEach(a => AppActions.PerformAction(a.Item1, a.Item2, a.Item3));
        }

        private bool CheckFileExists(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                return true;
            UI_IUserInteraction.ShowUserMessage(Localizer.LOC("ERROR_FILE_NOT_FOUND") + " " + path, Localizer.LOC("ERROR"), MessageBoxIcon.Error);
            return false;
        }
    }
}
