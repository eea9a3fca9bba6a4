/*
 * Requests a child window can make: help, properties, z-order changes, activation.
 */
namespace CalMAN_Workflow
{
    public enum ChildWindowRequestType
    {
        HelpRequest,
        PropertiesRequest,
        SendToFront,
        SendToBack,
        Activate
    }
}
