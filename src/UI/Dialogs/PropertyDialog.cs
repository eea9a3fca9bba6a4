using System.Collections;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // A plain editor: an object in a PropertyGrid, or a list to pick one item from, with OK and Cancel.
    public class PropertyDialog : ShellDialog
    {
        private readonly PropertyGrid grid = new PropertyGrid { ToolbarVisible = false };

        public PropertyDialog(string title, object subject) : base(title, 440, 480)
        {
            grid.SelectedObject = subject;
            AddBody(grid);
            AddOkCancel();
        }

        // Replaces the grid by a list of the items; the chosen one is the list's SelectedItem.
        public ListBox SetList(IEnumerable items)
        {
            Controls.Remove(grid);
            var list = AddBody(new ListBox());
            foreach (object item in items ?? new object[0]) list.Items.Add(item);
            if (list.Items.Count > 0) list.SelectedIndex = 0;
            return list;
        }
    }
}
