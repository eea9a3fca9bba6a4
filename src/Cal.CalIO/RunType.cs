namespace Cal.CalIO
{
    // The kind of run: which data set a chart or grid shows, what a workflow component runs, what a meter command reads.
    // Files from several versions of the program spell one run several ways; each meaning has one value and the
    // other spellings are aliases of it.
    public enum RunType
    {
        // Data sets. DatagridWindow offers (RunType)0..7 and 10 (the nine cases of DataGridProperty), so these keep
        // their numbers. BaseChartWindow.InitDataSet, DataGridProperty, SliderWindow, SpectrumVM and
        // DeltaE_CrossCheckWindow switch on them.
        GRAYSCALE = 0,
        LUMINANCE = 1,
        GAMUT = 2,
        SATURATION = 3,
        CUBE = 4,
        COLORCHECKER = 5,
        HISTORY = 6,
        UNIFORMITY = 7,
        SPECTRUM = 8,
        ANSI = 9,
        CGT = 10,

        // Windows that show no data ((RunType)11: label, field, graphic, button, pattern, preferences, DDC grid)
        NA = 11,

        // Workflow component runs (WorkflowComponent)
        TEST,
        CCSIGNAL,
        SIMULATION,
        CHECKPOINT,
        AUTOCAL,
        CALIBRATION,
        CALIBRATION_FROM_CHECKPOINT,
        DYNAMIC_CCSIGNAL,
        METERPROFILING,
        METERSELECTION,

        // Meter, display and auto-cal commands
        Read,
        ReadSeries,
        Run_MeasureAsCMD,
        ALL_CalibrateMeter,
        CreateValidation,
        CreateICCProfile,
        InteractivePatchset,
        PatternDetection,
        CUSTOM,

        // Other spellings of the data sets
        Grayscale = GRAYSCALE,
        GrayScale = GRAYSCALE,
        GRAY_SCALE = GRAYSCALE,
        Luminance = LUMINANCE,
        GAMUT_LUM = LUMINANCE,
        GAMUT_LUMINANCE = LUMINANCE,
        GamutLuminance = LUMINANCE,
        COLOR_GAMUT_LUM_2DLUT = LUMINANCE,
        CHECK_GRAY = LUMINANCE,
        Gamut = GAMUT,
        GamutColor = GAMUT,
        COLOR_GAMUT_1DLUT = GAMUT,
        FIELD_PURITY_RGB = GAMUT,
        Saturation = SATURATION,
        GAMUT_SAT = SATURATION,
        GamutSaturation = SATURATION,
        COLOR_GAMUT_SAT_3DLUT = SATURATION,
        SEQUENCE = SATURATION,
        Cube = CUBE,
        COLOR_GAMUT_SWEEP = CUBE,
        COLOR_CHECKER = COLORCHECKER,
        ColorChecker = COLORCHECKER,
        ColorCheck = COLORCHECKER,
        COLOR_ACCURACY_DATA = COLORCHECKER,
        ECIDS_Check = COLORCHECKER,
        History = HISTORY,
        Uniformity = UNIFORMITY,
        Spectrum = SPECTRUM,
        SHOW_SPECTRUM = SPECTRUM,
        CgtRun = CGT,
        CGT_COLOR_CHECKER = CGT,
        COLOR_GAMMUT_TEST = CGT,
        None = NA,
        Unknown = NA,
        VerifyOrProfile = NA,

        // Chart run lists written as names of another list (CIE, dE, gamut luminance, gamma, JND windows):
        // by position they are DatagridWindow's list 0, 1, 2, 3, 4, 10, 5, 6, 7 (CIE_ChartWindow offers exactly nine)
        PRIMARY = GRAYSCALE,
        GVTP_DARK = LUMINANCE,
        TAA10 = GAMUT,
        TAA25 = SATURATION,
        CMS_VERT = CUBE,
        CMS_VERT10 = CGT,
        CMSW_VERTA = COLORCHECKER,
        CMSW_VERT = HISTORY,
        USER_DEFINED = UNIFORMITY,

        // The same for the luminance, RGB balance and spectrum windows: chosen so the luminance window reaches
        // LuminanceVM's branches and the spectrum window's seven reach SpectrumVM's seven data sets
        LINEAR = GRAYSCALE,
        GREEN = LUMINANCE,
        LOG = GAMUT,
        TRACKING_GAMMA = SATURATION,
        RED = COLORCHECKER,
        BLUE = HISTORY,
        GAMMA = CGT,
        MIDTONE_GAMMA = UNIFORMITY,

        // ... and for the colour comparator (plots nothing itself): DatagridWindow's order by position
        CDNG = GRAYSCALE,
        Pattern = LUMINANCE,
        DisplayProperties = GAMUT,
        GG = SATURATION,
        LocalContrastHistory = CUBE,
        OperationTypeComparison = CGT,
        BCGComparison = COLORCHECKER,
    }
}
