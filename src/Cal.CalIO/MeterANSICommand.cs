using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    // ANSI contrast: for each checkerboard patch (column, row; all cells of the uniformity grid by default) shows the
    // board, reads the patch and stores it in that uniformity cell (at its white or black point).
    public class MeterANSICommand : CalContextCommand
    {
        readonly List<Tuple<int, int>> positions;

        public MeterANSICommand()
        {
        }

        public MeterANSICommand(List<Tuple<int, int>> colRowPositions)
        {
            positions = colRowPositions;
        }

        protected internal override void Execute(CalContext context)
        {
            UniformityDataSet set = context.Data.UniformityData;
            int cols = Math.Max(1, context.Options.UniformityColumns), rows = Math.Max(1, context.Options.UniformityRows);
            IEnumerable<Tuple<int, int>> todo = positions ?? Enumerable.Range(0, rows).SelectMany(r => Enumerable.Range(0, cols).Select(c => Tuple.Create(c, r)));
            foreach (Tuple<int, int> pos in todo.ToList())
            {
                if (context.IOCancled)
                {
                    return;
                }
                ANSI_Pattern board = new ANSI_Pattern { Columns = cols, Rows = rows, Col = pos.Item1, Row = pos.Item2 };
                set.CurrentCol = pos.Item1;
                set.CurrentRow = pos.Item2;
                IOSteps.Show(context, board, PatternShowTypes.FULL);
                MeterReading r = IOSteps.Read(context);
                double level = board.IsWhiteAt(pos.Item1, pos.Item2) ? 1 : 0;
                MeasureDataPoint p = set.FilteredPoints.FirstOrDefault(m => Math.Abs(m.StimulusPercent - level) < 1e-6);
                if (p != null)
                {
                    set.PatternCursor = p.PatternIndex;
                    set.SetMeasurement(p.PatternIndex, r);
                }
                else
                {
                    set.SetSingleMeasurement(r);
                }
            }
        }
    }
}
