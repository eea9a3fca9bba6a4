using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Asks what to do with the meter profile when the meter mode changes: reset it, make a new one, or cancel.
    public class ProfileModeChangePrompt : ShellDialog, IProfileModeChangePrompt
    {
        public ProfileModeChangePrompt() : base("Meter mode changed", 420, 160)
        {
            AddBody(new Label { Text = "The meter mode changed. Reset the current profile, create a new profile, or cancel the change?", Padding = new Padding(8) });
            Add("Cancel", ProfileModeChangePromptResult.Cancel, DialogResult.Cancel);
            Add("New profile", ProfileModeChangePromptResult.New, DialogResult.OK);
            Add("Reset profile", ProfileModeChangePromptResult.Reset, DialogResult.OK);
        }

        public ProfileModeChangePromptResult PromptResult { get; private set; } = ProfileModeChangePromptResult.Cancel;

        private void Add(string text, ProfileModeChangePromptResult result, DialogResult dialogResult)
        {
            AddButton(text, dialogResult).Click += (s, e) => PromptResult = result;
        }
    }
}
