/*
 * Picks the minimum or the maximum end of an axis range.
 */
namespace CalMAN_Workflow
{
    public enum AxisRangeType
    {
        MinVal,
        MaxVal
    }
}
