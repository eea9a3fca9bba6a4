using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Asks the user to approve entering data whose pattern and measurement parents differ, showing what is concerned.
    public class PromptTitleConfirm : ShellDialog, IPromptTitleConfirm
    {
        private readonly PropertyGrid grid = new PropertyGrid { HelpVisible = false, ToolbarVisible = false };

        public PromptTitleConfirm() : base("Confirm", 420, 320)
        {
            AddBody(grid);
            Controls.Add(new Label { Text = "The data comes from a different pattern or measurement parent. Continue?", Dock = DockStyle.Top, Height = 36 });
            AddButton("No", DialogResult.Cancel);
            AddButton("Yes", DialogResult.OK);
        }

        public object DataContext
        {
            get { return grid.SelectedObject; }
            set { grid.SelectedObject = value; }
        }
    }
}
