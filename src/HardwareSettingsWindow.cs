/*
 * Hosts a HARDWARE_SETTINGS child window offering the SPWG_SETUP, M1_M2_SETUP,
 * MEASUREMENT_CONFIGURATION and PROBE_CONFIGURATION subtypes, and publicly exposes its
 * constructing context as childContextForVMS.
 */
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class HardwareSettingsWindow : ChildWindow
    {
        public ChildWindowBaseVM childContextForVMS { get; private set; }
        public HardwareSettingsWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(childContext, ChildWindowTypes.HARDWARE_SETTINGS, parent, restoreData, new ChartSubType[]{ ChartSubType.SPWG_SETUP, 
                ChartSubType.M1_M2_SETUP, ChartSubType.MEASUREMENT_CONFIGURATION, ChartSubType.PROBE_CONFIGURATION}, new RunType[]{ RunType.Unknown })
        {
            childContextForVMS = childContext;
        }

        /// <summary>
        /// The override only forwards to the base restore.
        /// </summary>
        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
        }
    }
}
