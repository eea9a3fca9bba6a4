/*
 * Lists every kind of child window a report page can hold: charts, data grids and fields, controls
 * such as buttons, sliders and text areas, hardware and tool panels, and stand-alone editors.
 */
namespace CalMAN_Workflow
{
    public enum ChildWindowTypes
    {
        // Charts
        GRAYSCALE,
        JND,
        LUMINANCE,
        GAMMA,
        BRIGHTNESS,
        DELTAE,
        CCT,
        GAMUT_CIE,
        GAMUT_CIE_3D,
        GAMUT_LUMINANCE,
        SPECTRUM,
        COLOR_COMPARATOR,
        UNIFORMITY,
        ANSI,
        dE_CrossCheck,
        ECDIS_Check,
        ADDITIVITY,
        CC_ADDITIVITY,

        /// <summary>
        /// Non-chart report elements and tool panels follow the chart group.
        /// </summary>
        DATAGRID,
        CHART_LEGEND,
        DATAFIELD,
        PATTERN_WINDOW,
        ACTIONBUTTON,
        SLIDER,
        TEXTAREA,
        LABEL,
        DISPLAY_DATAGRID,
        GRAPHIC,
        HARDWARE_SETTINGS,
        PASS_FAIL_LOGIC,
        DISPLAY_MATCHING_TOOL,
        GAMUT_EDITOR,
        METER_PROFILER,
        ICC_CREATOR,
        DISC_IR_EDITOR,

        // Stand alone editors
        PREFERENCES,
        LOGGING,
        LICENSING,
        CUSTOMERDATABASE,
        SETTINGS,
        EDITOR,
        /// <summary>
        /// ECIDS_Check is an alias with the same value as ECDIS_Check.
        /// </summary>
        ECIDS_Check = ECDIS_Check
    }
}
