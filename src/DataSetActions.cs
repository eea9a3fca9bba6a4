/*
 * Lists the operations on a data set: adding custom color sets, the export formats, cube gamut
 * recalculation, setting ramp or run type, and clearing.
 */
namespace CalMAN_Workflow
{
    public enum DataSetActions
    {
        NOACTION,
        AddCustomColorSet,
        EXPORT,
        EXPORT_ReportSource,
        EXPORT_ECDIS_MAP,
        EXPORT_DRAPER_DATA,
        EXPORT_CubeVol_XYZ,
        EXPORT_CubeVol_Lab,
        EXPORT_CubeVol_ICtCp,
        RECALC_CUBE_GAMUT_VOL,
        SetCubeRamp,
        SetRunType,
        Clear
    }
}
