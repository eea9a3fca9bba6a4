/*
 * Builds the concrete child window for a window type, either fresh or from saved layout data. Both
 * public entry points go through GetActualChildWindow, which creates one new ChildWindowBaseVM per
 * call and hands it, the page and the saved data to the chosen window's constructor. For several
 * types, a subtype property in the saved data picks among different window classes. With no saved
 * data the subtype lookup fails and each such type falls back to its default branch. Restoring
 * also passes the saved data to the new window after it is constructed.
 */
using Cal.CalIO;
using System.Collections.Generic;
using System.Linq;

namespace CalMAN_Workflow
{
    public static class ChildWindowFactory
    {
        static List<ChartPropertiesDefinition> ChartProps;
        static List<ChartPropertiesDefinition> ToolProps;

        /// <summary>
        /// Stores both lists in static fields shared by every caller of this class; a later call
        /// replaces the earlier references rather than merging them.
        /// </summary>
        public static void InitFacotry( List<ChartPropertiesDefinition> chartProps, List<ChartPropertiesDefinition> toolProps )
        {
            ChartProps = chartProps;
            ToolProps = toolProps;
        }

        /// <summary>
        /// Builds a window with no saved data, so GetWindowSubType finds no subtype. As a result,
        /// DELTAE gives a DeltaEWindow, GAMMA a GammaWindow and SETTINGS a PreferencesWindow, while
        /// EDITOR gives null.
        /// </summary>
        public static ChildWindow ItemTypesEnumToChildWindow( ChildWindowTypes itemType, DataHistoryReportPageBase dh, CalAppContext mainAppContext )
        {
            return GetActualChildWindow( itemType, null, dh, mainAppContext );
        }

        /// <summary>
        /// saveData must be non-null because its ItemType is read directly. The window is built
        /// from the saved type and subtype, then saveData is passed to RestoreChildWindow2. The
        /// null-conditional call skips that step when no window was made: for CUSTOMERDATABASE, for
        /// EDITOR without a parsable subtype, or for a type the switch does not list.
        /// </summary>
        public static ChildWindow RestoreChildWindowSaved( ChildWindowSaved saveData, DataHistoryReportPageBase dh, CalAppContext mainAppContext )
        {
            ChildWindow toReturn = GetActualChildWindow( saveData.ItemType, saveData, dh, mainAppContext );
            toReturn?.RestoreChildWindow2( saveData );
            return toReturn;
        }

        private static ChildWindow GetActualChildWindow( ChildWindowTypes windowType, ChildWindowSaved saveData, DataHistoryReportPageBase dh, CalAppContext mainAppContext )
        {
            // A fresh view model for this call, given to whichever window constructor runs below.
            ChildWindowBaseVM vm = new ChildWindowBaseVM( mainAppContext, dh );
            ChildWindow toReturn = null;
            ChartSubType sub;
            switch ( windowType )
            {
                case ChildWindowTypes.BRIGHTNESS: toReturn = new BrightnessWindow( vm, dh, saveData ); break;
                // Only a stored subtype that parses as JND switches this case to a JND_Window;
                // missing or unparsable subtype data keeps the DeltaEWindow.
                case ChildWindowTypes.DELTAE: 
                    bool jnd = false;
                    if ( GetWindowSubType( saveData, out sub ) )
                        jnd = sub == ChartSubType.JND;

                    if ( jnd )
                        toReturn = new JND_Window( vm, dh, saveData );
                    else
                        toReturn = new DeltaEWindow( vm, dh, saveData ); 
                        // This break ends the DELTAE case after either branch of the if/else
                        // above.
                        break;
                case ChildWindowTypes.GRAYSCALE: toReturn = new RGB_BalanceWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.GAMMA:
                    // The success flag is not checked here. With no saved data or no subtype
                    // property, sub stays Standard and the default branch builds a GammaWindow.
                    GetWindowSubType( saveData, out sub );
                    switch ( sub )
                    {
                        case ChartSubType.GammaXYZ:
                            toReturn = new LuminanceWindow( vm, dh, saveData );
                            break;

                        case ChartSubType.JND_Gamma:
                            toReturn = new JND_Window( vm, dh, saveData );
                            break;

                        default:
                            toReturn = new GammaWindow( vm, dh, saveData );
                            break;
                    }
                    break;
                case ChildWindowTypes.LUMINANCE: toReturn = new LuminanceWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.ADDITIVITY: toReturn = new AdditivityWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.CC_ADDITIVITY: toReturn = new CC_AdditivityWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.JND: toReturn = new JND_Window( vm, dh, saveData ); break;
                case ChildWindowTypes.GAMUT_CIE: toReturn = new CIE_ChartWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.GAMUT_CIE_3D: toReturn = new CIE_3D_ChartWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.GAMUT_LUMINANCE: toReturn = new GamutLuminanceWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.SPECTRUM: toReturn = new SpectrumWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.CCT: toReturn = new CCTWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.DATAGRID: toReturn = new DatagridWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.DISPLAY_DATAGRID: toReturn = new DisplayDatagridWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.PATTERN_WINDOW: toReturn = new PatternWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.DATAFIELD: toReturn = new DataFieldWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.LABEL: toReturn = new LabelWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.PASS_FAIL_LOGIC: toReturn = new PassFailWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.ACTIONBUTTON: toReturn = new ActionButtonWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.SLIDER: toReturn = new SliderWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.GRAPHIC: toReturn = new GraphicWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.TEXTAREA: toReturn = new TextWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.SETTINGS:
                    bool hardware = false;
                    // Any of the four hardware-related subtypes selects HardwareSettingsWindow.
                    // Otherwise the inner switch picks by sub, which is Standard when no subtype
                    // is stored and so falls through to PreferencesWindow.
                    if ( GetWindowSubType( saveData, out sub ) )
                        hardware = sub == ChartSubType.MeterPreferences || sub == ChartSubType.InstrumentCalPreferences || sub == ChartSubType.DisplayPreferences || sub == ChartSubType.PatternGenPreferences;

                    if ( hardware )
                        toReturn = new HardwareSettingsWindow( vm, dh, saveData );
                    else
                        switch ( sub )
                        {
                            case ChartSubType.LicensePreferences:
                                toReturn = new LicenseSettingsWindow( vm, dh, saveData );
                                break;
                            case ChartSubType.LoggingPreferences:
                                toReturn = new LoggingWindow( vm, dh, saveData );
                                break;
                            case ChartSubType.GeneralPreferences:
                            default:
                                toReturn = new PreferencesWindow( vm, dh, saveData );
                                break;
                        }
                    break;
                case ChildWindowTypes.HARDWARE_SETTINGS: toReturn = new HardwareSettingsWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.LICENSING: toReturn = new LicenseSettingsWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.LOGGING: toReturn = new LoggingWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.PREFERENCES: toReturn = new PreferencesWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.EDITOR:
                    // Unlike the DELTAE and SETTINGS cases, this one builds no window when the
                    // subtype is missing or fails to parse, so the method returns null for such
                    // EDITOR data.
                    if ( GetWindowSubType( saveData, out sub ) )
                        switch ( sub )
                        {
                            case ChartSubType.DiscIrEditor: toReturn = new Disc_IR_EditorWindow( vm, dh, saveData ); break;
                            case ChartSubType.GamutEditor: toReturn = new GamutTargetEditorWindow( vm, dh, saveData ); break;
                            case ChartSubType.IccProfileCreator: toReturn = new ICC_CreatorWindow( vm, dh, saveData ); break;
                            // GrayscaleEditor, DisplayProfiler and any other parsed subtype not
                            // listed above build a MeterProfilerWindow.
                            case ChartSubType.GrayscaleEditor:
                            case ChartSubType.DisplayProfiler:
                            default: toReturn = new MeterProfilerWindow( vm, dh, saveData ); break;
                        }
                    break;
                case ChildWindowTypes.DISC_IR_EDITOR: toReturn = new Disc_IR_EditorWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.ICC_CREATOR: toReturn = new ICC_CreatorWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.GAMUT_EDITOR: toReturn = new GamutTargetEditorWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.METER_PROFILER: toReturn = new MeterProfilerWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.DISPLAY_MATCHING_TOOL: toReturn = new DisplayMatchingWindow( vm, dh, saveData ); break;
                // No window is created, so the view model made above is disposed here and null
                // goes back to the caller.
                case ChildWindowTypes.CUSTOMERDATABASE: vm.Dispose(); break; // Id Customer Database is turned off.
                case ChildWindowTypes.COLOR_COMPARATOR: toReturn = new ColorComparatorWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.UNIFORMITY: toReturn = new UniformityWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.ANSI: toReturn = new ANSIWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.dE_CrossCheck: toReturn = new DeltaE_CrossCheckWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.ECDIS_Check: toReturn = new ECDIS_CheckWindow( vm, dh, saveData ); break;
                case ChildWindowTypes.CHART_LEGEND: toReturn = new ChartLegendWindow( vm, dh, saveData ); break;

            }
            // Null for any window type the switch does not handle.
            return toReturn;
        }

        /// <summary>
        /// Returns true only when saveData carries a property named SUBTYPE_KEY whose value parses
        /// as a ChartSubType; if several properties share that name, the first is used. subType
        /// starts as Standard, so callers that ignore the result see Standard whenever no such
        /// property exists.
        /// </summary>
        static bool GetWindowSubType( ChildWindowSaved saveData, out ChartSubType subType )
        {
            subType = ChartSubType.Standard;
            if ( saveData != null && saveData.Properties != null )
            {
                ChildWindowSavedProperty cwsp = saveData.Properties.FirstOrDefault( prop => prop.Name == SubTypeChartProperty.SUBTYPE_KEY );
                if ( cwsp != null )
                    return CalAppPlatform.AppUtility.EnumTryParse<ChartSubType>( cwsp.Value, out subType );
            }
            return false;
        }
    }
}
