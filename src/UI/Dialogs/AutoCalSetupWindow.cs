using System.Linq;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Shows each auto-cal setting of a run (luminance, two-point, cube, ICC) for editing before it starts.
    public class AutoCalSetupWindow : ShellDialog, IAutoCalSetupWindow
    {
        public AutoCalSetupWindow(MasterAutoCalSetting settings) : base("AutoCal setup", 460, 520)
        {
            AutoCalSettings = settings;
            var tabs = AddBody(new TabControl());
            foreach (IAutoCalSetting setting in settings.AllSettings.Where(s => s != null))
            {
                var page = new TabPage(setting.GetType().Name);
                page.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = setting, ToolbarVisible = false });
                tabs.TabPages.Add(page);
            }
            var general = new TabPage("General");
            general.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = settings, ToolbarVisible = false });
            tabs.TabPages.Add(general);
            AddOkCancel();
        }

        public MasterAutoCalSetting AutoCalSettings { get; private set; }
    }
}
