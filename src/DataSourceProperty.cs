using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Data source of a child window in a workflow: by default the context of the component holding the window;
    /// otherwise another context of the workflow, found by its index path, plus (multi mode) more contexts to compare.
    /// </summary>
    public class DataSourceProperty : DataSourcePropertyBase
    {
        public const string PATH_KEY = "DataSourcePath";
        public const string MULTI_PATH_KEY = "DataSourceMultiPath";
        public const string MULTI_MODE_KEY = "DataSourceMultiMode";

        private readonly Workflow _Workflow;
        private WorkflowComponent _ContainingComponent;
        private string _PathString = "";
        private string _MultiPathString = "";
        private IContextInfo _CurrentContext;
        private readonly ObservableCollection<IContextInfo> _Selected = new ObservableCollection<IContextInfo>();

        public DataSourceProperty(Workflow parentWorkflow, WorkflowComponent containingComponent)
        {
            _Workflow = parentWorkflow;
            _ContainingComponent = containingComponent;
            SelectedContexts = new ReadOnlyObservableCollection<IContextInfo>(_Selected);
            if (_ContainingComponent != null)
            {
                _ContainingComponent.PropertyChanged += ContainingComponent_PropertyChanged;
            }
            ResolveContexts();
        }

        private void ContainingComponent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // the component's own context is made after it, and a layout's follows its selected page
            if (string.IsNullOrEmpty(_PathString) && _ContainingComponent != null && _ContainingComponent.GetSelectedContext() != _CurrentContext)
            {
                ResolveContexts();
            }
        }

        public override IContextInfo CurrentContext
        {
            get { return _CurrentContext; }
            set
            {
                if (_CurrentContext != value)
                {
                    _CurrentContext = value;
                    OnPropertyChanged("CurrentContext");
                }
            }
        }

        public override ReadOnlyObservableCollection<IContextInfo> SelectedContexts { get; protected set; }

        public override string PathString
        {
            get { return _PathString; }
            set { SetPath(ref _PathString, value, "PathString"); }
        }

        public override string MultiPathString
        {
            get { return _MultiPathString; }
            set { SetPath(ref _MultiPathString, value, "MultiPathString"); }
        }

        private void SetPath(ref string field, string value, string name)
        {
            value = value ?? "";
            if (field != value)
            {
                field = value;
                OnPropertyChanged(name);
                ResolveContexts();
            }
        }

        /// <summary>
        /// Finds the current context (the chosen path, else the containing component's context) and the selected ones.
        /// A path that does not resolve (yet) falls back to the component's context and is kept for the next try.
        /// </summary>
        public void ResolveContexts()
        {
            IContextInfo current = FindContext(_PathString) ?? _ContainingComponent?.GetSelectedContext();
            var selected = new List<IContextInfo>();
            if (current != null)
            {
                selected.Add(current);
            }
            if (MultiModeEnabled)
            {
                foreach (string path in _MultiPathString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var context = FindContext(path);
                    if (context != null && !selected.Contains(context))
                    {
                        selected.Add(context);
                    }
                }
            }
            CurrentContext = current;
            if (!selected.SequenceEqual(_Selected))
            {
                _Selected.Clear();
                selected.ForEach(_Selected.Add);
                OnPropertyChanged("SelectedContexts");
            }
        }

        private IContextInfo FindContext(string path)
        {
            CalContext found;
            if (!string.IsNullOrEmpty(path) && WorkflowContextIndex.TryFindContextFromPath(_Workflow, path, out found))
            {
                return found;
            }
            return null;
        }

        public override bool MultiModeEnabled
        {
            get { return base.MultiModeEnabled; }
            set
            {
                if (base.MultiModeEnabled != value)
                {
                    base.MultiModeEnabled = value;
                    ResolveContexts();
                }
            }
        }

        public override void PromptNewContext()
        {
            if (_Workflow == null)
            {
                return;
            }
            var selector = UI_Provider.NewSourceSelector(_Workflow, SelectedContexts.ToArray(), MultiModeEnabled ? DataSourceMode.Multiple : DataSourceMode.Single);
            if (selector.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            var chosen = selector.SelectedContexts.Where(c => c.Index != null).Select(c => c.Index.ToString()).ToList();
            if (chosen.Count == 0 && selector.SelectedHistory != null)
            {
                WorkflowContextIndex index;
                if (_Workflow.TryFindIndex(selector.SelectedHistory.calContext, out index))
                {
                    chosen.Add(index.ToString());
                }
            }
            if (chosen.Count > 0)
            {
                _MultiPathString = string.Join(";", chosen.Skip(1));
                PathString = chosen[0];
                OnPropertyChanged("MultiPathString");
                ResolveContexts();
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
            {
                return;
            }
            ChildWindowSavedProperty prop;
            if (restoreData.Properties.TryFindNode(MULTI_MODE_KEY, out prop) && bool.TryParse(prop.Value, out bool multiMode))
            {
                base.MultiModeEnabled = multiMode;
            }
            if (restoreData.Properties.TryFindNode(MULTI_PATH_KEY, out prop))
            {
                _MultiPathString = prop.Value ?? "";
            }
            if (restoreData.Properties.TryFindNode(PATH_KEY, out prop))
            {
                _PathString = prop.Value ?? "";
            }
            ResolveContexts();
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            if (!string.IsNullOrEmpty(_PathString))
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(PATH_KEY, _PathString));
            }
            if (!string.IsNullOrEmpty(_MultiPathString))
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(MULTI_PATH_KEY, _MultiPathString));
                saveData.Properties.Add(new ChildWindowSavedProperty(MULTI_MODE_KEY, MultiModeEnabled.ToString()));
            }
        }

        protected override void DisposeManaged()
        {
            if (_ContainingComponent != null)
            {
                _ContainingComponent.PropertyChanged -= ContainingComponent_PropertyChanged;
            }
            _ContainingComponent = null;
            _Selected.Clear();
            base.DisposeManaged();
        }
    }
}
