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
            foreach (Control old in body.Controls.Cast<Control>().ToList())
            {
                old.Dispose();
            }
            object content = Content(type);
            title.Text = Title(type, content);
            Control view = type == HardwareFlyoutType.DDC ? new DdcControlsView(() => contextManager.DisplayResponse?.AvailableControls) : SettingsView(content);
            view.Dock = DockStyle.Fill;
            body.Controls.Add(view);
            Visible = true;
            BringToFront();
        }

        // The title of a device's settings: the kind of device and its name.
        public static string Title(HardwareFlyoutType type, object content)
        {
            return type + ": " + (content == null ? "not connected" : (content as ContextHardwareResponse)?.DisplayName ?? content.ToString());
        }

        // A device's settings (its hardware response) in a PropertyGrid, refreshed as they change.
        public static PropertyGrid SettingsView(object content)
        {
            var grid = new PropertyGrid { SelectedObject = content, HelpVisible = false, ToolbarVisible = false };
            if (content is INotifyPropertyChanged changing)
            {
                ChildWindowViews.Follow(changing, grid, grid.Refresh);
            }
            return grid;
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
    }
}
