using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The meter profiler tool window: hosts a MeterProfilerVM (target and reference meter readings, profile creation).
    /// </summary>
    public class MeterProfilerWindow : ChildWindow, IMeterProfilerDataContext
    {
        public MeterProfilerWindow(ChildWindowBaseVM theAppContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(theAppContext, ChildWindowTypes.METER_PROFILER, parent, restoreData, new ChartSubType[] { ChartSubType.UnknownChart }, new RunType[] { RunType.METERPROFILING })
        {
            ProfilerVM = new MeterProfilerVM(theAppContext.TheAppContext);
        }

        public MeterProfilerVM ProfilerVM { get; private set; }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            ProfilerVM.Dispose();
        }
    }
}
