/*
 * Signal range used for calibration: full range, SMPTE or SMPTE_Plus.
 */
namespace CalMAN_Workflow
{
    public enum CalibrationRange
    {
        FullRange,
        SMPTE,
        SMPTE_Plus
    }
}
