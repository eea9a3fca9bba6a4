/*
 * Axis scale kinds; Linear is an alias with the same value as Range.
 */
namespace CalMAN_Workflow
{
    using System;

    public enum AxisType
    {
        Range,
        Category,
        Log,
        Linear = Range
    }
}
