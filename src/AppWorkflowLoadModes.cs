/*
 * Says whether the application loads no workflow, the last one, or a specific one.
 */
namespace CalMAN_Workflow
{
    public enum AppWorkflowLoadModes
    {
        NoWorkflow,
        LoadLast,
        LoadSpecific
    }
}
