using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Edits the LUT retarget settings before a retarget.
    public class LutRetargetWindow : ShellDialog, ILutRetargetWindow
    {
        public LutRetargetWindow(RetargetLUTSettings settings) : base("Retarget LUT", 420, 360)
        {
            Settings = settings;
            AddBody(new PropertyGrid { SelectedObject = settings, ToolbarVisible = false });
            AddOkCancel();
        }

        public RetargetLUTSettings Settings { get; private set; }
    }
}
