/*
 * Declares the enums, delegates and interfaces shared by the reporting, charting, workspace,
 * meter, source and licensing code, and holds no executable logic. The action enums list the
 * commands a workflow can send to meters, sources, the workflow itself and options, and some
 * members carry a Dev category attribute that reflection on the enum fields can read. The
 * interfaces describe view models and windows: chart windows expose axis, run-type and style
 * properties, data-context interfaces each hand one view model to the UI, and window interfaces
 * pair ShowDialog with properties that hold their inputs or results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Compression;
using System.Windows.Forms;
using System.Windows.Interop;



using Cal.CalIO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace CalMAN_Workflow
{
    public enum Orientation { Horizontal, Vertical }
    #region Reporting
    /// <summary>
    /// ShrinkToFit is the zero value, so a field of this type that is never set defaults to it.
    /// </summary>
    public enum ScalingTypes { ShrinkToFit, FixedSize, ShrinkToHeight, ShrinkToWidth, MultiLineShrinkToHeight }
    public enum TextAlignment { Left, Right, Center, Justify }
    public enum LabelPosition { Left, Top, Right, Bottom, None }
    public enum ImageCompressionScheme { None, PNG }
    public enum SubDataSource { Default, SpecificColor, CompositeData }
    /// <summary>
    /// ABSOLUTE is an alias with the same underlying value as Absolute, so parsing either spelling
    /// gives one value and comparisons treat the two as equal. ToString on that value returns only
    /// one of the two names.
    /// </summary>
    public enum Reference { Relative, Absolute, ABSOLUTE = Absolute }
    public enum ReportRequestType { Print, SaveToPDF }
    public delegate void ReportRequestEventHandler(object sender, ReportRequestEventArgs e);
    /// <summary>
    /// Used for when XML/JSON serialization is needed.  Can be used for Enums in code if it helps make the code clearer (which I think this does...)
    /// </summary>
    public enum XML_LayoutType { Layout, Report }

    /// <summary>
    /// Used for when XML/JSON serialization is needed
    /// </summary>
    public enum XML_DataHistoryType { DataHistory, ReportPage }

    public enum TrackerType { Workflow, Report };

    /// <summary>
    /// GetHelpSaveData returns the same element type that IWorklfowComponent_XML stores in Help,
    /// and the RTF content is held as raw bytes rather than as text.
    /// </summary>
    public interface IHelpContent : INotifyPropertyChanged
    {
        HelpContentType ContentType { get; }
        byte[] RTF_File { get; set; }
        HelpContent_ElementBase_XML GetHelpSaveData();
    }

    /// <summary>
    /// The signatures match, so a class that implements both this and IBaseChartWindow can satisfy
    /// both RunTypeProp members with one public property.
    /// </summary>
    public interface IRunTypeProvider
    {
        RunTypeProperty RunTypeProp { get; }
    }

    public interface IBaseChartWindow
    {
        SubTypeChartProperty SubTypeProps { get; }
        RunTypeProperty RunTypeProp { get; }
        CheckBoxProperty SinglePoint { get; }
        AxisProperty AxisProp { get; }
    }

    /// <summary>
    /// AxisProp repeats the member in IBaseChartWindow and ChartStyleProp matches IHasChartStyle,
    /// so one implicit property can serve each pair.
    /// </summary>
    public interface IBaseLineChartWindow
    {
        AxisProperty AxisProp { get; }
        ChartStyleProperty ChartStyleProp { get; }
    }

    /// <summary>
    /// Measured extremes can be written only through SetMeasuredMinMax, while ScaleMin and ScaleMax
    /// are read-only here. RecomendedAxisValuesChanged lets listeners react when the recommended
    /// values change. Tick is nullable, so readers must handle the case where it has no value.
    /// </summary>
    public interface IAxisType
    {
        event EventHandler RecomendedAxisValuesChanged;
        double ScaleMin { get; }
        double ScaleMax { get; }
        double MeasuredMinValue { get; }
        double MeasuredMaxValue { get; }
        void SetMeasuredMinMax(double min, double max);
        double? Tick { get; set; }
        AxisProperty AxisProp { get; set; }
    }

    /// <summary>
    /// Each binding and trend-line list is replaced as a whole list through its setter.
    /// ClearAllOldSeriesRequest is a plain EventHandler, so it carries no data beyond the sender.
    /// </summary>
    public interface IBarLineColumnVM : INotifyPropertyChanged
    {
        IBaseLineChartWindow LineChartWindow { get; }
        List<SeriesBindingInfo> TargetBindings { get; set; }
        List<SeriesBindingInfo> MeasuredBindings { get; set; }
        List<TrendLineInfo> TrendLines { get; set; }
        AxisType XAxisType { get; }
        AxisType YAxisType { get; }
        bool IsHorizontal { get; }
        event EventHandler ClearAllOldSeriesRequest;
    }

    #endregion

    #region Workspace specific classes and Interfaces
    /// <summary>
    /// Values are explicit, so a stored number such as 3 keeps meaning NavOnly even if the members
    /// are reordered. Toolbar_Full, at 0, is the default.
    /// </summary>
    public enum LayoutButtonModes 
    { 
        Toolbar_Full = 0, 
        NoSpecialtyPatterns = 1, 
        StandardButtonsOnly = 2, 
        NavOnly = 3,
        NoToolbar = 4 
    }
    /// <summary>
    /// Values are implicit and count up from NOACTION at 0, so READALL is 1 and READCONTINUOUS is
    /// 2. Inserting a member shifts the number of every member after it.
    /// </summary>
    public enum MeterActions {NOACTION, READALL, READCONTINUOUS, READGAMUT, READGRAYSCALE, READGAMUTLUMINANCE, READGAMUTLUMINANCEPRIMARIES, READGAMUTLUMINANCESECONDARIES, READGAMUTSATURATION,
                              READCOLORCHECKER, READSPECTRUM, READSINGLE, READSINGLEGRAYSCALE, READSINGLEGAMUT, READGAMUTLUMINANCESINGLE, READGAMUTSATURATIONSINGLE, 
                              READCOLORCHECKERSINGLE, READCUBEALL, READCUBERAMP, READCUBESINGLE, READ_CUBE_VOLUME_RAMPS, READ_CUBE_VOLUME_SHELL, READ_CUBE_FILE, READ_DOLBY_UPDATE,
                              READUNIFORMITYALL, READ_ANSI_ALL, READ_ANSI_Quadrant, ReadUniformityQuadrant, READUNIFORMITYSINGLE, READSINGLESPECTRUM, READAMBIENT_Y_ONLY, 
                              READAMBIENT, ReadNativeWhitepoint, SETGAMUT, SETGRAYSCALE, READLUMINANCE,
                              READMULTIPLE_Minutes, READ_WARMUP, WAIT, STOP, BLACKREAD,  SetProperty, DisconnectAll,
                              GrayScaleAnchorSearch, AnchorSearch, GrayScalePeakSearch, PeakSearch
    }
    /// <summary>
    /// The Category attribute attaches only to the single member that follows it, so
    /// ClearUserPatterns and GetEdid are the members marked Dev.
    /// </summary>
    public enum SourceActions { NOACTION, NEXT, PATTERN, PATTERN_SYNC, SET_HDR_MODE, PREVIOUS, FIRST, LAST, HIDE, SetProperty, DisconnectAll,
                                [System.ComponentModel.Category("Dev")]
                                ClearUserPatterns,
                                [System.ComponentModel.Category("Dev")]
                                GetEdid
    }
    public enum WorkflowActions { NOACTION, NEXT, PREVIOUS, NextTab, PreviousTab, NAMED, LOAD, Load_Report, 
                                  SAVE_DATA, SAVE_DATA_NOPROMPT, CLEAR_DATA, GENERATE_REPORT, 
        /// <summary>
        /// This attribute marks REQUEST_SHORT_LINK alone; GENERATE_QR_CODE and
        /// SAVE_WORKFLOW_IMAGE_AS_FILE on the same line carry no category.
        /// </summary>
        [System.ComponentModel.Category("Dev")]
        REQUEST_SHORT_LINK, GENERATE_QR_CODE, SAVE_WORKFLOW_IMAGE_AS_FILE,
        EXPORT_REPORT, EXPORT_PRESET_REPORT, EXPORT_SKY_CDF, EXPORT_JSON, EXPORT_LOCALIZATION,
        NEXT_WORKSTATION_DISPLAY, GET_LAYOUT_HELP, TOGGLE_DESIGN_MODE, TOGGLE_SHOW_GRID,
        ConfigureUserField, AppendUserField, SetUserField, SetUserField_TimeStamp, SetUserField_GUID,
        /// <summary>
        /// Likewise, only SEND_TELEMETRY is marked here, not RUN_CMD_FIELD or
        /// SAVE_DATA_OVERWRITE_NOPROMPT.
        /// </summary>
        [System.ComponentModel.Category("Dev")]
        SEND_TELEMETRY, RUN_CMD_FIELD, SAVE_DATA_OVERWRITE_NOPROMPT,
        SET_USERFIELDS_CSV,
        [System.ComponentModel.Category("Dev")]
        UPLOAD_BINARY,

        SAVE_SETUP_CONFIG_TEMP, DELETE_SETUP_CONFIG_TEMP,

        /// <summary>
        /// Each CCD and DDC member from here through ReinitDDC_Data carries its own Dev attribute,
        /// while CheckUserFieldAsFileName, the last member, carries none.
        /// </summary>
        [System.ComponentModel.Category("Dev")]
        SetCCDDataHeader,
        [System.ComponentModel.Category("Dev")]
        GetCCDDataGUID,
        [System.ComponentModel.Category("Dev")]
        GetCCDDataDisplayID,
        [System.ComponentModel.Category("Dev")]
        PopulateCCDModeData,
        [System.ComponentModel.Category("Dev")]
        ClearCCDData, 
        [System.ComponentModel.Category("Dev")]
        SaveCCDData,
        [System.ComponentModel.Category("Dev")]
        LoadCCDData,
        [System.ComponentModel.Category("Dev")]
        ReinitDDC_Data,
        CheckUserFieldAsFileName
    }
    /// <summary>
    /// There is no NOACTION member, so the zero value, and the default of this type, is
    /// SetTargetBlackToAmbientRatio.
    /// </summary>
    public enum OptionActions { SetTargetBlackToAmbientRatio, LoadTargetsFromWorkstation, ExportTargets, ImportTargets, EditTargets, ImportDVGoldenReference, 
                                AutoCreateCustomTargets, SetUseMeasuredWhite, SetUseTargetWhite, SetUseMeasuredBlack, SetUseTargetBlack, SetUniformityFromDisplayWay, SetHistoryCount,
                                SetProperty, SetAvailableGrayscaleTwoPointByKey, SetAppPrefProperty
    }
    /// <summary>
    /// Target is zero and is therefore the default run.
    /// </summary>
    public enum ProfilerRun { Target, Reference, Both, Validate }


    /// <summary>
    /// Only Pattern type registered with the system. Doesn't mean this window isn't being
    /// used as base class for other windows... just that Visual Studio won't draw it under Toolbox.
    /// </summary>
    public enum PatternWindowTypes
    {
        /// <summary>
        /// RGB is the zero value and the default pattern type.
        /// </summary>
        RGB,
        Brightness,
        Gradient,
        Tint,
        Image,
        BrightnessRamp,
        CCRA,
        ANSI
    };

    public interface IBrushInfo : INotifyPropertyChanged
    {
        BrushTypes BrushType { get; }
    }
    /// <summary>
    /// GetBrush chooses a brush for each reference data point under a given chart style, and the
    /// BrushType of the returned IBrushInfo tells which kind it is.
    /// </summary>
    public interface ISeriesColorBindInfo
    {
        IBrushInfo GetBrush(MeasureDataPoint refPoint, ChartStyle chartStyle);
        bool DimBrush { get; set; }

    }
    public interface IHardwaresStatusUI
    {
        void SetFlyOut(HardwareFlyoutType newFlyOutType);
    }
    public interface ILoggingDataContext
    {
        LoggingVM LogVM { get; }
    }
    public interface IPreferencesDataContext
    {
        OptionsSettingsVM PrefsVM { get; }
    }

    public interface ILicenseSettingsDataContext
    {
        ChildWindowBaseVM LicenseContext { get; }
    }

    public enum LicenseState { Enabled, Disabled, Inherited }
    /// <summary>
    /// Values are sparse: 1, 2, 99 and 100, with no member at 0. The default of this type therefore
    /// has no name and Enum.IsDefined returns false for it, and casting 3 likewise gives an unnamed
    /// value.
    /// </summary>
    public enum LicenseTypes { AddOn = 1, Client = 2, Base = 99, Compound = 100 }

    // the following are only used by the UI --------
    public interface IDisplayMatchingDataContext
    {
        /// <summary>
        /// Each data-context interface from here down to GamutVM exposes exactly one view model for
        /// the UI to bind against.
        /// </summary>
        DisplayMatchingVM MatchingVM { get; }
    }
    public interface IMeterProfilerDataContext
    {
        MeterProfilerVM ProfilerVM { get; }
    }
    public interface I_DDC_Provider
    {
        DisplayControlWrapper DDC_VM { get; }
    }
    public interface IDisc_IR_EditorDataContext
    {
        Disc_IR_EditorVM DiscEditorVM { get; }
    }
    public interface IiccCreatorDataContext
    {
        ICC_CreatorVM ICC_VM { get; }
    }
    public interface IGamutTargetDataContext
    {
        GamutTargetEditorVM GamutVM { get; }
    }
    // ------------------------------------------------

    public interface IClientLicenseWindow
    {
        void Show();
    }
    public interface IAutoCalSetupWindow
    {
        DialogResult ShowDialog();
        MasterAutoCalSetting AutoCalSettings { get; }
    }
    /// <summary>
    /// Reset is zero, so a result that was never assigned reads as Reset, not Cancel.
    /// </summary>
    public enum ProfileModeChangePromptResult { Reset, New, Cancel }
    public delegate void ProfileModeChangedEventHandler(object sender, ProfileModeChangedEventArgs e);
    public interface IProfileModeChangePrompt
    {
        DialogResult ShowDialog();
        ProfileModeChangePromptResult PromptResult { get; }
    }
    public interface IChangeVisualsRequest
    {
        event EventHandler UpdateVisualsRequest;
    }

    /// <summary>
    /// NOACTION is the only member, so the only named LinkActions value is 0.
    /// </summary>
    public enum LinkActions { NOACTION }
    #endregion

    #region Sources and Chars

    public interface IPatternControlContainer : INotifyPropertyChanged
    {
        CheckBoxProperty ExpandLevelsProp { get; }
        CheckBoxProperty IsForCalibration { get; }
        ISourcePattern CurrentPattern { get; }
        PatternWindowTypes PatternWindowType { get; }
        IOptions GamutOptions { get; }
        PatternAdaptive3D_Spline CurrentVirtualLUT { get; }
        bool UseICC { get; }
        HDRMetadataModes MetadataMode { get; }
    }
    public interface ILockerProperty
    {
        bool IsLocked { get; set; }
    }

    public interface IPromptTitleConfirm
    {
        object DataContext { get; set; }
        DialogResult ShowDialog();
    }
    public interface ILutRetargetWindow
    {
        DialogResult ShowDialog();
    }
    public interface IWorkflowImageEditor
    {
        DialogResult ShowDialog();
    }
    /// <summary>
    /// Both the editor and the ILogicComponent that RetrieveFinalStatement returns implement
    /// IDisposable, so each needs its own Dispose call once it is no longer used.
    /// </summary>
    public interface IPassFailStatementEditor : IDisposable
    {
        DialogResult ShowDialog();
        ILogicComponent RetrieveFinalStatement();
    }
    public interface ILogicActionCreator
    {
        DialogResult ShowDialog();
        ActionLogicBaseProperty ActionProperty { get; set; }
    }



    #endregion
}
