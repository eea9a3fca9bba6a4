using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // The display's DDC controls as rows of name and number box; a change is written to the display (DynamicControl.Value).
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
            var box = new NumericUpDown
            {
                Minimum = (decimal)control.Min,
                Maximum = (decimal)Math.Max(control.Min, control.Max),
                DecimalPlaces = control.Max - control.Min <= 2 ? 3 : 0,
                Increment = control.Max - control.Min <= 2 ? 0.01m : 1m,
                Width = 80,
                Enabled = control.IsEnabled && !control.IsReadOnly,
            };
            bool updating = false;
            Action show = () => { updating = true; box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, (decimal)control.Value)); updating = false; };
            show();
            box.ValueChanged += (s, e) => { if (!updating) { control.Value = (double)box.Value; control.Commit(); } };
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
