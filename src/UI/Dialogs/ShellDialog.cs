using System.Drawing;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Base of the shell's small dialogs: a body filling the form above a row of buttons (OK/Cancel by default).
    public class ShellDialog : Form
    {
        public ShellDialog(string title, int width = 480, int height = 360)
        {
            Text = title;
            Size = new Size(width, height);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            Buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Controls.Add(Buttons);
        }

        public FlowLayoutPanel Buttons { get; private set; }

        // Adds the body control (docked to fill).
        protected T AddBody<T>(T body) where T : Control
        {
            body.Dock = DockStyle.Fill;
            Controls.Add(body);
            body.BringToFront();
            return body;
        }

        protected Button AddButton(string text, DialogResult result)
        {
            var button = new Button { Text = text, DialogResult = result, AutoSize = true };
            Buttons.Controls.Add(button);
            if (result == DialogResult.OK) AcceptButton = button;
            if (result == DialogResult.Cancel) CancelButton = button;
            return button;
        }

        protected void AddOkCancel()
        {
            AddButton("Cancel", DialogResult.Cancel);
            AddButton("OK", DialogResult.OK);
        }

        // A vertical stack of rows for the body.
        protected static TableLayoutPanel Rows()
        {
            return new TableLayoutPanel { ColumnCount = 2, AutoScroll = true, Padding = new Padding(6) };
        }

        protected static T AddRow<T>(TableLayoutPanel rows, string label, T control) where T : Control
        {
            rows.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            rows.Controls.Add(control);
            return control;
        }
    }
}
