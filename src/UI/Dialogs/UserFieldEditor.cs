using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Edits the values of a source's user fields (key, type, value; read-only fields cannot be changed).
    public class UserFieldEditor : ShellDialog, IUserFieldEditor
    {
        private readonly DataGridView grid = new DataGridView { AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private IUserFieldSource dataContext;

        public UserFieldEditor() : base("User fields")
        {
            AddBody(grid);
            grid.Columns.Add("Key", "Field");
            grid.Columns.Add("Type", "Type");
            grid.Columns.Add("Value", "Value");
            grid.Columns[0].ReadOnly = true;
            grid.Columns[1].ReadOnly = true;
            AddOkCancel();
        }

        public IUserFieldSource DataContext
        {
            get { return dataContext; }
            set
            {
                dataContext = value;
                grid.Rows.Clear();
                foreach (IUserFields userField in value?.UserFieldSource?.UserFields ?? Enumerable.Empty<IUserFields>())
                {
                    int row = grid.Rows.Add(userField.Key, userField.ValueType, userField.Value);
                    grid.Rows[row].Cells[2].ReadOnly = userField.IsReadOnly;
                    grid.Rows[row].Tag = userField;
                }
            }
        }

        // Writes the edited values back through the source (which checks each value against its field type).
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && dataContext?.UserFieldSource != null)
            {
                grid.EndEdit();
                var undo = new List<System.Action>();
                foreach (DataGridViewRow row in grid.Rows)
                {
                    var field = (IUserFields)row.Tag;
                    string value = row.Cells[2].Value?.ToString() ?? string.Empty;
                    var oldValue = field.Value;
                    if (!field.IsReadOnly && value != field.Value && !dataContext.UserFieldSource.TrySetField(field.Key, value))
                    {
                        for (int i = undo.Count - 1; i >= 0; i--)
                            undo[i]();
                        MessageBox.Show(this, string.Format("'{0}' is not a valid {1} for {2}.", value, field.ValueType, field.Key), Text);
                        e.Cancel = true;
                        return;
                    }
                    if (!field.IsReadOnly && value != oldValue)
                        undo.Add(() => dataContext.UserFieldSource.TrySetField(field.Key, oldValue));
                }
            }
            base.OnFormClosing(e);
        }
    }
}
