/*
 * Names the agents that can carry out an application action.
 */
namespace CalMAN_Workflow
{
    public enum ActionAgents
    {
        NOAGENT,
        DATASET,
        METER,
        SOURCE,
        DISPLAYACTION,
        WORKFLOW,
        OPTIONS,
        APPLICATION_SHELL,
        LINK,
        OUTPUT
    }
}
