using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    // The views of the windows that show settings held outside their view-model: licensing (the licence server's answer,
    // then each permission of the current licence, its features and run types, granted or refused) and hardware settings
    // (the page context's meter, source and display, each as the hardware flyout shows it).
    public static class SettingsViews
    {
        // The view of a licensing or hardware settings window; null for any other window.
        public static Control Create(ChildWindow window)
        {
            switch (window)
            {
                case LicenseSettingsWindow licensing: return LicensingView(licensing.LicenseContext.AppLicensing);
                case HardwareSettingsWindow hardware: return HardwareView(hardware.childContextForVMS);
                default: return null;
            }
        }

        private static Control LicensingView(ApplicationLicensing licensing)
        {
            var view = new Panel();
            var answer = new Label { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(2, 4, 2, 4), Text = "Licence server: " + licensing.ServerMessage };
            var table = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };
            table.Columns.Add("Permission", "Permission");
            table.Columns.Add("State", "State");
            LicensePermissions permissions = licensing.CurrentPermissions;
            foreach (var feature in typeof(LicenseFeatures).GetProperties().Where(p => p.PropertyType == typeof(bool)))
            {
                table.Rows.Add(feature.Name, (bool)feature.GetValue(permissions.Features) ? "granted" : "refused");
            }
            foreach (RunTypeLicense runType in permissions.RunTypes.LicensedRunTypes.Values)
            {
                table.Rows.Add("Run type " + runType.RunType, runType.Enabled ? "granted" : "refused");
            }
            view.Controls.Add(table);
            view.Controls.Add(answer);
            return view;
        }

        // The three side by side, made again when the page's context or one of its devices changes.
        private static Control HardwareView(ChildWindowBaseVM vm)
        {
            var view = new TableLayoutPanel { ColumnCount = 3, RowCount = 1 };
            HardwareFlyoutType[] types = { HardwareFlyoutType.Meter, HardwareFlyoutType.Source, HardwareFlyoutType.Display };
            foreach (HardwareFlyoutType type in types)
            {
                view.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / types.Length));
            }
            view.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            object[] shown = null;
            Action update = () =>
            {
                IContextInfo context = vm.ChildCalContext;
                object[] contents = { context?.MeterData, context?.SourceData, context?.DisplayData };
                if (shown != null && shown.SequenceEqual(contents)) return;
                shown = contents;
                foreach (Control old in view.Controls.Cast<Control>().ToList())
                {
                    old.Dispose();
                }
                for (int i = 0; i < types.Length; i++)
                {
                    var device = new Panel { Dock = DockStyle.Fill, Margin = new Padding(2) };
                    Control settings = HardwareFlyout.SettingsView(contents[i]);
                    settings.Dock = DockStyle.Fill;
                    device.Controls.Add(settings);
                    device.Controls.Add(new Label { Dock = DockStyle.Top, Height = 22, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold), Text = HardwareFlyout.Title(types[i], contents[i]) });
                    view.Controls.Add(device, i, 0);
                }
            };
            ChildWindowViews.FollowHeld(vm, () => vm.ChildCalContext, e => true, view, update);
            return view;
        }
    }
}
