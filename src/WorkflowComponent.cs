using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Cal.CalIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace CalMAN_Workflow
{
    using DbAction = System.Tuple<string, CalAppContext, Cal.CalIO.CalContext>;

    /// <summary>
    /// OptIn means JSON serializes only members marked JsonProperty, here ElementName; the property
    /// objects are saved through SaveBaseComponentData instead.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class WorkflowComponent : INotifyPropertyChanged, IDisposable, IActivate, IRunTypeProvider
    {
        private CalAppContext _MainAppContext;
        private LanguageXML _lxml;

        public CalAppContext MainAppContext
        {
            get
            {
                return _MainAppContext;
            }
        }

        #region [Events]
        public event EventHandler DataUpdated;

        public event EventHandler WorkflowUpdated;
        public event EventHandler WorkflowReordred;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public WorkflowComponent Parent { get; private set; }

        public WorkflowBase ParentWorkflow { get; private set; }

        #region [Events]

        public event WorkflowChildSelectRequestEvent SelectRequested;

        public event WorkflowElementSelctionChangedEvent HotPathChanging;
        public event WorkflowElementSelctionChangedEvent HotPathChanged;
        #endregion
        #region [Properties - Exposed & API]

        public ReadOnlyObservableCollection<PropertiesControlVM> Properties { get; private set; }

        public CheckBoxPropertyContainer CheckBoxProps { get; private set; }

        public TitleProperty TitleProp { get; private set; }

        public RunTypeProperty RunTypeProp { get; private set; }

        public LockPositionProperty LockPosProp { get; private set; }

        public ILockerProperty LockProp
        {
            get
            {
                return this.LockPosProp;
            }
        }

        public PreActionProperty PreActionProp { get; private set; }

        public PostActionProperty PostActionProp { get; private set; }

        public IHelpContent Help { get; protected set; }

        public LanguageXML LXML
        {
            get
            {
                return _lxml;
            }
        }

        #endregion

        #region [Properties - Private & Internal]

        protected readonly ObservableCollection<PropertiesControlVM> _Properties = new ObservableCollection<PropertiesControlVM>();

        #endregion
        #region [Constructor]
        public WorkflowComponent(CalAppContext mainAppContext, WorkflowComponent parent, IWorklfowComponent_XML savedData = null) : this(mainAppContext, parent, savedData, null) { }
        public WorkflowComponent(CalAppContext mainAppContext, WorkflowComponent parent, IWorklfowComponent_XML savedData, LanguageXML lxml)
        {
            if(mainAppContext == null)
            {
                throw new ArgumentNullException("mainAppContext");

            }
            this._MainAppContext = mainAppContext;
            // The read-only wrapper is a live view over _Properties, so entries added later here
            // and in InitContextComponents also appear in Properties.
            this.Properties = new ReadOnlyObservableCollection<PropertiesControlVM>(this._Properties);

            Parent = parent;
            this._lxml = lxml;
            // A null language set falls back to the parent's; a root without one leaves LXML null,
            // and GetLocalizedString then returns empty strings. LXML must be resolved before
            // TitleProperty is created below.
            if (lxml == null)
                this._lxml = parent?.LXML;
            // A root's ParentWorkflow is this object cast to WorkflowBase and children copy their
            // parent's value, so a whole tree shares one ParentWorkflow. It must be set before
            // LockPositionProperty, which receives it.
            if (parent == null)
            {
                //This is the parent
                this.ParentWorkflow = this as WorkflowBase;
                XML_Workflow wfData = savedData as XML_Workflow;
                if (wfData != null)
                {
                    this.ParentWorkflow.IsInternationalized = wfData.IsInternationalized;
                    this.ParentWorkflow.FormatVersion = wfData.FormatVersion;
                }
            }
            else
            {
                this.ParentWorkflow = parent.ParentWorkflow;

            }

            //Create and restore properties
            #region [Create and restore Properties]
            //Title
            TitleProp = new TitleProperty(this.LXML);
            if (savedData != null)
            {
                TitleProp.Title = savedData.Title;
                TitleProp.RestoreData(savedData.Properties);
            }
            //Run type
            RunTypeProp = new RunTypeProperty(new RunType[] { RunType.TEST, RunType.CCSIGNAL, RunType.SIMULATION, RunType.CHECKPOINT,
                RunType.AUTOCAL, RunType.CALIBRATION, RunType.CALIBRATION_FROM_CHECKPOINT, RunType.DYNAMIC_CCSIGNAL,
                RunType.METERPROFILING, RunType.METERSELECTION }, this.MainAppContext);
            if (savedData != null)
            {
                RunTypeProp.RestoreData(savedData.Properties);
            }
            // Handlers are attached only after RestoreData, so restoring a saved run type does not
            // call the abstract UpdateChildRunType while the subclass is still being constructed.
            RunTypeProp.PropertyChanged += this.RunTypeProp_PropertyChanged;
            //Locker Position
            LockPosProp = new LockPositionProperty(this.ParentWorkflow);
            if (savedData != null)
            {
                LockPosProp.RestoreData(savedData.Properties);
            }
            // Attached after restore for the same reason, so a restored lock state does not call
            // SetChildLocks during construction.
            LockPosProp.PropertyChanged += LockPosProp_PropertyChanged;
            //Check box properties
            CheckBoxProps = new CheckBoxPropertyContainer();
            #endregion

            // This order fixes the order in which SaveBaseComponentData writes the properties; the
            // action properties are appended after these by InitContextComponents.
            this._Properties.Add(this.TitleProp);
            this._Properties.Add(this.RunTypeProp);
            this._Properties.Add(this.LockPosProp);
            this._Properties.Add(this.CheckBoxProps);
            #region [Create Help]
            if (savedData != null && savedData.Help != null)
            {
                this.Help = new BasicHelpContent(savedData.Help);
            }
            // Help is never null after construction; SaveBaseComponentData uses it without a
            // check.
            if(this.Help == null)
            {
                this.Help = new BasicHelpContent(new HelpContent_ElementBase_XML()
                {
                    ContentType = HelpContentType.FlowDoc
                });
            }
            #endregion
        }

        /// <summary>
        /// This must run before the component is entered or exited, since those paths read
        /// PreActionProp and PostActionProp without a null check. A second call while PreActionProp
        /// is set does nothing.
        /// </summary>
        public virtual void InitContextComponents(IWorklfowComponent_XML savedData)
        {
            //If this property is NOT null, the context components have already been initialized
            if (this.PreActionProp != null) return;

            this.PreActionProp = new PreActionProperty(this.MainAppContext, this.ParentWorkflow, this);
            if (savedData != null)
            {
                PreActionProp.RestoreData(savedData.Properties);
            }
            this.PostActionProp = new PostActionProperty(this.MainAppContext, this.ParentWorkflow, this);
            if (savedData != null)
            {
                PostActionProp.RestoreData(savedData.Properties);
            }
            this._Properties.Add(PreActionProp);
            this._Properties.Add(PostActionProp);
        }

        private void LockPosProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.disposedValue) return;

            if (e.PropertyName == "IsLocked")
            {
                //Set the child components as well.
                SetChildLocks(this.LockPosProp.IsLocked);
            }
        }

        #endregion
        #region [RunType Support Methods]
        /// <summary>
        /// The method that is called when the run type property changes
        /// </summary>
        protected abstract void UpdateChildRunType();
        /// <summary>
        /// This method is called when locker property changes
        /// </summary>
        /// <param name="newState"></param>
        public abstract void SetChildLocks(bool newState);
        /// <summary>
        /// Do post restore cleanup work
        /// </summary>
        /// <param name="splash"></param>
        public abstract void DoPostRestoreWork(IWorkflowStatusSplash splash);

        private void RunTypeProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentRunType")
            {
                this.UpdateChildRunType();
            }
        }
        #endregion

        public string GetLocalizedString(string id, bool IsInReport)
        {
            // Returns an empty string when there is no language set or the id is absent; no
            // fallback text is produced.
            if (this.LXML != null && this.LXML.ResourceDict.ContainsKey(id))
            {
                return this.LXML.ResourceDict[id].Value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Saves the property based data that is located in this base class, everything else
        /// that needs serialization is handled by JSON.
        /// </summary>
        /// <param name="propertiesSave"></param>
        protected void SaveBaseComponentData(IWorklfowComponent_XML propertiesSave)
        {
            // Every property writes into the same Properties collection of the save object; the
            // action properties are saved only if InitContextComponents has run.
            foreach (PropertiesControlVM prop in this._Properties)
            {
                prop.SaveData(propertiesSave.Properties);
            }
            propertiesSave.Help = this.Help.GetHelpSaveData();
        }
        /// <summary>
        /// The method called when a child component updates data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void ChildDataUpdated(object sender, EventArgs e)
        {
            //The data in the child has been changed, so we can assume we are now dirty.
            this.SetWorkflowAsDirty();
        }

        internal void SetWorkflowAsDirty()
        {
            //Only use this on a standard workflow file because report files do not store copies of the main workflow,
            //and thus don't change the dirty state
            Workflow mainWorkflow = this.ParentWorkflow as Workflow;
            if (mainWorkflow != null)
            {
                mainWorkflow.IsDataDirty = true;
            }
        }

        /// <summary>
        /// The method called when a child element has requested an update to the workflow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void ChildWorkflowUpdated(object sender, EventArgs e) { }
        /// <summary>
        /// The method called when the children have a new order
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void ChildWorkflowReordered(object sender, EventArgs e)
        {
            this.OnWorkflowReordred();
        }
        /// <summary>
        /// The method called when the main workflow changes the hot path - Calls the event and performs the exit action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void ParentSelectedChanging(object sender, WorkflowElementSelctionChangedEventArgs e)
        {
            // Only an active component passes the change on, so exit actions run down the active
            // branch only.
            if (this.Active)
            {
                OnHotPathChanging(true);
            }
        }

        /// <summary>
        /// The method called when the main workflow changed the hot path - Calls the event and performs the enter action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void ParentSelectedChanged(object sender, WorkflowElementSelctionChangedEventArgs e)
        {
            //This is to deal with 5.12 files see if the component that was selected is no longerthe hot path
            if (this.Active)
            {
                this.OnHotPathChanged(true);
            }
            // Raised even when inactive, so bindings on Active refresh for components that just
            // left the hot path.
            this.OnPropertyChanged("Active");
        }

        #region [Pre and Post Action handling]

        private void DoAction(bool IsEnter)
        {
            // Without a parent workflow these defaults make the actions run immediately, as if
            // loading had finished outside design mode.
            bool loadComplete = true;
            bool designMode = false;
            //Associated Workflow will be null if testing the application this way.
            if (this.ParentWorkflow != null)
            {
                loadComplete = this.ParentWorkflow.LoadComplete;
                designMode = this.ParentWorkflow.DesignMode.EffectiveCheck;
            }
            if (IsEnter)
            {
                this.DoEnterComponent(loadComplete, designMode);
            }
            else
            {
                this.DoExitComponent(loadComplete, designMode);
            }
        }

        /// <summary>
        /// A hook into the CalMAN application lifecycle that is performed when this component
        /// is entered. This is a virtual method so subclasses can customize functionality
        /// for their needs, but still maintain the basic behavior
        /// </summary>
        /// <param name="loadComplete">true if CalMAN has fully loaded</param>
        /// <param name="inDesignMode">false if not in design mode</param>
        protected virtual void DoEnterComponent(bool loadComplete, bool inDesignMode)
        {
            // The context is fetched once and shared by all three actions, deferred or immediate,
            // so they all act on the context selected at enter time.
            var context = this.GetSelectedContext();
            // Actions are buffered only while loading is incomplete and this component is on the
            // hot path; if loading is incomplete and it is not, nothing is queued or run. Design
            // mode is not consulted in this branch.
            if (!loadComplete && IsHotPath())
            {
                //The user loaded a workflow before CalMAN had finished initializing itself.
                //Buffer the message to be performed when the CalMAN opening workflow has finished
                if (AppActions.DeferredActions == null)
                {
                    // The list is created on first use and shared application-wide; entries are
                    // appended in pre, main, post order and empty action strings are left out.
                    AppActions.DeferredActions = new List<DbAction>();
                }
                if (!string.IsNullOrEmpty(this.PreActionProp.PreLogicAction))
                {
                    AppActions.DeferredActions.Add(new DbAction(PreActionProp.PreLogicAction, this.MainAppContext, context));
                }
                if (!string.IsNullOrEmpty(this.PreActionProp.LogicActionString))
                {
                    AppActions.DeferredActions.Add(new DbAction(PreActionProp.LogicActionString, this.MainAppContext, context));
                }
                if (!string.IsNullOrEmpty(this.PreActionProp.PostLogicAction))
                {
                    AppActions.DeferredActions.Add(new DbAction(PreActionProp.PostLogicAction, this.MainAppContext, context));
                }
            }

            else if (loadComplete && !inDesignMode)
            {
                //If CalMAN is up, perform the actions on the spot
                AppActions.PerformAction(this.PreActionProp.PreLogicAction, this.MainAppContext, context);
                AppActions.PerformAction(this.PreActionProp.LogicActionString, this.MainAppContext, context);
                AppActions.PerformAction(this.PreActionProp.PostLogicAction, this.MainAppContext, context);
            }
        }

        /// <summary>
        /// A hook into the CalMAN application life cycle that is performed when this object
        /// is exited. This is a virtual method so subclasses can customize functionality
        /// for their needs, but still maintain the basic behavior
        /// </summary>
        /// <param name="loadComplete">true if CalMAN has fully loaded</param>
        /// <param name="inDesignMode">false if not in design mode</param>
        protected virtual void DoExitComponent(bool loadComplete, bool inDesignMode)
        {
            if (loadComplete && !inDesignMode)
            {
                // Exit actions use the application's current IO context rather than
                // GetSelectedContext, and are never deferred; while loading is incomplete they are
                // not run at all.
                AppActions.PerformAction(this.PostActionProp.PreLogicAction, this.MainAppContext, this.MainAppContext.CurrentIOContext);
                AppActions.PerformAction(this.PostActionProp.LogicActionString, this.MainAppContext, this.MainAppContext.CurrentIOContext);
                AppActions.PerformAction(this.PostActionProp.PostLogicAction, this.MainAppContext, this.MainAppContext.CurrentIOContext);
            }
        }
        #endregion

        #region [Support methods]
        /// <summary>
        /// Returns whether or not this component is the hot path - i.e. it is selected, and all of it's ancestor components are selected
        /// </summary>
        /// <returns></returns>
        protected bool IsHotPath()
        {
            // The walk checks Active on each component that still has a parent, stopping as soon
            // as one is inactive.
            if (!this.Active)
            {
                return false;
            }

            var curr = this;
            bool thisIsHotPath = true;
            while (curr.Parent != null)
            {
                if (!curr.Active)
                {
                    thisIsHotPath = false;
                    break;
                }

                curr = curr.Parent;
            }
            return thisIsHotPath;
        }

        /// <summary>
        /// Returns the context that this component is currently working with
        /// </summary>
        /// <returns></returns>
        public abstract CalContext GetSelectedContext();
        #endregion

        #region [Select Handling]

        /// <summary>
        /// Public way to process a select change event - This will cascade down to the next child element
        /// </summary>
        public virtual void _Select()
        {
            this.OnSelectRequested(true);
        }

        /// <summary>
        /// The mechanism used to move the select to different children (Only applicable for Workflow Files NOT REPORT files).
        /// Pages in report files are never in a collection
        /// </summary>
        protected virtual void InnerSelect()
        {
            // Activate and _Select raise the request as original; this raises the same event with
            // IsOriginalRequest false.
            this.OnSelectRequested(false);
        }

        #endregion

        #region [Event Firing]
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.disposedValue) return;

            // The delegate is copied to a local so a handler removed between the null check and
            // the call cannot cause a null reference.
            var propChanged = this.PropertyChanged;
            if(propChanged != null)
            {
                propChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// This method is called when the children collection gets re-Layouted, so that the global window order can be updated
        /// </summary>
        public virtual void OnWorkflowReordred()
        {
            if (this.disposedValue) return;

            var temp = this.WorkflowReordred;
            if(temp != null)
            {
                temp(this, new EventArgs());
            }
        }

        /// <summary>
        /// The method that is called when this element requests an update to the workflow, and the parent should reload
        /// </summary>
        private void OnWorkflowUpdated()
        {
            if (this.disposedValue) return;

            var temp = this.WorkflowUpdated;
            if (temp != null)
            {
                temp(this, new EventArgs());
            }
        }

        /// <summary>
        /// Performs the event call - Allows subclasses to throw the event manually
        /// </summary>
        protected void OnSelectRequested(bool originalObject)
        {
            if (this.disposedValue) return;

            var temp = this.SelectRequested;
            if(temp != null)
            {
                temp(this, new WorkflowChildSelectRequestEventArgs(originalObject));
            }
        }

        /// <summary>
        /// The event is raised before the exit action, so children hooked to HotPathChanging run
        /// their exit actions before this component runs its own, the reverse of the enter order.
        /// </summary>
        protected void OnHotPathChanging(bool doExitAction)
        {
            if (this.disposedValue) return;

            var temp = this.HotPathChanging;
            if (temp != null)
            {
                temp(this, new WorkflowElementSelctionChangedEventArgs());
            }
            if(doExitAction)
            {
                this.DoAction(false);
            }
        }

        /// <summary>
        /// The enter actions run before HotPathChanged is raised, and children subscribe to that
        /// event through AddChildComponentEvents, so a parent's enter actions run before those of
        /// its children.
        /// </summary>
        protected void OnHotPathChanged(bool doEnterAction)
        {
            if (this.disposedValue) return;

            if (doEnterAction)
            {
                this.DoAction(true);
            }
            var temp = this.HotPathChanged;
            if (temp != null)
            {
                temp(this, new WorkflowElementSelctionChangedEventArgs());
            }
            OnPropertyChanged("Active");
        }
        #endregion
        private bool _unhookToggle;
        public bool UnhookToggle {
            get
            {
                return _unhookToggle;
            }
            set
            {
                // The change is raised on every assignment, even when the value is unchanged, so
                // listeners are notified each time it is set.
                this._unhookToggle = value;
                this.OnPropertyChanged("UnhookToggle");
            }
        }

        /// <summary>
        /// This must remove exactly what AddChildComponentEvents adds; removing a handler that was
        /// never attached does nothing, so a repeated call is harmless.
        /// </summary>
        protected virtual void RemoveChildComponentEvents(WorkflowComponent component, bool disposing)
        {
            component.WorkflowUpdated -= this.ChildWorkflowUpdated;
            component.SelectRequested -= this.ChildSelectRequested;
            component.WorkflowReordred -= this.ChildWorkflowReordered;

            this.HotPathChanging -= component.ParentSelectedChanging;
            this.HotPathChanged -= component.ParentSelectedChanged;
        }

        /// <summary>
        /// Children report updates, select requests and reorders upward, while this component
        /// pushes hot path changes down to them.
        /// </summary>
        protected virtual void AddChildComponentEvents(WorkflowComponent component)
        {
            component.WorkflowUpdated += this.ChildWorkflowUpdated;
            component.SelectRequested += this.ChildSelectRequested;
            component.WorkflowReordred += this.ChildWorkflowReordered;

            this.HotPathChanging += component.ParentSelectedChanging;
            this.HotPathChanged += component.ParentSelectedChanged;
        }
        #region [IDisposable Support]
        protected bool disposedValue = false; // To detect redundant calls
        public abstract bool Active { get; }

        /// <summary>
        /// Done when there is a data change, so the data can be properly loaded on the next rest
        /// </summary>
        public abstract void ClearData();
        public abstract void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does this object only
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // The flag is set before any cleanup, so a nested or repeated Dispose call returns at
            // once; from then on every event raiser here returns early too.
            if (!disposedValue)
            {
                disposedValue = true;

                if (disposing)
                {
                    this.ManagedDispose();
                }

                // NativeDispose runs whether or not managed disposal ran.
                this.NativeDispose();
            }
        }

        /// <summary>
        /// This method is expected to dispose of all managed resources used only by this object
        /// Override this method to dispose of additional resources
        /// </summary>
        protected virtual void ManagedDispose()
        {
            if(this.PreActionProp != null)
            {
                this.PreActionProp.Dispose();
                this.PreActionProp = null;
            }
            if(this.PostActionProp != null)
            {
                this.PostActionProp.Dispose();
                this.PostActionProp = null;
            }

            // Unhooked so the property objects no longer hold a reference back to this component
            // through these handlers.
            this.RunTypeProp.PropertyChanged -= this.RunTypeProp_PropertyChanged;
            this.LockPosProp.PropertyChanged -= this.LockPosProp_PropertyChanged;
        }

        /// <summary>
        /// This method is expected to dispose of all native resources used only by this object
        /// Override this method to dispose of additional resources
        /// </summary>
        protected virtual void NativeDispose()
        {
            foreach(var prop in this._Properties)
            {
                if(prop != null)
                {
                    ((IDisposable)prop).Dispose();
                }
            }
            this.LockPosProp.Dispose();

            //Finalize the rest of the properties
            this.CheckBoxProps = null;
            this.TitleProp = null;
            this.RunTypeProp = null;
            this.LockPosProp = null;
            this.PreActionProp = null;
            this.PostActionProp = null;

            //Events
            this.DataUpdated = null;
            this.WorkflowUpdated = null;
            this.WorkflowReordred = null;
            this.PropertyChanged = null;
            this.SelectRequested = null;
            this.HotPathChanged = null;

            //References
            this.Parent = null;
            this.ParentWorkflow = null;

        }

        #endregion
        #region [IActivate Support]

        public virtual void Activate()
        {
            this.OnSelectRequested(true);
        }

        public virtual void Deactivate()
        { }
        #endregion

        #region [JSON Read Properties]
        [JsonProperty]
        public string ElementName
        {
            get
            {
                // Null once disposal has cleared TitleProp.
                return this.TitleProp?.Title;
            }
        }
        #endregion
        public string FullName
        {
            get
            {
                if(this.Parent != null)
                {
                    // Titles are joined with dots from the root down: a root titled "Main" with a
                    // child titled "Page" gives "Main.Page".
                    return $"{this.Parent.FullName}.{this.ElementName}";
                }
                else
                {
                    return this.ElementName;
                }
            }
        }

        public override string ToString()
        {
            return $"{this.GetType().ToString()} - {this.FullName}";
        }
    }

    #region [Helper Classes]
    public class WorkflowElementSelctionChangedEventArgs : EventArgs
    { 

    }

    public class WorkflowChildSelectRequestEventArgs : EventArgs
    {
        public bool IsOriginalRequest { get; private set; }
        public WorkflowChildSelectRequestEventArgs(bool isOriginalRequest)
        {
            this.IsOriginalRequest = isOriginalRequest;
        }
    }

    /// <summary>
    /// Three integers identifying a context, written and read back in the form CONTEXT[a][b][c].
    /// </summary>
    public class WorkflowContextIndex
    {
        public readonly int Index1;
        public readonly int Index2;
        public readonly int Index3;

        public WorkflowContextIndex(int Index1, int Index2, int Index3)
        {
            this.Index1 = Index1;
            this.Index2 = Index2;
            this.Index3 = Index3;
        }

        public static bool TryParse(string index1, string index2, string index3, out WorkflowContextIndex newIndex)
        {
            // The out value stays null unless all three strings parse; each string is still parsed
            // after an earlier one fails.
            newIndex = null;
            bool couldParse = true;
            int result;
            if (!int.TryParse(index1, out result))
            {
                couldParse = false;
            }

            int result2;
            if (!int.TryParse(index2, out result2))
            {
                couldParse = false;
            }

            int result3;
            if (!int.TryParse(index3, out result3))
            {
                couldParse = false;
            }

            if (couldParse)
            {
                newIndex = new WorkflowContextIndex(result, result2, result3);
                return true;
            }
            return false;
        }

        public static bool TryParse(string path, out WorkflowContextIndex newIdex)
        {
            newIdex = null;

            //STRING parsing
            string[] result = path.Split(new char[] { '[', ']' },
                     StringSplitOptions.RemoveEmptyEntries);
            // Splitting on both brackets with empty entries removed turns "CONTEXT[1][2][3]" into
            // {"CONTEXT","1","2","3"}, so exactly four parts are required. The prefix is trimmed
            // and compared without regard to case. The path must not be null, since Split is
            // called on it directly.
            if (result.Length > 0)
            {
                var type = result[0].ToUpper().Trim();
                WorkflowContextIndex newIndex;
                if ("CONTEXT" == type)
                {
                    if (result.Length == 4 && TryParse(result[1], result[2], result[3], out newIndex))
                    {
                        newIdex = newIndex;
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool TryFindContextFromPath(Workflow parentWorkflow, string value, out CalContext calContext)
        {
            calContext = null;
            WorkflowContextIndex newIndex;
            if (TryParse(value, out newIndex))
            {
                // Returns false when no workflow is given, even if the path parses.
                if (parentWorkflow != null)
                {
                    return parentWorkflow.TryFindContext(newIndex, out calContext);
                }
            }
            return false;
        }

        public static bool operator ==(WorkflowContextIndex lhObj, WorkflowContextIndex rhObj)
        {
            // If either side is null, Object.Equals gives true only when both are null.
            if (((object)lhObj == null) || ((object)rhObj) == null)
            {
                return Object.Equals(lhObj, rhObj);
            }
            if (lhObj.Index1 != rhObj.Index1)
            {
                return false;
            }
            if (lhObj.Index2 != rhObj.Index2)
            {
                return false;
            }
            if (lhObj.Index3 != rhObj.Index3)
            {
                return false;
            }
            return true;
        }
        public static bool operator !=(WorkflowContextIndex lhObj, WorkflowContextIndex rhObj)
        {
            return !(lhObj == rhObj);
        }

        public override int GetHashCode()
        {
            // XOR ignores order: (1,2,3) and (3,2,1) both hash to 0. Equal indexes still hash
            // alike, which is all Equals requires.
            return this.Index1 ^ this.Index2 ^ this.Index3;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            // Exact type match, so an instance of a derived type never equals one of this type
            // through Equals.
            if (obj.GetType() != typeof(WorkflowContextIndex)) return false;

            return this == (WorkflowContextIndex)obj;
        }

        public override string ToString()
        {
            // This is the format TryParse(string, out ...) reads back.
            return $"CONTEXT[{Index1}][{Index2}][{Index3}]";
        }
    }

    /// <summary>
    /// This exception occurs if the workflow file contains report data, and the license is not valid
    /// </summary>
    [Serializable()]
    public class WorkflowReportNotLicensedException : Exception
    {
        public WorkflowReportNotLicensedException() : base() { }
    }

    [Serializable()]
    public class NoWorkflowModeNotSpecified : Exception
    {
        public NoWorkflowModeNotSpecified() : base() { }
    }

    [Serializable()]
    public class WorkflowInvalidFormat : Exception
    {
        public WorkflowInvalidFormat() : base() { }
    }
    #endregion
}
