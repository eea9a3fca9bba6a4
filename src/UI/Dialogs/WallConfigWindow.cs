using System;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    // Sets up the display's video wall: its columns and rows and the monitor number of each panel (-1 for none), which
    // the wall calibration and the uniformity from the display wall read. Applied to the display when confirmed.
    public class WallConfigWindow : ShellDialog
    {
        private readonly DataGridView monitors = new DataGridView { AllowUserToAddRows = false, RowHeadersVisible = false, Height = 180 };

        public WallConfigWindow(DisplayDevice display) : base("Video wall - " + display.Name, 440, 340)
        {
            TableLayoutPanel rows = AddBody(Rows());
            NumericUpDown columnCount = AddRow(rows, "Columns", new NumericUpDown { Minimum = 1, Maximum = 32 });
            NumericUpDown rowCount = AddRow(rows, "Rows", new NumericUpDown { Minimum = 1, Maximum = 32 });
            AddRow(rows, "Monitor numbers", monitors);
            Arrange(Math.Max(1, display.WallCols), Math.Max(1, display.WallRows));
            foreach (DisplayWallSegment segment in display.WallSegments)
            {
                if (segment.ZeroIndexCol < monitors.ColumnCount && segment.ZeroIndexRow < monitors.RowCount)
                    monitors[segment.ZeroIndexCol, segment.ZeroIndexRow].Value = segment.MonitorID.Value;
            }
            columnCount.Value = monitors.ColumnCount;
            rowCount.Value = monitors.RowCount;
            EventHandler resize = (s, e) => Arrange((int)columnCount.Value, (int)rowCount.Value);
            columnCount.ValueChanged += resize;
            rowCount.ValueChanged += resize;
            AddOkCancel();
            FormClosing += (s, e) =>
            {
                if (DialogResult != DialogResult.OK) return;
                display.SetWall(monitors.ColumnCount, monitors.RowCount);
                foreach (DisplayWallSegment segment in display.WallSegments)
                {
                    int id;
                    if (!int.TryParse(Convert.ToString(monitors[segment.ZeroIndexCol, segment.ZeroIndexRow].Value), out id)) id = DisplayWallSegment.NotSet.Value;
                    segment.MonitorID = new DisplayWallSegment.WallMonitorID(id);
                }
            };
        }

        // Columns x rows cells; a new panel is numbered in row order.
        private void Arrange(int columns, int rows)
        {
            monitors.ColumnCount = columns;
            monitors.RowCount = rows;
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    monitors.Columns[c].HeaderText = (c + 1).ToString();
                    monitors.Columns[c].Width = 40;
                    if (monitors[c, r].Value == null) monitors[c, r].Value = r * columns + c;
                }
            }
        }
    }
}
