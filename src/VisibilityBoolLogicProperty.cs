using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The pass/fail statement that decides whether a child window, layout, category or report page is shown.
    /// Created by workflow components with their own context, which it then owns.
    /// </summary>
    public class VisibilityBoolLogicProperty : BoolLogicProperty
    {
        const string VISIBILITY_LOGIC_KEY = "VisibilityStatement";

        private readonly bool _OwnsContext;

        public VisibilityBoolLogicProperty(ChildWindowBaseVM parentContext, ChildWindowSaved restoreData)
            : base(parentContext, restoreData)
        {
        }

        public VisibilityBoolLogicProperty(CalAppContext mainAppContext, WorkflowBase parentWorkflow, WorkflowComponent containingComponent)
            : base(new ChildWindowBaseVM(mainAppContext, parentWorkflow, containingComponent), null)
        {
            _OwnsContext = true;
        }

        protected override string GetPropSaveKey()
        {
            return VISIBILITY_LOGIC_KEY;
        }

        protected override string GetDefaultTitle()
        {
            return CalAppPlatform.Localizer.LOC("VISIBILITY_CONDITION");
        }

        protected override void DisposeManaged()
        {
            ChildWindowBaseVM ownedContext = _OwnsContext ? parentContext : null;
            base.DisposeManaged();
            ownedContext?.Dispose();
        }
    }
}
