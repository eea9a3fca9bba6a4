using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    // Moves the run's data set cursor to the first, last, next or previous pattern and shows it.
    public class PatternSourceRelativeCommand : PatternSourceCommand
    {
        public PatternSourceRelativeCommand(RunType runType, PatternCursorMoveType move)
            : base(PatternShowTypes.FULL)
        {
            RunType = runType;
            Move = move;
        }

        public RunType RunType { get; private set; }
        public PatternCursorMoveType Move { get; private set; }

        protected internal override void Execute(CalContext context)
        {
            CalDataSet set = CalData.GetDataSets(context.Data, RunType);
            if (set == null)
            {
                return;
            }
            IFilterableDataset f = set as IFilterableDataset;
            List<MeasureDataPoint> points = (f != null ? f.FilteredPoints : set.Measurements).ToList();
            if (points.Count == 0)
            {
                return;
            }
            int at = points.FindIndex(p => p.PatternIndex == set.PatternCursor);
            int to;
            switch (Move)
            {
                case PatternCursorMoveType.First: to = 0; break;
                case PatternCursorMoveType.Last: to = points.Count - 1; break;
                case PatternCursorMoveType.Next: to = at < 0 ? 0 : System.Math.Min(at + 1, points.Count - 1); break;
                default: to = at < 0 ? 0 : System.Math.Max(at - 1, 0); break;
            }
            set.PatternCursor = points[to].PatternIndex;
            IOSteps.ShowPoint(context, points[to]);
        }
    }
}
