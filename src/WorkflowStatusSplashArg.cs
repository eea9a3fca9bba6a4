using Cal;
using CalAppPlatform;
using System.Windows;

namespace CalMAN_Workflow
{
    /// <summary>
    /// This object is used to store data that needs to be shared for a splash.
    /// This is not to be confused with splash. This is just that status splash.
    /// </summary>
    public class WorkflowStatusSplashArg
    {
        /// <summary>
        /// Public fields with no validation; callers set them directly, so readers must allow for
        /// unset ones.
        /// </summary>
        public object arg;
        public WorkflowSaveRestoreTypes restoreType;
        public IWorkflowStatusSplash sender;
    }
}
