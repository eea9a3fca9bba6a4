/*
 * Describes an action as an agent, a command name and both the processed and the raw parameter
 * arrays.
 */
namespace CalMAN_Workflow
{
    public interface IAppActionCommand
    {
        ActionAgents Agent { get; }

        string Command { get; }

        string[] Parameters { get; }

        string[] RawParameters { get; }
    }
}
