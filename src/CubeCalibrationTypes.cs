/*
 * Lists the cube calibration methods, from custom and fixed-size grids to LUT, matrix and
 * interactive variants, plus a list mode.
 */
namespace CalMAN_Workflow
{
    using System.Collections.Generic;

    public enum CubeCalibrationTypes
    {
        Custom,
        Hybrid_5,
        Fixed_7,
        Fixed_9,
        Fixed_13,
        Fixed_17,
        Fixed_21,
        Lightning_LUT,
        Lighting_LUT,
        iRP_Time,
        iRP_Point,
        Matrix_LUT,
        MatrixRamp,
        MatrixRampLUT,
        InteractativeCal,
        List
    }
}
