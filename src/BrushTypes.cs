/*
 * Says whether a brush paints a solid colour or a gradient.
 */
namespace CalMAN_Workflow
{
    public enum BrushTypes
    {
        Solid,
        Gradient
    }
}
