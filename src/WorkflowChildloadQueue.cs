using System;
using System.Collections.Generic;
using System.Threading;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The restore queue of a workflow: pages (data-history tabs, report pages) whose child windows are still to be built
    /// from their saved data. A page's windows are built when it is selected (LoadPageNow) or when the queue is worked
    /// through (LoadNext, LoadAll, e.g. when the application is idle). Saving freezes the queue so no window in flight is lost.
    /// </summary>
    public class WorkflowChildloadQueue : IDisposable
    {
        private readonly object _RestoreLock = new object();
        private readonly LinkedList<DataHistoryReportPageBase> _Pages = new LinkedList<DataHistoryReportPageBase>();
        private DataHistoryReportPageBase _ElementInRestore;
        private ChildWindowSaved _WindowInRestore;
        private bool _Disposed;

        public string Name { get; private set; }

        public WorkflowChildloadQueue(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The number of pages still waiting in the queue.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_Pages)
                {
                    return _Pages.Count;
                }
            }
        }

        public void QueueLoadItem(DataHistoryReportPageBase page)
        {
            if (_Disposed || page == null) return;
            // The page's standard parts (history buttons) are built now; only its windows wait
            page.DoLocalInit(false);
            lock (_Pages)
            {
                if (!_Pages.Contains(page))
                {
                    _Pages.AddLast(page);
                }
            }
        }

        /// <summary>
        /// Builds every window still waiting on the page, now, on the calling thread.
        /// </summary>
        public void LoadPageNow(DataHistoryReportPageBase page)
        {
            if (_Disposed || page == null) return;
            lock (_Pages)
            {
                _Pages.Remove(page);
            }
            lock (_RestoreLock)
            {
                while (true)
                {
                    ChildWindowSaved cws;
                    lock (page.ChildsToRestore)
                    {
                        if (page.ChildsToRestore.Count == 0) break;
                        cws = page.ChildsToRestore.Dequeue();
                    }
                    _ElementInRestore = page;
                    _WindowInRestore = cws;
                    try
                    {
                        page.AddNewChart(cws, false);
                    }
                    finally
                    {
                        _ElementInRestore = null;
                        _WindowInRestore = null;
                    }
                    page.QueuedItemRestored();
                }
            }
        }

        /// <summary>
        /// Builds the next waiting page; false when the queue is empty.
        /// </summary>
        public bool LoadNext()
        {
            DataHistoryReportPageBase next = null;
            lock (_Pages)
            {
                if (_Pages.Count > 0)
                {
                    next = _Pages.First.Value;
                }
            }
            if (next == null) return false;
            LoadPageNow(next);
            return true;
        }

        public void LoadAll()
        {
            while (LoadNext()) { }
        }

        /// <summary>
        /// Stops the restore until ThawRestore and gives the page and the window being built at this moment (if any), so a
        /// save can include the window that has left the page's queue but is not yet among its windows.
        /// </summary>
        public void FreezeRestoreAndCheckState(out DataHistoryReportPageBase element, out ChildWindowSaved windowSaveData)
        {
            Monitor.Enter(_RestoreLock);
            element = _ElementInRestore;
            windowSaveData = _WindowInRestore;
        }

        public void ThawRestore()
        {
            Monitor.Exit(_RestoreLock);
        }

        public void Dispose()
        {
            _Disposed = true;
            lock (_Pages)
            {
                _Pages.Clear();
            }
        }
    }
}
