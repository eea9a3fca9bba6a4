using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Edits the three action strings of an action property: before the logic, the logic action, after it.
    public class LogicActionCreator : ShellDialog, ILogicActionCreator
    {
        private readonly TextBox pre = new TextBox(), logic = new TextBox(), post = new TextBox();
        private ActionLogicBaseProperty actionProperty;

        public LogicActionCreator() : base("Actions", 560, 220)
        {
            var rows = AddBody(Rows());
            rows.ColumnCount = 3;
            AddLine(rows, 0, "Pre-logic action", pre);
            AddLine(rows, 1, "Logic action", logic);
            AddLine(rows, 2, "Post-logic action", post);
            AddOkCancel();
        }

        private void AddLine(TableLayoutPanel rows, int row, string label, TextBox box)
        {
            rows.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            box.Width = 340;
            rows.Controls.Add(box, 1, row);
            var build = new Button { Text = "...", Width = 30 };
            build.Click += (s, e) =>
            {
                using (var creator = new ActionCreator(actionProperty?.TheChildContext?.TheAppContext, box.Text))
                {
                    if (creator.ShowDialog(this) == DialogResult.OK) box.Text = creator.ActionStringText;
                }
            };
            rows.Controls.Add(build, 2, row);
        }

        public ActionLogicBaseProperty ActionProperty
        {
            get { return actionProperty; }
            set
            {
                actionProperty = value;
                pre.Text = value?.PreLogicAction ?? string.Empty;
                logic.Text = value?.LogicActionString ?? string.Empty;
                post.Text = value?.PostLogicAction ?? string.Empty;
                logic.Enabled = value != null && value.HasLogicAction;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && actionProperty != null)
            {
                actionProperty.PreLogicAction = pre.Text.Trim();
                if (actionProperty.HasLogicAction) actionProperty.LogicActionString = logic.Text.Trim();
                actionProperty.PostLogicAction = post.Text.Trim();
            }
            base.OnFormClosing(e);
        }
    }
}
