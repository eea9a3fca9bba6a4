using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Holds one child window's view on the page at its saved place (BaseProps left/top/width/height). In design mode it
    // shows a title strip to drag it, a corner grip to size it and a menu (properties, help, front/back, remove).
    public class ChildWindowHost : Panel
    {
        public const int DefaultWidth = 320, DefaultHeight = 240;
        private readonly Label header = new Label { Dock = DockStyle.Top, Height = 18, BackColor = Color.SteelBlue, ForeColor = Color.White, AutoEllipsis = true };
        private readonly Panel grip = new Panel { Size = new Size(10, 10), BackColor = Color.SteelBlue, Cursor = Cursors.SizeNWSE };
        private readonly PageView page;
        private Point dragStart;
        private Rectangle boundsAtDrag;
        private bool placing;

        public ChildWindowHost(ChildWindow window, PageView parentPage)
        {
            Window = window;
            page = parentPage;
            BorderStyle = BorderStyle.FixedSingle;
            View = ChildWindowViews.CreateView(window);
            View.Dock = DockStyle.Fill;
            Controls.Add(View);
            Controls.Add(header);
            Controls.Add(grip);
            grip.BringToFront();

            header.MouseDown += (s, e) => StartDrag(e);
            header.MouseMove += (s, e) => Drag(e, false);
            grip.MouseDown += (s, e) => StartDrag(e);
            grip.MouseMove += (s, e) => Drag(e, true);
            header.MouseUp += (s, e) => Window.SelectThisWindow();
            View.MouseDown += (s, e) => Window.SelectThisWindow();
            header.ContextMenuStrip = BuildMenu();

            window.BaseProps.PropertyChanged += BaseProps_PropertyChanged;
            window.PropertyChanged += Window_PropertyChanged;
            ApplyPlacement();
            ChildWindowViews.FollowStatement(window.VisibilityProp, this, ApplyMode);
        }

        public ChildWindow Window { get; private set; }

        public Control View { get; private set; }

        private ContextMenuStrip BuildMenu()
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add("Properties", null, (s, e) => Window.GetWindowProperties());
            menu.Items.Add("Help", null, (s, e) => Window.GetWindowHelp());
            menu.Items.Add("Bring to front", null, (s, e) => Window.BringToFront());
            menu.Items.Add("Send to back", null, (s, e) => Window.SendToBack());
            menu.Items.Add("Remove", null, (s, e) => page.RemoveChildWindow(Window));
            return menu;
        }

        // Places the host where the window's BaseProps say (a default size where none was saved).
        public void ApplyPlacement()
        {
            BaseChildWindowProperties p = Window.BaseProps;
            placing = true;
            Bounds = new Rectangle((int)p.Left, (int)p.Top, p.ChildWidth > 0 ? (int)p.ChildWidth : DefaultWidth, p.ChildHeight > 0 ? (int)p.ChildHeight : DefaultHeight);
            placing = false;
            grip.Location = new Point(Width - grip.Width - 2, Height - grip.Height - 2);
        }

        // Shows the design strip in design mode; hides a window whose visibility logic is false outside design mode (followed
        // as it changes).
        public void ApplyMode()
        {
            bool design = page.IsDesignMode;
            header.Visible = design;
            grip.Visible = design && !Window.BaseProps.IsLocked;
            // The chart title, else (no title, or only the no-sub-type text "NA") the window's name.
            bool untitled = string.IsNullOrEmpty(Window.ChartTitle) || Window.ChartTitle == CalAppPlatform.Localizer.LOC(ChartSubType.NOSUBTYPE.ToString());
            header.Text = untitled ? Window.ElementName : Window.ChartTitle;
            Visible = design || ChildWindowViews.Holds(Window.VisibilityProp);
        }

        private void StartDrag(MouseEventArgs e)
        {
            dragStart = Cursor.Position;
            boundsAtDrag = Bounds;
        }

        private void Drag(MouseEventArgs e, bool resize)
        {
            if (e.Button != MouseButtons.Left || !page.IsDesignMode || Window.BaseProps.IsLocked)
            {
                return;
            }
            Point now = Cursor.Position;
            int dx = now.X - dragStart.X, dy = now.Y - dragStart.Y;
            BaseChildWindowProperties p = Window.BaseProps;
            if (resize)
            {
                p.ChildWidth = Math.Max(40, boundsAtDrag.Width + dx);
                p.ChildHeight = Math.Max(30, boundsAtDrag.Height + dy);
            }
            else
            {
                p.Left = Math.Max(0, boundsAtDrag.Left + dx);
                p.Top = Math.Max(0, boundsAtDrag.Top + dy);
            }
        }

        private void BaseProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RunOnUI(() =>
            {
                if (e.PropertyName == "ChildZIndex")
                {
                    page.ArrangeZ();
                }
                else if (!placing)
                {
                    ApplyPlacement();
                    ApplyMode();
                }
            });
        }

        private void Window_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsInDesignMode" || e.PropertyName == "ChartTitle")
            {
                RunOnUI(ApplyMode);
            }
        }

        private void RunOnUI(Action action)
        {
            if (IsDisposed) return;
            if (IsHandleCreated && InvokeRequired) BeginInvoke(action); else action();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Window.BaseProps.PropertyChanged -= BaseProps_PropertyChanged;
                Window.PropertyChanged -= Window_PropertyChanged;
            }
            base.Dispose(disposing);
        }
    }
}
