/*
 * Hosts a DISC_IR_EDITOR child window that accepts only the unknown chart subtype and run type,
 * and creates a Disc_IR_EditorVM from the given context, exposed through DiscEditorVM.
 */
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class Disc_IR_EditorWindow : ChildWindow, IDisc_IR_EditorDataContext
    {
        public Disc_IR_EditorWindow(ChildWindowBaseVM theAppContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(theAppContext, ChildWindowTypes.DISC_IR_EDITOR, parent, restoreData, new ChartSubType[] { ChartSubType.UnknownChart }, new RunType[]{ RunType.Unknown })
        {
            DiscEditorVM = new Disc_IR_EditorVM(theAppContext);
        }
        public Disc_IR_EditorVM DiscEditorVM { get; private set; }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
        }
    }
}
