using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    // The plain views of windows that hold results, each following its window and the data set it reads: pass/fail (its
    // state and statement), uniformity and ANSI (the grid of cells with each cell's measured Y), the dE cross-check and
    // ECDIS check (the table of comparisons with their measured and target dE76; ECDIS's pass state and errors), the chart
    // legend (the series names and colours of the charts on its page), the colour comparator (ColorComparatorView).
    public static class ResultViews
    {
        // The view of a window that holds results; null for any other window.
        public static Control Create(ChildWindow window)
        {
            switch (window)
            {
                case PassFailWindow passFail: return PassFailView(passFail);
                case UniformityWindow uniformity: return CellsView(uniformity, () => uniformity.UniformityData, () => uniformity.Rows, () => uniformity.Cols, uniformity.SetCollection);
                case ANSIWindow ansi: return CellsView(ansi, () => ansi.UniformityData, () => ansi.Rows, () => ansi.Cols, null);
                case DeltaE_CrossCheckWindow crossCheck: return CrossCheckView(crossCheck);
                case ChartLegendWindow legend: return LegendView(legend);
                case ColorComparatorWindow comparator: return new ColorComparatorView(comparator);
                default: return null;
            }
        }

        // Runs update now, when the window reports a change and when the data set it reads (looked up again on each
        // change of the window) takes a reading, makes its points again or reports a change (uniformity's cell read next),
        // when another set of its data takes a reading that moves the reference white or black, and when its options change.
        public static void FollowData(INotifyPropertyChanged window, Func<CalDataSet> dataSet, Control view, Action update)
        {
            CalDataSet followed = null;
            EventHandler changed = (s, e) => ChildWindowViews.RunOn(view, update);
            EventHandler read = (s, e) => { if (s == followed || ((CalDataSet)s).Data.ReferenceMoved) changed(s, e); };
            PropertyChangedEventHandler moved = (s, e) => ChildWindowViews.RunOn(view, update);
            Action hook = () =>
            {
                CalDataSet now = view.IsDisposed ? null : dataSet();
                if (now == followed) return;
                if (followed != null) { followed.Data.ChildDataChanged -= read; followed.DataPointsUpdated -= changed; followed.PropertyChanged -= moved; followed.Options.PropertyChanged -= moved; }
                followed = now;
                if (followed != null) { followed.Data.ChildDataChanged += read; followed.DataPointsUpdated += changed; followed.PropertyChanged += moved; followed.Options.PropertyChanged += moved; }
            };
            view.Disposed += (s, e) => hook();
            ChildWindowViews.Follow(window, view, () => { hook(); update(); });
        }

        private static Control PassFailView(PassFailWindow window)
        {
            var view = new Label { TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.White, AutoEllipsis = true, Font = new Font(Control.DefaultFont.FontFamily, 12, FontStyle.Bold) };
            ChildWindowViews.Follow(window, view, () =>
            {
                view.BackColor = window.IsPass ? Color.ForestGreen : Color.Firebrick;
                view.Text = Localizer.LOC(window.IsPass ? "PASS" : "FAIL") + Environment.NewLine + window.Statement;
            });
            return view;
        }

        private static DataGridView Table()
        {
            return new DataGridView { ReadOnly = true, AllowUserToAddRows = false, AllowUserToResizeRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.CellSelect, MultiSelect = false };
        }

        // Fills the table: a first column of row names, then one column per column name; cell(row, column) the text.
        private static void Fill(DataGridView table, IList<string> columns, IList<string> rows, Func<int, int, string> cell)
        {
            table.Columns.Clear();
            table.Columns.Add("Name", "");
            DataGridViewCellStyle names = table.ColumnHeadersDefaultCellStyle.Clone();
            names.SelectionBackColor = names.BackColor;
            names.SelectionForeColor = names.ForeColor;
            table.Columns[0].DefaultCellStyle = names;
            for (int c = 0; c < columns.Count; c++) table.Columns.Add("C" + c, columns[c]);
            foreach (DataGridViewColumn column in table.Columns) column.SortMode = DataGridViewColumnSortMode.NotSortable;
            for (int r = 0; r < rows.Count; r++) table.Rows.Add(new object[] { rows[r] }.Concat(columns.Select((name, c) => cell(r, c))).ToArray());
            table.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            table.ClearSelection();
        }

        // Rows x columns of cells (R1 C1 top left), each its set readings' Y (brightest first); the cell read next marked.
        // Clicking a cell makes it the one read next (select), where the window offers that.
        private static Control CellsView(ChildWindow window, Func<UniformityDataSet> data, Func<int> rows, Func<int> cols, Action<int, int> select)
        {
            DataGridView view = Table();
            bool updating = false;
            FollowData(window, data, view, () =>
            {
                UniformityDataSet set = data();
                List<MeasureCollection> cells = set?.UniformityCollections.ToList() ?? new List<MeasureCollection>();
                updating = true;
                Fill(view, Enumerable.Range(1, cols()).Select(c => "C" + c).ToList(), Enumerable.Range(1, rows()).Select(r => "R" + r).ToList(),
                    (r, c) => string.Join(" / ", cells.FirstOrDefault(m => m.Row == r && m.Col == c)?.Where(p => p.IsSet).OrderByDescending(p => p.StimulusPercent).Select(p => p.Y.ToString("0.###")) ?? new string[0]));
                if (set != null && set.CurrentRow < view.Rows.Count && set.CurrentCol + 1 < view.Columns.Count)
                {
                    // Marked also while selected (the cell clicked).
                    DataGridViewCellStyle next = view.Rows[set.CurrentRow].Cells[set.CurrentCol + 1].Style;
                    next.BackColor = next.SelectionBackColor = Color.LightSteelBlue;
                    next.SelectionForeColor = view.DefaultCellStyle.ForeColor;
                }
                updating = false;
            });
            view.CellClick += (s, e) => { if (!updating && select != null && e.RowIndex >= 0 && e.ColumnIndex > 0) select(e.ColumnIndex - 1, e.RowIndex); };
            return view;
        }

        // One row and one column per point: measured dE76 of the pair (target dE76). ECDIS adds its pass state and errors.
        private static Control CrossCheckView(DeltaE_CrossCheckWindow window)
        {
            var panel = new Panel();
            DataGridView table = Table();
            table.Dock = DockStyle.Fill;
            var ecdis = window as ECDIS_CheckWindow;
            var state = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 4 * Control.DefaultFont.Height + 6, Visible = ecdis != null, ForeColor = Color.White };
            panel.Controls.Add(table);
            panel.Controls.Add(state);
            FollowData(window, () => window.CurrentDataset, panel, () =>
            {
                PointComparision[,] comparisons = window.ComparisionArray;
                List<string> labels = Enumerable.Range(0, comparisons?.GetLength(0) ?? 0).Select(i => comparisons[i, i].Point1.Label).ToList();
                Fill(table, labels, labels, (r, c) =>
                {
                    PointComparision pair = comparisons[r, c];
                    return pair.Point1.IsSet && pair.Point2.IsSet ? $"{pair.dE?.dE76_Lab:0.0} ({pair.Target_dE?.dE76_Lab:0.0})" : "";
                });
                if (ecdis != null)
                {
                    state.BackColor = ecdis.Passed ? Color.ForestGreen : Color.Firebrick;
                    state.Text = Localizer.LOC(ecdis.Passed ? "PASS" : "FAIL") + (ecdis.AllSet ? "" : " (" + Localizer.LOC("NOT_ALL_MEASURED") + ")") + Environment.NewLine
                        + "dE: " + string.Join(", ", ecdis.DeRangeList) + Environment.NewLine
                        + "Y: " + string.Join(", ", ecdis.LuminanceRangeList) + Environment.NewLine
                        + "dE x: " + string.Join(", ", ecdis.CrossCheckList);
                }
            });
            return panel;
        }

        // Each series of each chart on the legend's page: its colour and "chart title: series".
        private static Control LegendView(ChartLegendWindow window)
        {
            var view = new ListBox { DrawMode = DrawMode.OwnerDrawFixed, IntegralHeight = false, BorderStyle = BorderStyle.None };
            view.DrawItem += (s, e) =>
            {
                if (e.Index < 0) return;
                var item = (KeyValuePair<string, Color>)view.Items[e.Index];
                e.DrawBackground();
                using (var brush = new SolidBrush(item.Value)) e.Graphics.FillRectangle(brush, e.Bounds.Left + 2, e.Bounds.Top + 2, 14, e.Bounds.Height - 4);
                TextRenderer.DrawText(e.Graphics, item.Key, e.Font, new Point(e.Bounds.Left + 20, e.Bounds.Top), e.ForeColor);
            };
            INotifyCollectionChanged windows = window.WorkflowParent?.ChildWindows;
            var followed = new List<INotifyPropertyChanged>();
            PropertyChangedEventHandler changed = null;
            Action update = () =>
            {
                followed.ForEach(f => f.PropertyChanged -= changed);
                followed.Clear();
                view.Items.Clear();
                foreach (BaseChartWindow chart in window.WorkflowParent?.ChildWindows.OfType<BaseChartWindow>().ToList() ?? new List<BaseChartWindow>())
                {
                    followed.Add(chart);
                    BaseChartVM vm = chart.CurrentChartVM;
                    if (vm == null) continue;
                    followed.Add(vm);
                    foreach (SeriesBindingInfo series in (vm.TargetBindings ?? new List<SeriesBindingInfo>()).Concat(vm.MeasuredBindings ?? new List<SeriesBindingInfo>()))
                    {
                        string target = vm.TargetBindings != null && vm.TargetBindings.Contains(series) ? " (" + Localizer.LOC("TARGET") + ")" : "";
                        Color color = ChartPlotView.BrushColor(series.SeriesColorInfo?.GetBrush(null, ChartStyle.LINE)) ?? Color.LightGray;
                        view.Items.Add(new KeyValuePair<string, Color>(chart.ChartTitle + ": " + Localizer.LOC(series.DependentPath) + target, color));
                    }
                }
                followed.ForEach(f => f.PropertyChanged += changed);
            };
            changed = (s, e) => ChildWindowViews.RunOn(view, update);
            NotifyCollectionChangedEventHandler added = (s, e) => ChildWindowViews.RunOn(view, update);
            if (windows != null) windows.CollectionChanged += added;
            view.Disposed += (s, e) => { followed.ForEach(f => f.PropertyChanged -= changed); if (windows != null) windows.CollectionChanged -= added; };
            update();
            return view;
        }
    }
}
