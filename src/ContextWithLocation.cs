using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Context decorator that includes the context indices of Sources, Dislays and Meters.
    /// </summary>
    public class ContextWithLocation
    {
        public CalContext Context { get; private set; }
        public WorkflowContextIndex Index { get; private set; }

        public ContextWithLocation(CalContext context, Workflow parentWorkflow)
        {
            Context = context;
            WorkflowContextIndex index;
            // When the workflow does not contain the context, Index keeps its default value.
            // parentWorkflow must not be null.
            if (parentWorkflow.TryFindIndex(context, out index))
                Index = index;
        }
    }
}
