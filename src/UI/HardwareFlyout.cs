using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // The hardware flyout (meter, meter init, source, display, DDC): the current hardware response of the context manager
    // shown live in a PropertyGrid (the DDC controls as number boxes), with a button that finds the device.
    public class HardwareFlyout : Panel
    {
        private readonly ContextManager contextManager;
        private readonly Label title = new Label { Dock = DockStyle.Top, Height = 22, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
        private readonly Panel body = new Panel { Dock = DockStyle.Fill };
        private INotifyPropertyChanged watched;

        public HardwareFlyout(ContextManager manager)
        {
            contextManager = manager;
            Width = 320;
            Controls.Add(body);
            Controls.Add(buttons);
            Controls.Add(title);
            var find = new Button { Text = "Find", AutoSize = true };
            find.Click += (s, e) =>
            {
                try
                {
                    FindHardware(contextManager, FlyoutType);
                }
                catch (Exception exc)
                {
                    CalAppPlatform.AppLogger.WriteExceptionMessage(exc);
                    CalAppPlatform.UI_IUserInteraction.ShowUserMessage(exc.Message, title.Text, MessageBoxIcon.Warning);
                }
                ShowFlyout(FlyoutType);
            };
            var close = new Button { Text = "Close", AutoSize = true };
            close.Click += (s, e) => Visible = false;
            buttons.Controls.Add(find);
            buttons.Controls.Add(close);
            Visible = false;
        }

        public HardwareFlyoutType FlyoutType { get; private set; }

        // The object the flyout shows for a type (null when the device is not connected).
        public object Content(HardwareFlyoutType type)
        {
            switch (type)
            {
                case HardwareFlyoutType.Meter: return contextManager.MeterResponse;
                case HardwareFlyoutType.MeterCal: return contextManager.MeterResponse?.XMLInit;
                case HardwareFlyoutType.Source: return contextManager.SourceResponse;
                default: return contextManager.DisplayResponse;
            }
        }

        public void ShowFlyout(HardwareFlyoutType type)
        {
            FlyoutType = type;
            if (watched != null)
            {
                watched.PropertyChanged -= Watched_PropertyChanged;
            }
            foreach (Control old in body.Controls.Cast<Control>().ToList())
            {
                old.Dispose();
            }
            object content = Content(type);
            title.Text = type + ": " + (content == null ? "not connected" : (content as ContextHardwareResponse)?.DisplayName ?? content.ToString());
            Control view;
            if (type == HardwareFlyoutType.DDC)
            {
                view = new DdcControlsView(() => contextManager.DisplayResponse?.AvailableControls);
            }
            else
            {
                view = new PropertyGrid { SelectedObject = content, HelpVisible = false, ToolbarVisible = false };
            }
            view.Dock = DockStyle.Fill;
            body.Controls.Add(view);
            watched = Content(type) as INotifyPropertyChanged;
            if (watched != null)
            {
                watched.PropertyChanged += Watched_PropertyChanged;
            }
            Visible = true;
            BringToFront();
        }

        private void Watched_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Action refresh = () => { foreach (var grid in body.Controls.OfType<PropertyGrid>()) grid.Refresh(); };
            if (IsDisposed) return;
            if (IsHandleCreated && InvokeRequired) BeginInvoke(refresh); else refresh();
        }

        // Finds the devices of a flyout's kind through the context manager's drivers (every connection method).
        public static void FindHardware(ContextManager manager, HardwareFlyoutType type)
        {
            if (type == HardwareFlyoutType.Meter || type == HardwareFlyoutType.MeterCal)
            {
                manager.GetMetersSerial(0, 0).ToList();
                return;
            }
            foreach (ConnectionMethod method in Enum.GetValues(typeof(ConnectionMethod)))
            {
                if (type == HardwareFlyoutType.Source ? manager.FindSource(0, method, string.Empty) != null : manager.FindDisplay(0, method, string.Empty) != null)
                {
                    return;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && watched != null)
            {
                watched.PropertyChanged -= Watched_PropertyChanged;
            }
            base.Dispose(disposing);
        }
    }
}
