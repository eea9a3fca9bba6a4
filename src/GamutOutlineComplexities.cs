/*
 * Detail levels for drawing a gamut outline, from low to very high.
 */
namespace CalMAN_Workflow
{
    public enum GamutOutlineComplexities
    {
        Low,
        Medium,
        High,
        VeryHigh
    }
}
