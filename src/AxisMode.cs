/*
 * Says whether a chart axis range is fixed, automatic or manual.
 */
namespace CalMAN_Workflow
{
    public enum AxisMode
    {
        Fixed,
        Auto,
        Manual
    }
}
