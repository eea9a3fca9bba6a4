/*
 * Sizes and variants of the virtual LUT used for cube auto-calibration.
 */
namespace CalMAN_Workflow
{
    public enum CubeAutoCalComplexity
    {
        VirtualLUT_Small,
        VirtualLUT_Medium,
        VirtualLUT_Large,
        VirtualLUT_Full,
        VirtualLUT_RampsOnly,
        VirtualLUT_Custom
    }
}
