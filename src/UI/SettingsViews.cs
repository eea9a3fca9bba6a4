using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    // The views of the windows that show settings held outside their view-model: licensing (the licence server's answer,
    // then each permission of the current licence, its features and run types, granted or refused).
    public static class SettingsViews
    {
        // The view of a licensing window; null for any other window.
        public static Control Create(ChildWindow window)
        {
            switch (window)
            {
                case LicenseSettingsWindow licensing: return LicensingView(licensing.LicenseContext.AppLicensing);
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
    }
}
