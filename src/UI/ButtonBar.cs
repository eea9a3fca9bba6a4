using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // The data-history tab's toolbar under the page: its ten standard action buttons (stop, read one, read series, read
    // continuous, auto-cal, commit, previous, two free ones, next) and its history slider; the layout's button mode hides it.
    public class ButtonBar : FlowLayoutPanel
    {
        private DataHistory history;

        public ButtonBar()
        {
            Height = 70;
            WrapContents = false;
            AutoScroll = true;
            BackColor = Color.FromArgb(60, 60, 64);
        }

        public DataHistory History
        {
            get { return history; }
            set
            {
                if (history == value) return;
                if (history != null) history.PropertyChanged -= History_PropertyChanged;
                history = value;
                if (history != null) history.PropertyChanged += History_PropertyChanged;
                Reload();
            }
        }

        public ActionButtonWindow[] Buttons
        {
            get
            {
                DataHistory h = history;
                return h == null ? new ActionButtonWindow[0]
                    : new[] { h.Button1, h.Button2, h.Button3, h.Button4, h.Button5, h.Button6, h.Button7, h.Button8, h.Button9, h.Button10 }.Where(b => b != null).ToArray();
            }
        }

        private void History_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.StartsWith("Button") || e.PropertyName == "HistorySlider")
            {
                if (IsHandleCreated && InvokeRequired) BeginInvoke(new Action(Reload)); else Reload();
            }
        }

        public void Reload()
        {
            foreach (Control old in Controls.Cast<Control>().ToList()) old.Dispose();
            Layout layout = history?.Parent as Layout;
            Visible = history != null && layout?.HideDefaultButtons?.LayoutButtonMode != LayoutButtonModes.NoToolbar;
            foreach (ActionButtonWindow button in Buttons)
            {
                Control view = ChildWindowViews.CreateView(button);
                view.Size = new Size(76, 44);
                Controls.Add(view);
            }
            if (history?.HistorySlider != null)
            {
                Control slider = ChildWindowViews.CreateView(history.HistorySlider);
                slider.Size = new Size(180, 44);
                Controls.Add(slider);
            }
        }
    }
}
