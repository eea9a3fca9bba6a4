using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cal.CalDB;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The report sources of a workflow and what a generated report shows beside them: the time of the report, the
    /// user fields and the calibration session as they were when the data was imported (WORKFLOW.GENERATE_REPORT).
    /// </summary>
    public class ReportSourcesManager : IUserFieldSource, INotifyPropertyChanged, IDisposable
    {
        private readonly Workflow _Workflow;
        private DateTimeSource _ReportTime;
        private TemporaryCalibration _ReportSessionData;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<ReportSource> AvailableReportSources { get; private set; }

        public WorkflowUserFields UserFieldSource { get; private set; }

        public DateTimeSource ReportTime
        {
            get { return _ReportTime; }
            private set { _ReportTime = value; OnPropertyChanged(nameof(ReportTime)); }
        }

        public TemporaryCalibration ReportSessionData
        {
            get { return _ReportSessionData; }
            private set { _ReportSessionData = value; OnPropertyChanged(nameof(ReportSessionData)); }
        }

        public ReportSourcesManager(Workflow workflow, XML_ReportSourceManager savedData, WorkflowSaveRestoreTypes restoreType)
        {
            _Workflow = workflow;
            AvailableReportSources = new ObservableCollection<ReportSource>();
            UserFieldSource = new WorkflowUserFields();

            if (savedData != null)
            {
                foreach (XML_ReportSource source in savedData.ReportSources)
                {
                    AvailableReportSources.Add(new ReportSource(workflow, source, restoreType));
                }
                if (restoreType == WorkflowSaveRestoreTypes.WorkflowAndData && savedData.userfields != null)
                {
                    UserFieldSource.ResotoreFields(savedData.userfields);
                }
            }
            // Report pages always have a source to show
            if (AvailableReportSources.Count == 0)
            {
                AddNewSource();
            }
            DateTime reportTime = restoreType == WorkflowSaveRestoreTypes.WorkflowAndData && savedData?.ReportTime != null
                ? savedData.ReportTime.Value : DateTime.Now;
            ReportTime = new DateTimeSource(reportTime);
        }

        public ReportSource AddNewSource()
        {
            ReportSource source = new ReportSource(_Workflow, Localizer.LOC("REPORT_SOURCE") + " " + (AvailableReportSources.Count + 1));
            AvailableReportSources.Add(source);
            return source;
        }

        public bool RemoveSource(ReportSource source)
        {
            if (AvailableReportSources.Count <= 1 || !AvailableReportSources.Remove(source)) return false;
            source.Dispose();
            return true;
        }

        /// <summary>
        /// Takes the report's copy of the data, user fields and session now.
        /// </summary>
        public void ImportData()
        {
            foreach (ReportSource source in AvailableReportSources)
            {
                source.ImportData();
            }
            UserFieldSource.ResotoreFields(_Workflow.UserFieldSource.GetSave());
            ReportSessionData = _Workflow.MainAppContext.ActiveCalibrationSession;
            ReportTime = new DateTimeSource(DateTime.Now);
        }

        public XML_ReportSourceManager GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            XML_ReportSourceManager xmlData = new XML_ReportSourceManager();
            foreach (ReportSource source in AvailableReportSources)
            {
                xmlData.ReportSources.Add(source.GetSaveData(saveType));
            }
            if (saveType == WorkflowSaveRestoreTypes.WorkflowAndData)
            {
                xmlData.userfields = UserFieldSource.GetSave();
                xmlData.ReportTime = ReportTime?.Time;
            }
            return xmlData;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            foreach (ReportSource source in AvailableReportSources.ToArray())
            {
                source.Dispose();
            }
            AvailableReportSources.Clear();
            UserFieldSource.Dispose();
            PropertyChanged = null;
        }
    }
}
