/*
 * Identifies each checkbox option a child window can show, such as titles, scaling, chart
 * overlays, edit and design modes, matching and background settings. The values start at 100 and
 * rise by one per member in declaration order.
 */
namespace CalMAN_Workflow
{
    public enum CheckBoxTypes
    {
        /// <summary>
        /// SHOWTITLE is 100, so AUTO_SCALE is 101 and SINGLEPOINT is 102; inserting a member shifts
        /// every later value.
        /// </summary>
        SHOWTITLE = 100,

        AUTO_SCALE,

        SINGLEPOINT,

        AVERAGE,

        BREAKOUT,

        BACKGROUND,

        BLACKBODY_CURVE,

        GAMUT_OUTLINE,

        AUTOZOOM,

        GRIDLINES,

        INTERACTIVE,

        TRANSPARENT,

        EXPANDPATTERN,

        ISFORCALIBRATION,

        SHOWSIGNED_dE,

        USE_LOG_SCALE,

        NORMALIZE_Y,

        SHOW_TARGETS,

        OBSERVER_CURVES,

        SPD_XYZ,

        TEXT_EDITMODE,

        AUTOSTOP_IO,

        DESIGN_MODE,

        SUPRESS_PATTERN,

        HIDE_DEFAULT_BUTTONS,

        SHOWTARGETLINES,

        ShowToCenterError,

        UpdateDisplayWallID,

        INCLUDE_LUMINANCE_ERROR,

        VERIFICATION,

        MATCH_INCLUDES_GAMUT,

        MATCH_USE_DISPLAYWALL,

        MAXAMIZE_VISUAL_DIFFERENCE,

        SHOW_RGB_DIFFERENCE,

        DARK_BACKGROUND,

        TRANSPARENT_BACKGROUND,

        ReadOnly,

        COMPOSITE_DATA,

        ADDITIVITY_DELTA,

        ALLOW_DRAG_ZOOM,

        LINEAR_MEASURE_BY_GAMMA_FORMULA,

        LINEAR_TARGET_BY_GAMMA_FORMULA,

        TARGET_COLORSPACE,

        SHOW_TARGET_SQUARES,

        OVERLAY_RING_PLOT
    }
}
