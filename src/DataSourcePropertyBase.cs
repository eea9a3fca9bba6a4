using System.Collections.ObjectModel;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Where a child window takes its data from: the current context and, in multi mode, all the selected contexts.
    /// DataSourceProperty serves workflows, ReportSourceProperty serves reports.
    /// </summary>
    public abstract class DataSourcePropertyBase : PropertiesControlVM
    {
        private bool _MultiModeEnabled;

        public abstract IContextInfo CurrentContext { get; set; }

        public abstract ReadOnlyObservableCollection<IContextInfo> SelectedContexts { get; protected set; }

        /// <summary>
        /// Whether more than one context may be selected (charts compare several data sets).
        /// </summary>
        public virtual bool MultiModeEnabled
        {
            get { return _MultiModeEnabled; }
            set
            {
                if (_MultiModeEnabled != value)
                {
                    _MultiModeEnabled = value;
                    OnPropertyChanged("MultiModeEnabled");
                }
            }
        }

        /// <summary>
        /// Index path (CONTEXT[c][l][h]) of the chosen context; empty for the window's own context.
        /// </summary>
        public abstract string PathString { get; set; }

        /// <summary>
        /// Index paths of all selected contexts, separated by ';'.
        /// </summary>
        public virtual string MultiPathString
        {
            get { return ""; }
            set { }
        }

        /// <summary>
        /// Lets the user choose the source context(s).
        /// </summary>
        public abstract void PromptNewContext();
    }
}
