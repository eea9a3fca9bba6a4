using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // The display's DDC controls as rows of name and value (text, check box, list or number box by the control's type); a
    // change is written to the display (DynamicControl.Value).
    public class DdcControlsView : FlowLayoutPanel
    {
        private readonly Func<IEnumerable<DynamicControl>> source;

        public DdcControlsView(DDC_FilteredList list)
            : this(() => list.FilteredDisplayControls.Select(kv => kv.Value))
        {
            ((INotifyCollectionChanged)list.FilteredDisplayControls).CollectionChanged += (s, e) => Reload();
        }

        public DdcControlsView(Func<IEnumerable<DynamicControl>> controls)
        {
            source = controls;
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            AutoScroll = true;
            Reload();
        }

        public void Reload()
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action(Reload));
                return;
            }
            Controls.Clear();
            foreach (DynamicControl control in source() ?? Enumerable.Empty<DynamicControl>())
            {
                Controls.Add(Row(control));
            }
        }

        private static Control Row(DynamicControl control)
        {
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(2) };
            row.Controls.Add(new Label { Text = control.DisplayName, Width = 140, TextAlign = System.Drawing.ContentAlignment.MiddleLeft });
            if (control.Type == DisplayControlTypes.TextControl)
            {
                // A text control is read (its text), not set
                row.Controls.Add(new TextBox { Text = control.TextValue, ReadOnly = true, Width = 160 });
                return row;
            }
            // An on/off control is a check box, a list control a choice of its values, any other a number box.
            Control box;
            Func<double> read = null;
            Action<double> set;
            bool updating = false;
            EventHandler changed = (s, e) => { if (!updating) { control.Value = read(); control.Commit(); } };
            if (control.Type == DisplayControlTypes.BoolControl)
            {
                var check = new CheckBox { AutoSize = true };
                check.CheckedChanged += changed;
                box = check;
                read = () => check.Checked ? 1 : 0;
                set = v => check.Checked = v != 0;
            }
            else if (control.Type == DisplayControlTypes.ListControl)
            {
                var list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
                list.Items.AddRange(Enumerable.Range((int)control.Min, (int)(control.Max - control.Min) + 1).Cast<object>().ToArray());
                list.SelectedIndexChanged += changed;
                box = list;
                read = () => (int)(list.SelectedItem ?? 0);
                set = v => list.SelectedItem = (int)Math.Round(v);
            }
            else
            {
                var number = new NumericUpDown
                {
                    Minimum = (decimal)control.Min,
                    Maximum = (decimal)Math.Max(control.Min, control.Max),
                    DecimalPlaces = control.Max - control.Min <= 2 ? 3 : 0,
                    Increment = control.Max - control.Min <= 2 ? 0.01m : 1m,
                    Width = 80,
                };
                number.ValueChanged += changed;
                box = number;
                read = () => (double)number.Value;
                set = v => number.Value = Math.Max(number.Minimum, Math.Min(number.Maximum, (decimal)v));
            }
            box.Enabled = control.IsEnabled && !control.IsReadOnly;
            Action show = () => { updating = true; set(control.Value); updating = false; };
            show();
            control.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != "Value" || box.IsDisposed) return;
                if (box.IsHandleCreated && box.InvokeRequired) box.BeginInvoke(show); else show();
            };
            row.Controls.Add(box);
            return row;
        }
    }
}
