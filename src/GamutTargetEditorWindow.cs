/*
 * Hosts a GAMUT_EDITOR child window that accepts only the unknown chart subtype and run type,
 * creating a GamutTargetEditorVM exposed through GamutVM.
 */
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class GamutTargetEditorWindow : ChildWindow, IGamutTargetDataContext
    {
        public GamutTargetEditorWindow(ChildWindowBaseVM theAppContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(theAppContext, ChildWindowTypes.GAMUT_EDITOR , parent, restoreData, new ChartSubType[]{ ChartSubType.UnknownChart }, new RunType[]{ 
                RunType.Unknown})
        {
            GamutVM = new GamutTargetEditorVM(theAppContext);
        }
        public GamutTargetEditorVM GamutVM { get; private set; }

        /// <summary>
        /// Disposal runs the base cleanup first and then releases GamutVM.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            GamutVM.Dispose();
        }
    }
}
