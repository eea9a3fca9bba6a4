/*
 * Says whether a context applies globally or only locally.
 */
namespace CalMAN_Workflow
{
    public enum ContextScopes
    {
        Global,
        Local
    }
}
