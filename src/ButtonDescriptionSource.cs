/*
 * Says whether a button's description is static or computed dynamically.
 */
namespace CalMAN_Workflow
{
    public enum ButtonDescriptionSource
    {
        Static,
        Dynamic
    }
}
