using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // The selected data-history page: one ChildWindowHost per child window, kept in step with the page's ChildWindows,
    // stacked by z-order. In design mode a child window of any type is added (through the page and ChildWindowFactory)
    // or removed, and the grid is shown.
    public class PageView : Panel
    {
        private DataHistoryReportPageBase page;
        private bool designMode;

        public PageView()
        {
            AutoScroll = true;
            BackColor = Color.FromArgb(45, 45, 48);
        }

        public DataHistoryReportPageBase Page
        {
            get { return page; }
            set
            {
                if (page == value) return;
                if (page != null)
                {
                    ((INotifyCollectionChanged)page.ChildWindows).CollectionChanged -= ChildWindows_CollectionChanged;
                }
                page = value;
                if (page != null)
                {
                    ((INotifyCollectionChanged)page.ChildWindows).CollectionChanged += ChildWindows_CollectionChanged;
                }
                SyncHosts();
            }
        }

        public bool IsDesignMode
        {
            get { return designMode; }
            set
            {
                designMode = value;
                Invalidate();
                foreach (ChildWindowHost host in Hosts)
                {
                    host.ApplyMode();
                }
            }
        }

        // In design mode, the snap grid (UI_Preferences.SnapGridLength apart) while UI_Preferences.ShowGrid is on.
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Preferences prefs = page?.MainAppContext?.CurrentAppSettings?.UI_Preferences;
            if (!designMode || prefs == null || !prefs.ShowGrid) return;
            int step = Math.Max(4, (int)prefs.SnapGridLength);
            using (var pen = new Pen(Color.FromArgb(75, 75, 82)))
            {
                for (int x = AutoScrollPosition.X % step; x < Width; x += step) e.Graphics.DrawLine(pen, x, 0, x, Height);
                for (int y = AutoScrollPosition.Y % step; y < Height; y += step) e.Graphics.DrawLine(pen, 0, y, Width, y);
            }
        }

        public IEnumerable<ChildWindowHost> Hosts
        {
            get { return Controls.OfType<ChildWindowHost>(); }
        }

        public ChildWindowHost FindHost(ChildWindow window)
        {
            return Hosts.FirstOrDefault(h => h.Window == window);
        }

        // Adds a new child window of the given type at a place on the page, on top of the others.
        public ChildWindow AddChildWindow(ChildWindowTypes type, Point at)
        {
            if (page == null) return null;
            int top = page.ChildWindows.Select(w => w.BaseProps.ChildZIndex).DefaultIfEmpty(0).Max() + 1;
            var saved = new ChildWindowSaved
            {
                ItemType = type,
                Left = Math.Max(0, at.X),
                Top = Math.Max(0, at.Y),
                Width = ChildWindowHost.DefaultWidth,
                Height = ChildWindowHost.DefaultHeight,
                ZIndex = top,
            };
            ChildWindow added = page.AddNewChart(saved, true);
            SyncHosts();
            return added;
        }

        // Removes a child window from the page (not when it is locked).
        public bool RemoveChildWindow(ChildWindow window)
        {
            if (page == null || window.BaseProps.IsLocked) return false;
            bool removed = page.RemoveChildWindow(window);
            SyncHosts();
            return removed;
        }

        private void ChildWindows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsHandleCreated && InvokeRequired) BeginInvoke(new Action(SyncHosts)); else SyncHosts();
        }

        // Makes the hosts match the page's child windows.
        public void SyncHosts()
        {
            List<ChildWindow> windows = page == null ? new List<ChildWindow>() : page.ChildWindows.ToList();
            SuspendLayout();
            foreach (ChildWindowHost stale in Hosts.Where(h => !windows.Contains(h.Window)).ToList())
            {
                Controls.Remove(stale);
                stale.Dispose();
            }
            foreach (ChildWindow window in windows.Where(w => FindHost(w) == null))
            {
                try
                {
                    Controls.Add(new ChildWindowHost(window, this));
                }
                catch (Exception exc)
                {
                    CalAppPlatform.AppLogger.WriteExceptionMessage(exc);
                }
            }
            ArrangeZ();
            ResumeLayout();
        }

        // Higher z-index on top.
        public void ArrangeZ()
        {
            foreach (ChildWindowHost host in Hosts.OrderBy(h => h.Window.BaseProps.ChildZIndex).ToList())
            {
                host.BringToFront();
            }
        }

        public void BringToFront(ChildWindow window)
        {
            window.BaseProps.ChildZIndex = page.ChildWindows.Select(w => w.BaseProps.ChildZIndex).Max() + 1;
            ArrangeZ();
        }

        public void SendToBack(ChildWindow window)
        {
            window.BaseProps.ChildZIndex = page.ChildWindows.Select(w => w.BaseProps.ChildZIndex).Min() - 1;
            ArrangeZ();
        }
    }
}
