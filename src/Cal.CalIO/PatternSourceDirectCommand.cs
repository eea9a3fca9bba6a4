namespace Cal.CalIO
{
    // Moves the run's data set cursor to a pattern (and run) and shows that pattern.
    public class PatternSourceDirectCommand : PatternSourceCommand
    {
        public PatternSourceDirectCommand(RunType runType, int patternIndex)
            : this(runType, patternIndex, -1, PatternShowTypes.FULL)
        {
        }

        public PatternSourceDirectCommand(RunType runType, int patternIndex, PatternShowTypes showType)
            : this(runType, patternIndex, -1, showType)
        {
        }

        // runIndex: the run of a multi-run set (-1 keeps the current run).
        public PatternSourceDirectCommand(RunType runType, int patternIndex, int runIndex, PatternShowTypes showType)
            : base(showType)
        {
            RunType = runType;
            PatternIndex = patternIndex;
            RunIndex = runIndex;
        }

        public RunType RunType { get; private set; }
        public int PatternIndex { get; private set; }
        public int RunIndex { get; private set; }

        protected internal override void Execute(CalContext context)
        {
            CalDataSet set = CalData.GetDataSets(context.Data, RunType);
            if (set == null)
            {
                return;
            }
            IMultiRunDataSet multi = set as IMultiRunDataSet;
            if (multi != null && RunIndex >= 0 && RunIndex < multi.RunCount)
            {
                multi.CurrentRunIndex = RunIndex;
            }
            MeasureDataPoint p = set.PointAt(PatternIndex);
            if (p == null)
            {
                return;
            }
            set.PatternCursor = PatternIndex;
            IOSteps.ShowPoint(context, p);
        }
    }
}
