using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // The settings panel (IConfingPanel): the workflow's colour-space options (basic), the workflow itself (advanced),
    // the application's colour-space settings or its preferences, each edited in a PropertyGrid.
    public class SettingsPanel : Panel, IConfingPanel
    {
        private readonly Func<Workflow> workflow;
        private readonly Func<AppSettings> settings;
        private readonly ComboBox modes = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, HelpVisible = true };

        static SettingsPanel()
        {
            // The workflow's lock (advanced mode) opens in the grid: unlocked, it unlocks every category, layout and window
            TypeDescriptor.AddAttributes(typeof(LockPositionProperty), new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
        }

        public SettingsPanel(Func<Workflow> currentWorkflow, Func<AppSettings> currentSettings)
        {
            workflow = currentWorkflow;
            settings = currentSettings;
            Controls.Add(grid);
            Controls.Add(modes);
            foreach (PreferencesPanelModes mode in Enum.GetValues(typeof(PreferencesPanelModes)))
            {
                modes.Items.Add(mode);
            }
            modes.SelectedIndexChanged += (s, e) => PanelMode = (PreferencesPanelModes)modes.SelectedItem;
            PanelMode = PreferencesPanelModes.WorkflowBasic;
        }

        private PreferencesPanelModes panelMode;
        public PreferencesPanelModes PanelMode
        {
            get { return panelMode; }
            set
            {
                panelMode = value;
                if (!Equals(modes.SelectedItem, value))
                {
                    modes.SelectedItem = value;
                }
                Reload();
            }
        }

        // Shows what the mode edits.
        public void Reload()
        {
            Workflow wf = workflow();
            AppSettings app = settings();
            switch (panelMode)
            {
                case PreferencesPanelModes.WorkflowBasic: grid.SelectedObject = wf?.ColorspaceOptions; break;
                case PreferencesPanelModes.WorkflowAdvanced: grid.SelectedObject = wf; break;
                case PreferencesPanelModes.AppColor: grid.SelectedObject = app?.UI_Preferences?.UI_OptionsSource; break;
                default: grid.SelectedObject = app?.UI_Preferences; break;
            }
        }
    }
}
