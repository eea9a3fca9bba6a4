using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One source of report data: a named choice of workflow context(s) (DataSourceProp) and the copy of their data taken
    /// when the report is generated (ReportData, SelectedReportData), which the report pages show.
    /// </summary>
    public class ReportSource : INotifyPropertyChanged, IDisposable
    {
        private readonly Workflow _Workflow;
        private readonly ObservableCollection<IContextInfo> _SelectedReportData = new ObservableCollection<IContextInfo>();
        private CalContext _ReportData;

        public event PropertyChangedEventHandler PropertyChanged;

        public TitleProperty TitleProp { get; private set; }
        public DataSourceProperty DataSourceProp { get; private set; }
        public ReadOnlyObservableCollection<IContextInfo> SelectedReportData { get; private set; }

        public IContextInfo ReportData
        {
            get { return _ReportData; }
        }

        public ReportSource(Workflow workflow, string title)
            : this(workflow, new XML_ReportSource() { Title = title }, WorkflowSaveRestoreTypes.WorkflowOnly)
        {
        }

        public ReportSource(Workflow workflow, XML_ReportSource savedData, WorkflowSaveRestoreTypes restoreType)
        {
            _Workflow = workflow;
            SelectedReportData = new ReadOnlyObservableCollection<IContextInfo>(_SelectedReportData);
            TitleProp = new TitleProperty(workflow.LXML) { Title = savedData.Title };

            DataSourceProp = new DataSourceProperty(workflow, workflow);
            ChildWindowSaved properties = new ChildWindowSaved() { Properties = savedData.Properties ?? new System.Collections.Generic.List<ChildWindowSavedProperty>() };
            TitleProp.RestoreData(properties);
            DataSourceProp.RestoreData(properties);

            _ReportData = NewReportContext();
            if (restoreType == WorkflowSaveRestoreTypes.WorkflowAndData && savedData.ReportData != null)
            {
                _ReportData.RestoreSerializedData(savedData.ReportData, restoreProgress: -1);
            }
            _SelectedReportData.Add(_ReportData);
        }

        private CalContext NewReportContext()
        {
            IOptionParent options = _Workflow.ColorspaceOptions.GetChildOptions("Report source " + TitleProp.Title,
                WorkflowColorspaceProperties.LayoutSettableColorspaceOptions, WorkflowColorspaceProperties.IsolateLevelsOptions);
            CalContext context = _Workflow.MainAppContext.TheContextManager.GetNewContext(options);
            context.Name = TitleProp.Title;
            return context;
        }

        private static void CopyData(CalContext from, CalContext to)
        {
            to.RestoreSerializedData(from.GetSerializedData(), restoreProgress: -1);
        }

        /// <summary>
        /// Copies the data of the chosen workflow context(s) into the report data.
        /// </summary>
        public void ImportData()
        {
            IContextInfo[] sources = DataSourceProp.MultiModeEnabled && DataSourceProp.SelectedContexts != null
                ? DataSourceProp.SelectedContexts.ToArray()
                : new IContextInfo[] { DataSourceProp.CurrentContext };

            foreach (IContextInfo old in _SelectedReportData.Where(c => c != _ReportData).ToArray())
            {
                _Workflow.MainAppContext.TheContextManager.RemoveContext((CalContext)old);
            }
            _SelectedReportData.Clear();
            _ReportData.ClearData();

            for (int i = 0; i < sources.Length; i++)
            {
                CalContext source = sources[i] as CalContext;
                CalContext target = i == 0 ? _ReportData : NewReportContext();
                if (source != null)
                {
                    CopyData(source, target);
                }
                _SelectedReportData.Add(target);
            }
            if (sources.Length == 0)
            {
                _SelectedReportData.Add(_ReportData);
            }
            OnPropertyChanged(nameof(ReportData));
            OnPropertyChanged(nameof(SelectedReportData));
        }

        public XML_ReportSource GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            ChildWindowSaved properties = new ChildWindowSaved();
            DataSourceProp.SaveData(properties);
            XML_ReportSource xmlData = new XML_ReportSource() { Title = TitleProp.Title, Properties = properties.Properties };
            if (saveType == WorkflowSaveRestoreTypes.WorkflowAndData)
            {
                xmlData.ReportData = _ReportData.GetSerializedData();
            }
            return xmlData;
        }

        public override string ToString()
        {
            return TitleProp.Title;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            foreach (IContextInfo context in _SelectedReportData.Where(c => c != _ReportData).ToArray())
            {
                _Workflow.MainAppContext.TheContextManager.RemoveContext((CalContext)context);
            }
            _SelectedReportData.Clear();
            if (_ReportData != null)
            {
                _Workflow.MainAppContext.TheContextManager.RemoveContext(_ReportData);
                _ReportData = null;
            }
            DataSourceProp.Dispose();
            TitleProp.Dispose();
            PropertyChanged = null;
        }
    }
}
