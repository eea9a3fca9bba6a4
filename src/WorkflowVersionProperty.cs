using System.ComponentModel;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Shows and edits the workflow's version (major, minor, build; the revision counts saves). The version itself
    /// is saved with the workflow file, so this property saves nothing of its own.
    /// </summary>
    public class WorkflowVersionProperty : PropertiesControlVM
    {
        private WorkflowBase _Workflow;

        public WorkflowVersionProperty(WorkflowBase workflow)
        {
            _Workflow = workflow;
            _Workflow.PropertyChanged += Workflow_PropertyChanged;
        }

        private void Workflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "WorkflowVersion")
            {
                OnPropertyChanged("WorkflowVersion");
                OnPropertyChanged("MajorVersion");
                OnPropertyChanged("MinorVersion");
                OnPropertyChanged("BuildVersion");
                OnPropertyChanged("RevisionVersion");
            }
        }

        public string WorkflowVersion { get { return _Workflow.WorkflowVersion; } }

        public int MajorVersion { get { return _Workflow.MajorVersion; } set { _Workflow.MajorVersion = value; } }

        public int MinorVersion { get { return _Workflow.MinorVersion; } set { _Workflow.MinorVersion = value; } }

        public int BuildVersion { get { return _Workflow.BuildVersion; } set { _Workflow.BuildVersion = value; } }

        public int RevisionVersion { get { return _Workflow.RevisionVersion; } }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
        }

        protected override void DisposeManaged()
        {
            if (_Workflow != null)
            {
                _Workflow.PropertyChanged -= Workflow_PropertyChanged;
            }
            _Workflow = null;
            base.DisposeManaged();
        }
    }
}
