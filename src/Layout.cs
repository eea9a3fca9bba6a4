/*
 * Holds a layout's ordered data histories and tracks which one is selected, along with the
 * layout-level options: pattern suppression, button mode, help page, colorspace options and
 * visibility. The first constructor builds a fresh layout with one empty history. The second
 * rebuilds the histories from saved XML, throws when none result, and then restores the layout's
 * own properties. The suppression check reaches the global source response when the layout is
 * entered or the source response is swapped on the hot path. It reaches the selected history's
 * context when the check changes. GetSaveData writes the same state back, and ManagedDispose
 * unhooks the handlers and disposes every history.
 */
using Cal.CalIO;
using CalAppPlatform;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq;

namespace CalMAN_Workflow
{
    public class Layout : LayoutReportBase, IVisibilityWorkflowComponent, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Wraps LayoutColorspaceOptions, so BuildLayoutOptions must run after that object is
        /// assigned; both constructors keep that order.
        /// </summary>
        public ColorspaceOptionsProperty ColorspaceOptionsProp { get; private set; }

        /// <summary>
        /// Gets the check box for enabling and disabling the display processing of Pattern Sequences.
        /// </summary>
        private CheckBoxProperty _SupressPatterns;
        /// <summary>
        /// Created in BuildLayoutOptions and listed in CheckBoxProps rather than _Properties; the
        /// restore constructor reloads its state from the saved layout properties.
        /// </summary>
        public CheckBoxProperty SupressPatterns { get { return _SupressPatterns; } }

        private LayoutButtonModeProperty _HideDefaultButtons;
        /// <summary>
        /// Created in BuildLayoutOptions, added to _Properties, and restored from the saved layout
        /// properties at the end of the restore constructor.
        /// </summary>
        public LayoutButtonModeProperty HideDefaultButtons { get { return _HideDefaultButtons; } }

        /// <summary>
        /// Gets a setter to set whether to override the parent workflow gamut.
        /// </summary>
        private bool _OverrideGamut = false;
        /// <summary>
        /// retrieval method to return the sersed global state of this layout.
        /// </summary>
        public IOptionParent LayoutColorspaceOptions { get; private set; }

        /// <summary>
        /// Helpfile active URL.
        /// </summary>
        public LayoutHelpSelectorProperty LayoutHelp { get; private set; }

        /// <summary>
        /// Null until InitContextComponents runs, because it is built there after the base
        /// initialization rather than in BuildLayoutOptions.
        /// </summary>
        public VisibilityBoolLogicProperty VisibilityProp { get; private set; }

        // IDisplayContainer interface
        public bool HasVisibleChildren { get { return true; } }
        #endregion

        /// <summary>
        /// Returns if this workflow has been enabled to have its own gamut and gamma. This is disabled, but will force the parent to use the layout settings instead.
        /// </summary>
        public bool OverrideGamut
        {
            get
            {
                return _OverrideGamut;
            }
            set
            {
                // Only stores the flag for GetSaveData and notifies; the option set that includes
                // gamut and gamma is chosen only when a layout is restored with the saved flag
                // set.
                _OverrideGamut = value;
                OnPropertyChanged("OverrideGamut");
            }
        }

        /// <summary>
        /// IsReportSource and LayoutToolTip are recomputed from GetReportSource on every read, so
        /// raising both names makes bindings query the report list again.
        /// </summary>
        public void NotifyReportSourceChange()
        {
            OnPropertyChanged("IsReportSource");
            OnPropertyChanged("LayoutToolTip");
        }

        /// <summary>
        /// Gives a result only in design mode with a Workflow parent: it looks up the index of the
        /// selected history's context, turns it into a path string, and returns the first report
        /// whose single path equals it or whose multi-path string contains it. SelectedHistory must
        /// be set first.
        /// </summary>
        private ReportSource GetReportSource()
        {
            Workflow baseWorkflow = ParentWorkflow as Workflow;
            if (baseWorkflow != null && baseWorkflow.DesignMode.EffectiveCheck)
            {
                WorkflowContextIndex index;
                if (baseWorkflow.TryFindIndex(SelectedHistory.calContext, out index))
                {
                    string path = index.ToString();
                    return baseWorkflow.ReportsManager.AvailableReportSources.FirstOrDefault(rep => rep.DataSourceProp.PathString.Equals(path) || rep.DataSourceProp.MultiPathString.Contains(path));
                }
            }
            return null;
        }

        public bool IsReportSource
        {
            get
            {
                // Runs the full report search on each read.
                return GetReportSource() != null;
            }
        }

        public string LayoutToolTip
        {
            get
            {
                // Falls back to an empty string when no report uses this layout, so the tooltip
                // binding never receives null.
                return GetReportSource()?.TitleProp.ToString() ?? "";
            }
        }

        #region Constructors

        /// <summary>
        /// Order matters: the options take the title, and AddNewDataHistory makes an empty first
        /// history because _History is still empty. That history is selected before the options and
        /// context components are built. The parent workflow is assumed to be a Workflow.
        /// </summary>
        public Layout(CalAppContext mainAppContext, WorkflowComponent parent) : base(mainAppContext, parent)
        {
            LayoutColorspaceOptions = (ParentWorkflow as Workflow).ColorspaceOptions.GetChildOptions("Layout " + TitleProp.Title, WorkflowColorspaceProperties.LayoutSettableColorspaceOptions, WorkflowColorspaceProperties.IsolateLevelsOptions);
            AddNewDataHistory();
            SelectedHistory = History[0];
            BuildLayoutOptions();
            InitContextComponents(null);
        }

        /// <summary>
        /// Restores a saved layout; savedData is read before its null check, so callers must pass a
        /// non-null value.
        /// </summary>
        public Layout(XML_Layout savedData, CalAppContext mainAppContext, WorkflowComponent parent, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash)
            : base(mainAppContext, parent, savedData)
        {
            _OverrideGamut = savedData.OverrideLocalGamut;
            // A saved override flag selects the option set that also carries gamut and gamma;
            // otherwise the plain layout set is used.
            if (_OverrideGamut)
            {
                LayoutColorspaceOptions = (ParentWorkflow as Workflow).ColorspaceOptions.GetChildOptions("Layout " + TitleProp.Title, WorkflowColorspaceProperties.LayoutSettableColorspaceOptionsWithGamutGamma, WorkflowColorspaceProperties.IsolateLevelsOptions);
            }
            else
            {
                LayoutColorspaceOptions = (ParentWorkflow as Workflow).ColorspaceOptions.GetChildOptions("Layout " + TitleProp.Title, WorkflowColorspaceProperties.LayoutSettableColorspaceOptions, WorkflowColorspaceProperties.IsolateLevelsOptions);
            }

            BuildLayoutOptions();
            if (savedData != null)
            {
                // Layout-level saved options win; otherwise the first saved history's context
                // options are applied to the layout instead.
                if (savedData.LayoutColorspaceOptions != null)
                {
                    LayoutColorspaceOptions.RestoreSerializedData(savedData.LayoutColorspaceOptions);
                }
                else if (savedData.History[0].saveData != null && savedData.History[0].saveData.ContextOptions != null)
                {
                    LayoutColorspaceOptions.RestoreSerializedData(savedData.History[0].saveData.ContextOptions);
                }

                if (splash != null)
                {
                    splash.Status = Localizer.LOC("INIT_LOADING_LAYOUT") + TitleProp.Title;
                }
                if (savedData.History != null)
                {
                    // Each saved history is built with the same restore type and wired to this
                    // layout before being added, keeping the saved order.
                    foreach (XML_DataHistory hist in savedData.History)
                    {
                        DataHistory his = new DataHistory(hist, mainAppContext, this, restoreType);
                        AddChildComponentEvents(his);
                        _History.Add(his);
                    }
                }
                else
                {
                    // A saved layout without a history list still gets one fresh history.
                    AddNewDataHistory();
                }
            }

            // An empty saved history list reaches this check with zero histories, so the layout
            // refuses to exist without one.
            if (History.Count == 0)
            {
                throw new System.Exception("historyPage did not conatin any Data History");
            }
            SelectedHistory = History[0];
            InitContextComponents(savedData);
            // The three layout properties restore from a ChildWindowSaved, so the saved layout
            // properties are wrapped in one just for these calls.
            ChildWindowSaved cws;
            cws = new ChildWindowSaved();
            cws.Properties = savedData.Properties;
            SupressPatterns.RestoreData(cws);
            HideDefaultButtons.RestoreData(cws);
            LayoutHelp.RestoreData(cws);
        }

        // IWorkflowComponent has initialization that we do not need to worry about...
        public override void InitContextComponents(IWorklfowComponent_XML savedData)
        {
            // The base setup runs first; the visibility property is then built, restored from
            // saved properties when present, and appended to _Properties.
            base.InitContextComponents(savedData);

            VisibilityProp = new VisibilityBoolLogicProperty(MainAppContext, ParentWorkflow, this);
            if (savedData != null)
            {
                VisibilityProp.RestoreData(savedData.Properties);
            }
            _Properties.Add(VisibilityProp);
        }

        /// <summary>
        /// Only the active layout should have its checkboxes attached to the global objects. We update those properties in real time according
        /// to the features we want to run.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainAppContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Acts only when the global source response itself is replaced, the layout is attached
            // and on the hot path, and a new response exists, so the suppression setting carries
            // over to the new source.
            if (e.PropertyName == "SourceResponse" && Parent != null && IsHotPath() && MainAppContext.GlobalHardware.SourceResponse != null)
            {
                MainAppContext.GlobalHardware.SourceResponse.SupressPatterns = SupressPatterns.EffectiveCheck;
            }
        }

        private void SupressPatterns_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Applied to the selected history's context only when it is a CalContext; other
            // context kinds are left alone.
            if (e.PropertyName == "EffectiveCheck")
            {
                CalContext ctx = SelectedHistory.calContext as CalContext;
                if (ctx != null)
                {
                    ctx.SourceResponse.SupressPatterns = SupressPatterns.EffectiveCheck;
                }
            }
        }

        /// <summary>
        /// vm should be a layout category.
        /// </summary>
        public override bool Active
        {
            // False when the parent is not a LayoutCategory, because the null-conditional
            // comparison then yields null against this.
            get { return (Parent as LayoutCategory)?.SelectedLayout == this; }
        }


        protected override void DoEnterComponent(bool loadComplete, bool inDesignMode)
        {
            // Pushes this layout's suppression setting to the global source before the base entry
            // work runs; DelayButtons is called after it.
            if (MainAppContext.GlobalHardware.SourceResponse != null)
            {
                MainAppContext.GlobalHardware.SourceResponse.SupressPatterns = SupressPatterns.EffectiveCheck;
            }
            base.DoEnterComponent(loadComplete, inDesignMode);
            MainAppContext.DelayButtons();
        }

        protected override void DoExitComponent(bool loadComplete, bool inDesignMode)
        {
            base.DoExitComponent(loadComplete, inDesignMode);
        }
        #endregion

        #region LayoutComponent Methods

        /// <summary>
        /// Sets up the global options structure and the local CheckBoxProperty vms that reference those globals. Also handles GamutGamma options 
        /// if the local layout overrides the workflow settings.
        /// </summary>
        private void BuildLayoutOptions()
        {
            // Each call creates new property objects; both handlers attached here are detached in
            // ManagedDispose.
            _SupressPatterns = new CheckBoxProperty(CheckBoxTypes.SUPRESS_PATTERN);
            _HideDefaultButtons = new LayoutButtonModeProperty();

            ColorspaceOptionsProp = new ColorspaceOptionsProperty(false, LayoutColorspaceOptions, MainAppContext);

            SupressPatterns.PropertyChanged += new PropertyChangedEventHandler(SupressPatterns_PropertyChanged);
            MainAppContext.GlobalHardware.PropertyChanged += new PropertyChangedEventHandler(MainAppContext_PropertyChanged);

            LayoutHelp = new LayoutHelpSelectorProperty(CalAppContext.RoboHelp);

            _Properties.Add(ColorspaceOptionsProp);
            _Properties.Add(HideDefaultButtons);
            _Properties.Add(LayoutHelp);
            CheckBoxProps.CheckBoxes.Add(SupressPatterns);
        }
        #endregion

        #region WorkflowComponent Methods

        /// <summary>
        /// Histories are written in list order, and on restore the first one becomes selected. Base
        /// component fields are added by SaveBaseComponentData.
        /// </summary>
        public override XML_Layout GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            XML_Layout toReturn = new XML_Layout();
            toReturn.Type = XML_LayoutType.Layout;
            toReturn.OverrideLocalGamut = _OverrideGamut;
            foreach (DataHistory item in History)
            {
                toReturn.History.Add(item.GetSaveData(saveType));
            }
            toReturn.LayoutColorspaceOptions = LayoutColorspaceOptions.GetSerializedData();
            SaveBaseComponentData(toReturn);
            return toReturn;
        }

        public override void DoPostRestoreWork(IWorkflowStatusSplash splash)
        {
            if (splash != null)
            {
                splash.Status = Localizer.LOC("INIT_LOADING_WINDOWS") + " " + TitleProp.Title;
            }
            // Each history either queues its child windows on the parent workflow's restore queue
            // or restores them directly when there is no parent workflow.
            foreach (DataHistoryReportPageBase h in _History)
            {
                ((DataHistory)h).DoPostRestoreWork(splash);
            }
        }

        public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e)
        {
            // Requests from senders other than a DataHistory are ignored. ActiveElement changes
            // only for the original request, not for requests passed on from elsewhere.
            if (sender is DataHistory)
            {
                SelectedHistory = sender as DataHistory;
                InnerSelect();
                if (e.IsOriginalRequest)
                {
                    MainAppContext.ActiveElement = SelectedHistory;
                }
            }
        }

        /// <summary>
        /// Changes the lock state for this Layout and cascades that change down to all of this components children's as well
        /// </summary>
        /// <param name="newState"></param>
        public override void SetChildLocks(bool newState)
        {
            if (disposedValue) { return; }
            // A differing own lock changes only the layout's flag; the cascade to histories runs
            // when the flag already matches. For example, an unlocked layout given true locks
            // itself, and a second call with true then locks every history.
            if (LockPosProp.IsLocked != newState)
            {
                LockPosProp.IsLocked = newState;
            }
            else
            {
                foreach (DataHistory h in History)
                {
                    h.SetChildLocks(newState);
                }
            }
        }

        #endregion

        #region Data History Methods

        /// <summary>
        /// Adds a new history to the layout. The first history is created empty; later ones are copied from the
        /// saved data of the first history. The new history gets a unique title and the layout's run type.
        /// </summary>
        public DataHistory AddNewDataHistory()
        {
            DataHistory HistoryToAdd;
            // The first history starts empty. Later ones copy the first history's saved data, then
            // restore their windows and initialize without forcing a reload.
            if (_History.Count == 0)
            {
                HistoryToAdd = new DataHistory(MainAppContext, this);
            }
            else
            {
                HistoryToAdd = new DataHistory((History[0] as DataHistory).GetSaveData(WorkflowSaveRestoreTypes.WorkflowCopyPate), MainAppContext, this, WorkflowSaveRestoreTypes.WorkflowCopyPate);
                HistoryToAdd.DoPostRestoreWork(null);
                HistoryToAdd.DoLocalInit(false);
            }

            // The number starts at count plus one and climbs past taken titles. With two histories
            // titled 1 and 3, it tries 3, finds it taken, and settles on 4.
            int val = _History.Count + 1;
            string title = Localizer.LOC("HISTORY") + " " + val.ToString();
            while (-1 != FindHistoryByName(title))
            {
                val++;
                title = Localizer.LOC("HISTORY") + " " + val.ToString();
            }

            HistoryToAdd.TitleProp.Title = title;
            HistoryToAdd.RunTypeProp.CurrentRunType = this.RunTypeProp.CurrentRunType;
            AddChildComponentEvents(HistoryToAdd);
            _History.Add(HistoryToAdd);
            OnWorkflowReordred();
            return HistoryToAdd;
        }

        private DataHistory _SelectedHistory;
        public override DataHistoryReportPageBase SelectedHistory
        {
            get
            {
                return _SelectedHistory;
            }
            set
            {
                // Ignores null, values that are not a DataHistory, histories not in History, and
                // the current selection. So the selection can't be cleared here, and hot-path
                // events fire only around a real change.
                bool equal = true;
                DataHistory dh = value as DataHistory;
                if (dh != null)
                {
                    if (History.Contains(dh))
                    {
                        if (dh != _SelectedHistory)
                        {
                            OnHotPathChanging(false);
                            _SelectedHistory = dh;
                            OnHotPathChanged(false);
                            equal = false;
                        }
                    }
                }
                if (!equal)
                {
                    OnPropertyChanged("SelectedHistory");
                }
            }
        }

        /// <summary>
        /// Removes the given history from the layout, as long it is not the only history in the layout.
        /// </summary>
        /// <param name="dh"></param>
        /// <returns></returns>
        public bool RemoveHistory(DataHistory dh)
        {
            // Refuses to remove the last remaining history. It returns true whenever more than one
            // history exists, whether or not dh was in the list.
            if (_History.Count > 1)
            {
                int temp = History.IndexOf(dh);
                if (_History.Remove(dh))
                {
                    RemoveChildComponentEvents(dh, true);
                    if (dh == SelectedHistory)
                    {
                        // The selection moves to the history that slid into the removed index, or
                        // to the previous one if the last was removed. With three histories,
                        // removing index 2 leaves two, so History[1] is selected.
                        if (temp < History.Count)
                        {
                            SelectedHistory = History[temp];
                        }
                        else
                        {
                            SelectedHistory = History[temp - 1];
                        }
                    }
                    OnWorkflowReordred();
                    // Disposed only after the reorder notification, so listeners still see a live
                    // object.
                    dh.Dispose();
                }
                return true;
            }
            return false;
        }
        #endregion

        public int GetLayoutIndex()
        {
            // Returns -1 when the parent is not a LayoutCategory or does not list this layout.
            return (Parent as LayoutCategory)?.Layouts.IndexOf(this) ?? -1;
        }

        /// <summary>
        /// Updates all of the children on this page to the current run type
        /// </summary>
        protected override void UpdateChildRunType()
        {
            foreach (DataHistory hist in History)
            {
                // Every history takes the layout's current run type.
                hist.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
            }
        }

        public override void ClearData()
        {
            // Delegates the clearing to each history.
            foreach (DataHistoryReportPageBase hist in History)
            {
                hist.ClearData();
            }
        }

        #region Dispose

        /// <summary>
        /// Releases the event handlers, histories and options held by this layout
        /// </summary>
        protected override void ManagedDispose()
        {
            SupressPatterns.PropertyChanged -= new PropertyChangedEventHandler(SupressPatterns_PropertyChanged);
            MainAppContext.GlobalHardware.PropertyChanged -= new PropertyChangedEventHandler(MainAppContext_PropertyChanged);
            // Iterates a snapshot array instead of _History while each history is unhooked and
            // disposed.
            DataHistory[] temp = _History.Cast<DataHistory>().ToArray();
            foreach (DataHistory h in temp)
            {
                RemoveChildComponentEvents(h, true);
                h.Dispose();
            }
            // The collections and the selection are nulled after disposal, so later reads of
            // History or SelectedHistory return null.
            History = null;
            _History = null;
            _SelectedHistory = null;
            LayoutColorspaceOptions.Dispose();
            LayoutColorspaceOptions = null;
            base.ManagedDispose();
        }
        #endregion


        /// <summary>
        /// Produces the smallest saved layout the restore constructor accepts: a default title
        /// numbered 1 and a single empty history.
        /// </summary>
        public static XML_Layout GetEmptyLayout_XML()
        {
            XML_Layout toReturn = new XML_Layout();
            toReturn.Type = XML_LayoutType.Layout;
            toReturn.Title = Localizer.LOC("DEFAULT_LAYOUT_NAME") + " " + 1.ToString();
            toReturn.Type = XML_LayoutType.Layout;
            toReturn.History = new System.Collections.Generic.List<XML_DataHistory>() { DataHistory.GetEmptyDataHistory() };
            return toReturn;
        }

        public override CalContext GetSelectedContext()
        {
            // Both constructors set SelectedHistory, so this delegation has a history to read
            // until the layout is disposed.
            return SelectedHistory.GetSelectedContext();
        }
    }
}
