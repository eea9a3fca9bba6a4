using Cal.CalIO;
using CalAppPlatform;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Opt-in serialization: only members marked JsonProperty, here calContext, are written to
    /// JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DataHistoryReportPageBase : WorkflowComponent
    {

        protected bool isInitialized;
        protected string _PathString;

        // forcing children to implement.
        [JsonProperty]
        abstract public IContextInfo calContext { get; }

        public LayoutItemsProperty LayoutItemsProp { get; private set; }

        /// <summary>
        /// Saved windows still waiting to be created. They are dequeued as each window is built, so
        /// Count reaches 0 once restoring is done.
        /// </summary>
        internal Queue<ChildWindowSaved> ChildsToRestore { get { return _ChildsToRestore; } }
        Queue<ChildWindowSaved> _ChildsToRestore = new Queue<ChildWindowSaved>();

        /// <summary>
        /// Guards adds and removes on _ChildWindows made through AddNewChart and RemoveChildWindow.
        /// </summary>
        protected object ChildWindowAddRemoveLocker = new object();
        protected ObservableRangeCollection<ChildWindow> _ChildWindows = new ObservableRangeCollection<ChildWindow>();

        public DataHistoryReportPageBase(CalAppContext mainAppContext, WorkflowComponent parent) : base(mainAppContext, parent, null)
        {
            InitChildWindowCollection();

        }

        public DataHistoryReportPageBase(CalAppContext mainAppContext, WorkflowComponent parent, XML_DataHistory saveData)
            : base(mainAppContext, parent, saveData)
        {
            InitChildWindowCollection();
        }

        private void InitChildWindowCollection()
        {
            // Read-only view over _ChildWindows. Callers see every change but must go through the
            // add/remove methods.
            ChildWindows = new ReadOnlyObservableCollection<ChildWindow>(_ChildWindows);
            LayoutItemsProp = new LayoutItemsProperty(this, MainAppContext);
            _Properties.Add(LayoutItemsProp);

        }
        public ReadOnlyObservableCollection<ChildWindow> ChildWindows { get; protected set; }

        // We must take care to notify the client that the childwindows list has changed
        public virtual bool RemoveChildWindow(ChildWindow oldWindow)
        {
            bool removed = false;
            lock (ChildWindowAddRemoveLocker)
            {
                // Returns false without side effects for a window this page does not hold. The
                // handler is detached before Dispose, and the change is announced last.
                if (_ChildWindows.Contains(oldWindow) && _ChildWindows.Remove(oldWindow))
                {
                    oldWindow.PropertyChanged -= new PropertyChangedEventHandler(ChildWindowPropertyChanged);
                    removed = true;
                    oldWindow.Dispose();
                    OnPropertyChanged("ChildWindows");
                }
            }
            return removed;
        }


        private object restoreListLocker = new object();

        /// <summary>
        /// Returns the number of child windows that still need to be created. Should be 0 once AddFinalLoadedWindows has been called, if the window has been activated.
        /// </summary>
        public int ItemsToRestoreCount { get { return ChildsToRestore.Count; } }

        /// <summary>
        /// Called by LoadQueue when a window is confirmed to be fully restored and ready for use.
        /// </summary>
        internal void QueuedItemRestored()
        {
            OnPropertyChanged("ItemsToRestoreCount");
        }

        public virtual ChildWindow AddNewChart(ChildWindowSaved cws, bool activate)
        {
            // The factory may return null. Then nothing is added and null is returned.
            ChildWindow toReturn = ChildWindowFactory.RestoreChildWindowSaved(cws, this, MainAppContext);

            if (toReturn != null)
            {
                lock (ChildWindowAddRemoveLocker)
                {
                    _ChildWindows.Add(toReturn);
                }
                toReturn.PropertyChanged += new PropertyChangedEventHandler(ChildWindowPropertyChanged);
                // New windows follow the caller's choice. During restore that is the page's own
                // Active state.
                if (activate)
                {
                    toReturn.Activate();
                }
                else
                {
                    toReturn.Deactivate();
                }
            }
            return toReturn;
        }

        public virtual void AddChartsRange(IEnumerable<ChildWindowSaved> windowsToRestore)
        {
            ChildWindow restored;
            List<ChildWindow> toAdd = new List<ChildWindow>();
            // Entries the factory cannot restore are skipped. The rest go in with a single
            // AddRange.
            foreach (ChildWindowSaved cs in windowsToRestore)
            {
                restored = ChildWindowFactory.RestoreChildWindowSaved(cs, this, MainAppContext);
                if (restored != null)
                {
                    toAdd.Add(restored);
                }
            }
            _ChildWindows.AddRange(toAdd);
        }

        public virtual void DoLocalInit(bool forceReload = true)
        {
            isInitialized = true;
        }

        /// <summary>
        /// REQUIRED to call NotifyPropertyChange in XAML. Do NOT remove or refactor.
        /// </summary>
        public DataHistoryReportPageBase SelfRef
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Returns true if this history page has been selected in the layout. REQUIRED for use in property group controls for other things to function properly.
        /// </summary>
        public override bool Active
        {
            get
            {
                // False when the parent is not a LayoutReportBase, or when another history is
                // selected there.
                return ((Parent as LayoutReportBase)?.SelectedHistory == this );
            }
        }

        public void RestoreWindows()
        {
            DoPostRestoreWorkInvoke(true, false);
        }

        public override void DoPostRestoreWork(IWorkflowStatusSplash splash)
        {
            if (ChildsToRestore != null)
            {
                // With a parent workflow, loading is handed to its restore queue. Otherwise the
                // windows are built right away.
                if (ParentWorkflow != null )
                {
                    ParentWorkflow.RestoreQueue.QueueLoadItem(this);
                }
                else
                {
                    DoPostRestoreWorkInvoke(false, false);
                }
            }
        }

        protected virtual void DoPostRestoreWorkInvoke(bool BuildSynchronously, bool PrintMode)
        {
            // Checked once without the lock and again inside it, so a queue drained while waiting
            // for the lock is not restored twice.
            if ((ChildsToRestore != null) && ChildsToRestore.Count > 0 )
            {
                lock (restoreListLocker)
                {
                    if (ChildsToRestore != null && ChildsToRestore.Count > 0)
                    {
                        ActualRestoreChildWidnowsSync(PrintMode);
                    }
                }
            }
        }

        /// <summary>
        /// Loads this page's child windows right away through the parent workflow's restore queue, or directly when there is none.
        /// </summary>
        /// <param name="PrintMode"></param>
        private void ActualRestoreChildWidnowsSync(bool PrintMode)
        {
            if (ParentWorkflow != null)
            {
                ParentWorkflow.RestoreQueue.LoadPageNow(this);
            }
            else
            {
                // Without a workflow queue, the pending windows are built here in saved order,
                // then the count change is raised once.
                while (ChildsToRestore.Count > 0)
                {
                    AddNewChart(ChildsToRestore.Dequeue(), Active);
                }
                QueuedItemRestored();
            }
        }

        /// <summary>
        /// Asynchronous restoration is not supported; this does nothing.
        /// </summary>
        /// <param name="PrintMode"></param>
        /// <param name="savedData"></param>
        private void ActualRestoreChildWidnowsAsync(bool PrintMode, List<ChildWindowSaved> savedData)
        {
            
        }

        /// <summary>
        /// Overrides so the history page can leverage the preloader/restoration queue
        /// </summary>
        public override void _Select()
        {
            // Pending windows are loaded through the restore queue before the base selection runs.
            ParentWorkflow?.RestoreQueue.LoadPageNow(this);
            base._Select();
        }

            /// <summary>
            /// Overrides so the history page can leverage the preloader/restoration queue
            /// </summary>
        protected override void InnerSelect()
        {
            ParentWorkflow?.RestoreQueue.LoadPageNow(this);
            base.InnerSelect();
        }

        protected void ChildWindowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void UpdateChildRunType()
        {
            // overriden in sub-classes
        }

        public override void SetChildLocks(bool newState)
        {
            if (disposedValue) { return; }
            // A call whose state differs from the page lock only flips the page lock. Child
            // windows change only on a call with the state the page already has. Example: with the
            // page unlocked, SetChildLocks(true) locks the page, and a second SetChildLocks(true)
            // locks every window.
            if (LockPosProp.IsLocked != newState)
            {
                LockPosProp.IsLocked = newState;
            }
            else
            {
                foreach (ChildWindow cw in ChildWindows)
                {
                    cw.BaseProps.IsLocked = newState;
                }
            }
        }

        public string PathString
        {
            get
            {
                return _PathString;
            }
            protected set
            {
                // Raises the change only when the value really differs.
                if (_PathString != value)
                {
                    _PathString = value;
                    OnPropertyChanged("PathString");
                }
            }
        }

        public int GetLayoutIndex()
        {
            // -1 when the parent is not a LayoutReportBase or does not list this page.
            return (Parent as LayoutReportBase)?.History.IndexOf(this) ?? -1;
        }

        public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e)
        {
            // do nothing, for now at least.
        }

        /// <summary>
        /// The window owning the given VM keeps its z-index. Any other window on the same index is
        /// pushed up one, and this repeats up the chain. Example: root at 2, A at 2, B at 3 gives
        /// root 2, A 3, B 4.
        /// </summary>
        public void ShiftZindexes(ChildWindowBaseVM vmWithNewZindex)
        {
            ChildWindow root = ChildWindows.FirstOrDefault(w => w.childWindowContext == vmWithNewZindex);
            // An unknown VM leaves all z-indices untouched.
            if (root == null) { return; }  // VM was not found.
            int zIndex = root.BaseProps.ChildZIndex;
            // we deliberately search the entire set, just in case the chain of events is out of order...
            Queue<ChildWindow> windows = new Queue<ChildWindow>();
            windows.Enqueue(root);
            while (windows.Any())
            {
                ChildWindow insertWindow = windows.Dequeue();
                insertWindow.BaseProps.ChildZIndex = zIndex;
                // Deferred query, evaluated against the z-indices as they stand at this step.
                IEnumerable<ChildWindow> conflicts = ChildWindows.Where(c => c.BaseProps.ChildZIndex == zIndex && c != insertWindow);
                if (conflicts.Any())
                {
                    conflicts.ForEach(m => windows.Enqueue(m));
                }
                zIndex++;
            }
        }
    }
}
