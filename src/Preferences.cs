/*
 * Holds the user's global options as XML-serializable properties, most written to the file as
 * attributes. Nearly every setter compares the new value with its backing field and, only on a
 * real change, calls OnPropertyChanged. That method raises PropertyChanged at once, which makes
 * the owning AppSettings save its file because it subscribes to this event. It then schedules a
 * delayed AppSettingsChanged publish on the EventAggregator, carrying the setting name and its
 * current value. Changes inside the colorspace child object are forwarded as a single "Updated"
 * notification, and a few setters clamp or silently drop out-of-range values.
 */
using CalAppPlatform;
using CalAppPlatform.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;


namespace CalMAN_Workflow
{
    /// <summary>
    /// Preferences are user-defined options (aka Global Options).
    /// They are stored as part of the application settings file.
    /// </summary>
    public class Preferences : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at -1, so the first non-negative index assigned always counts as a change. The
        /// property has no XmlAttribute but is public read/write, so XmlSerializer still writes it,
        /// as a child element.
        /// </summary>
        private int _LastWorkflowModeIndex = -1;

        /// <summary>
        /// Both panels default to 230. The default is not passed through the RightPanelWidth
        /// setter, so it is not clamped; 230 already lies inside that setter's 150..800 range.
        /// </summary>
        private double _LeftPanelWidth = 230;
        private double _RightPanelWidth = 230;

        private bool _EnableKeyboardShortcuts = true;

        private bool _IsWorkflowExpanderOpen = true;
        private bool _IsChartExpanderOpen = true;

        private bool _ShowIO_Status = true;
        private bool _SnapToGrid = true;
        private bool _ShowGrid = true;

        private int _SnapSize = 5;
        private double _SnapGridLength = 20.0;
        private bool _ExpandPatterns = true;

        /// <summary>
        /// The field initializer does not subscribe ChildSettingsUpdated. Only instances assigned
        /// through the UI_OptionsSource setter have their changes forwarded, as
        /// GenerateDefaultSettings in AppSettings does.
        /// </summary>
        private AppColorspaceSettings _UI_OptionsSource = new AppColorspaceSettings();
        private XML_DataExportSettings _DataExport = new XML_DataExportSettings();

        /// <summary>
        /// Window geometry used when no stored value is read: 1000 x 700 at (40, 40).
        /// </summary>
        private double _StartUpWidth = 1000;
        private double _StartUpHeight = 700;
        private double _StartUpLeft = 40;
        private double _StartUpTop = 40;

        private CopyImageResolutionOptions _CopyImageResolution = CopyImageResolutionOptions.RESOLUTION_1_00;
        private SaveImageTypeOptions _CurrentSaveImageType = SaveImageTypeOptions.IMAGE_TYPE_PNG;

        private int _LastMeterSearchMask = 0x40000000;
        private string _LastMeterIpAddress = string.Empty;

        private bool _SU_Reconnect_Meter = true;
        private bool _SU_Reconnect_Source = true;
        /// <summary>
        /// Left at false, so by default the display is not reconnected at start-up, unlike the
        /// meter and the source.
        /// </summary>
        private bool _SU_Reconnect_Display;

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing field for EnableAppSound. It is named differently from the other fields, and
        /// OnPropertyChanged reads values by property name, so only the property name matters
        /// there.
        /// </summary>
        private bool enableSound;
        /// <summary>
        /// Set by GetWaitTimeMsBeforeSendingEvent after the first EnableAppSound notification, so
        /// only that first publish is delayed.
        /// </summary>
        private bool initialDisableSoundPropertyChangeNotificationSent = false;

        #endregion //Events

        #region Properties that are Serialized to file

        // langauge
        [XmlAttribute("Language")]
        public string language { get; set; }

        // Last workflow used (including path if any is saved to file)
        private string _LastWorkflowPath;
        // Last workflow used (including path if any is saved to file)
        [XmlAttribute]
        public string LastWorkflowPath
        {
            get
            {
                return _LastWorkflowPath;
            }
            set
            {
                // Assigning the same path again raises no event and causes no save; the same
                // equality guard is used by the other notifying setters.
                if (_LastWorkflowPath != value)
                {
                    _LastWorkflowPath = value;
                    OnPropertyChanged("LastWorkflowPath");
                }
            }
        }

        // Last workflow mode used.
        public int LastWorkflowModeIndex
        {
            get
            {
                return _LastWorkflowModeIndex;
            }
            set
            {
                if (value != _LastWorkflowModeIndex)
                {
                    _LastWorkflowModeIndex = value;
                    OnPropertyChanged("LastWorkflowModeIndex");
                }
            }
        }

        // Last report workflow used (including path if any is saved to file)
        private string _LastReportPath;
        // Last report workflow used (including path if any is saved to file)
        [XmlAttribute]
        public string LastReportPath
        {
            get
            {
                return _LastReportPath;
            }
            set
            {
                if (_LastReportPath != value)
                {
                    _LastReportPath = value;
                    OnPropertyChanged("LastReportPath");
                }
            }
        }

        // Last PDF report workflow save path.
        private string _LastPdfReportSavedPath;
        // Last PDF report workflow save path.
        [XmlAttribute]
        public string LastPdfReportSavedPath
        {
            get
            {
                return _LastPdfReportSavedPath;
            }
            set
            {
                if (_LastPdfReportSavedPath != value)
                {
                    _LastPdfReportSavedPath = value;
                    OnPropertyChanged("LastPdfReportSavedPath");
                }
            }
        }

        //User chosen workflow to auto-load at start
        [XmlAttribute]
        public string FirstRunWorkflowPath { get; set; }

        //User chosen workflow to auto-load at start

        private string _SpecificWorkflowPath;

        public string SpecificWorkflowPath
        {
            get
            {
                return _SpecificWorkflowPath;
            }
            set
            {
                // SpecificWorkflowPath has no XmlAttribute, so XmlSerializer writes it as an
                // element rather than an attribute, unlike the neighbouring paths.
                if (value != _SpecificWorkflowPath)
                {
                    _SpecificWorkflowPath = value;
                    OnPropertyChanged("SpecificWorkflowPath");
                }
            }
        }

        //Loading mode for the workflow files (LadToLast/LoadSpecific/NoWorkflow)

        private AppWorkflowLoadModes _WorkflowLoadMode;

        /// <summary>
        /// Enum values in XML attributes are written by member name, so renaming an
        /// AppWorkflowLoadModes member stops older files from loading that value.
        /// </summary>
        [XmlAttribute]
        public AppWorkflowLoadModes WorkflowLoadMode
        {
            get
            {
                return _WorkflowLoadMode;
            }
            set
            {
                if (value != _WorkflowLoadMode)
                {
                    _WorkflowLoadMode = value;
                    OnPropertyChanged("WorkflowLoadMode");
                }
            }
        }

        //Loading mode for the report files (LadToLast/LoadSpecific/NoWorkflow)

        private AppWorkflowLoadModes _ReportLoadMode;

        [XmlAttribute]
        public AppWorkflowLoadModes ReportLoadMode
        {
            get
            {
                return _ReportLoadMode;
            }
            set
            {
                // Whatever is assigned, the stored value becomes NoWorkflow. A notification fires
                // only the first time the field differs from NoWorkflow, and later assignments do
                // nothing.
                value = AppWorkflowLoadModes.NoWorkflow;

                if (value != _ReportLoadMode)
                {
                    _ReportLoadMode = value;
                    OnPropertyChanged("ReportLoadMode");
                }
            }
        }

        //User chosen report workflow to auto-load at start

        private string _SpecificReportPath;

        [XmlAttribute]
        public string SpecificReportPath
        {
            get
            {
                return _SpecificReportPath;
            }
            set
            {
                if (value != _SpecificReportPath)
                {
                    _SpecificReportPath = value;
                    OnPropertyChanged("SpecificReportPath");
                }
            }
        }

        /// <summary>
        /// With no initializer this starts at the enum's zero value until a stored value is read.
        /// </summary>
        private WindowDisplayModes _StartUpWindowMode;

        // user defined window display mode (Remembes last state by default)
        [XmlAttribute]
        public WindowDisplayModes StartUpWindowMode
        {
            get
            {
                return _StartUpWindowMode;
            }
            set
            {
                if (value != _StartUpWindowMode)
                {
                    _StartUpWindowMode = value;
                    OnPropertyChanged("StartUpWindowMode");
                }
            }
        }

        // FirstRun is used to mark that this is the first run on this installation
        [XmlAttribute]
        public bool FirstRun { get; set; }

        /// <summary>
        /// Defaults to false here. AppSettings.GenerateDefaultSettings sets LeftPanelPinned to true
        /// and RightPanelPinned to false explicitly.
        /// </summary>
        private bool _RightPanelPinned;
        // Right panel pinned status
        [XmlAttribute("RightPanelPinned")]
        public Boolean RightPanelPinned
        {
            get
            {
                return _RightPanelPinned;
            }
            set
            {
                if (_RightPanelPinned != value)
                {
                    _RightPanelPinned = value;
                    OnPropertyChanged("RightPanelPinned");
                }
            }
        }

        private bool _LeftPanelPinned;
        // Left panel pinned statu
        [XmlAttribute("LeftPanelPinned")]
        public Boolean LeftPanelPinned
        {
            get
            {
                return _LeftPanelPinned;
            }
            set
            {
                if (_LeftPanelPinned != value)
                {
                    _LeftPanelPinned = value;
                    OnPropertyChanged("LeftPanelPinned");
                }
            }
        }

        // Left Panel width. Used to make new windows open up with same width.
        [XmlAttribute("LeftPanelWidth")]
        public Double LeftPanelWidth
        {
            get
            {
                return _LeftPanelWidth;
            }
            set
            {
                // Unlike RightPanelWidth, no range or rounding is applied, so any double is stored
                // as given.
                if (_LeftPanelWidth != value)
                {
                    _LeftPanelWidth = value;
                    OnPropertyChanged("LeftPanelWidth");
                }
            }
        }

        // Right Panel width. Used to make new windows open up with same width.
        [XmlAttribute("RightPanelWidth")]
        public Double RightPanelWidth
        {
            get
            {
                return _RightPanelWidth;
            }
            set
            {
                // The check compares the raw value, not the clamped one. Assigning 900 when the
                // width is already 800 passes it, stores 800 again and raises a notification
                // again.
                if (_RightPanelWidth != value)
                {

                    // Clamps to 150..800 and rounds everything in between. For example, 900 gives
                    // 800, 100 gives 150 and 312.6 gives 313; Math.Round uses round-half-to-even,
                    // so 312.5 gives 312.
                    if (value >= 800)
                        _RightPanelWidth = 800;
                    else if (value <= 150)
                        _RightPanelWidth = 150;
                    else
                        _RightPanelWidth = Math.Round(value);

                    OnPropertyChanged("RightPanelWidth");
                }
            }
        }

        //Keyboard shortcuts
        [XmlAttribute("EnableKeyboardShortcuts")]
        public Boolean EnableKeyboardShortcuts
        {
            get
            {
                return _EnableKeyboardShortcuts;
            }
            set
            {
                // Compares through the getter, which returns the same field, so the behaviour
                // matches the other setters.
                if (EnableKeyboardShortcuts != value)
                {
                    _EnableKeyboardShortcuts = value;
                    OnPropertyChanged("EnableKeyboardShortcuts");
                }
            }
        }

        //App Sound
        [XmlAttribute("EnableAppSound")]
        public Boolean EnableAppSound
        {
            get
            {
                return enableSound;
            }
            set
            {
                if (value != enableSound)
                {
                    enableSound = value;
                    OnPropertyChanged("EnableAppSound");
                }
            }
        }

        private bool _DisposeClosedWorkflowInBackground;
        /// <summary>
        /// The XML attribute name differs from the property name. Stored files use that attribute
        /// name, so changing it would make previously saved values read back as the default.
        /// </summary>
        [XmlAttribute("DisposeClosedWorkflowInBackground1")]
        public bool DisposeClosedWorkflowInBackground
        {
            get
            {
                return _DisposeClosedWorkflowInBackground;
            }
            set
            {
                if (value != _DisposeClosedWorkflowInBackground)
                {
                    _DisposeClosedWorkflowInBackground = value;
                    OnPropertyChanged("DisposeClosedWorkflowInBackground");
                }
            }
        }

        private bool _ShowAdvancedWorkflow;
        [XmlAttribute]
        public bool ShowAdvancedWorkflow
        {
            get
            {
                return _ShowAdvancedWorkflow;
            }
            set
            {
                if (_ShowAdvancedWorkflow != value)
                {
                    _ShowAdvancedWorkflow = value;
                    OnPropertyChanged("ShowAdvancedWorkflow");
                }
            }
        }

        [XmlAttribute]
        public bool IsWorkflowExpanderOpen
        {
            get
            {
                return _IsWorkflowExpanderOpen;
            }
            set
            {
                if (_IsWorkflowExpanderOpen != value)
                {
                    _IsWorkflowExpanderOpen = value;
                    OnPropertyChanged("IsWorkflowExpanderOpen");
                }
            }
        }

        [XmlAttribute]
        public bool IsChartExpanderOpen
        {
            get
            {
                return _IsChartExpanderOpen;
            }
            set
            {
                if (_IsChartExpanderOpen != value)
                {
                    _IsChartExpanderOpen = value;
                    OnPropertyChanged("IsChartExpanderOpen");
                }
            }
        }

        private bool _IsToolsExpanderOpen;
        [XmlAttribute]
        public bool IsToolsExpanderOpen
        {
            get
            {
                return _IsToolsExpanderOpen;
            }
            set
            {
                if (_IsToolsExpanderOpen != value)
                {
                    _IsToolsExpanderOpen = value;
                    OnPropertyChanged("IsToolsExpanderOpen");
                }
            }
        }

        private bool _IsHardwareExpanderOpen;
        [XmlAttribute]
        public bool IsHardwareExpanderOpen
        {
            get
            {
                return _IsHardwareExpanderOpen;
            }
            set
            {
                if (_IsHardwareExpanderOpen != value)
                {
                    _IsHardwareExpanderOpen = value;
                    OnPropertyChanged("IsHardwareExpanderOpen");
                }
            }
        }

        //Show IO Status
        [XmlAttribute]
        public bool ShowIO_Status
        {
            get
            {
                return _ShowIO_Status;
            }
            set
            {
                if (value != _ShowIO_Status)
                {
                    _ShowIO_Status = value;
                    OnPropertyChanged("ShowIO_Status");
                }
            }
        }

        //SnapToGrid
        [XmlAttribute]
        public bool SnapToGrid
        {
            get
            {
                return _SnapToGrid;
            }
            set
            {
                if (SnapToGrid != value)
                {
                    _SnapToGrid = value;
                    // The SnapToGrid notification goes out before any ShowGrid change it causes.
                    OnPropertyChanged("SnapToGrid");

                    // Turning snapping on forces the grid visible. Turning it off leaves ShowGrid
                    // as it was.
                    if (_SnapToGrid)
                        ShowGrid = true;
                }
            }
        }

        //ShowGrid
        [XmlAttribute]
        public bool ShowGrid
        {
            get
            {
                return _ShowGrid;
            }
            set
            {
                if (ShowGrid != value)
                {
                    _ShowGrid = value;
                    OnPropertyChanged("ShowGrid");
                }
            }
        }

        //SnapSize
        [XmlAttribute]
        public int SnapSize
        {
            get
            {
                return _SnapSize;
            }
            set
            {
                // Values below 1 are dropped without a notification. Setting 0 or -3 keeps the
                // previous snap size, so the setting is always at least 1 once assigned.
                if (_SnapSize != value && value >= 1)
                {
                    _SnapSize = value;
                    OnPropertyChanged("SnapSize");
                }
            }
        }

        //Snap Grid Length
        public double SnapGridLength
        {
            get
            {
                return _SnapGridLength;
            }
            set
            {
                // Values below 2.0 are ignored without a notification. Setting 1.5 leaves the
                // length at its previous value, 20.0 by default. No XmlAttribute is applied, so
                // the value is serialized as an element.
                if (_SnapGridLength != value && value >= 2.0)
                {
                    _SnapGridLength = value;
                    OnPropertyChanged("SnapGridLength");
                }
            }
        }

        private string _SelectedDB_Definition;
        [XmlAttribute]
        public string SelectedDB_Definition
        {
            get
            {
                return _SelectedDB_Definition;
            }
            set
            {
                if (value != _SelectedDB_Definition)
                {
                    _SelectedDB_Definition = value;
                    OnPropertyChanged("SelectedDB_Definition");
                }
            }
        }

        //Expand Patterns in Workflows
        [XmlAttribute]
        public bool ExpandPatterns
        {
            get
            {
                return _ExpandPatterns;
            }
            set
            {
                if (value != _ExpandPatterns)
                {
                    _ExpandPatterns = value;
                    OnPropertyChanged("ExpandPatterns");
                }
            }
        }

        // UI Options Colorspace
        [XmlElement]
        public AppColorspaceSettings UI_OptionsSource
        {
            get
            {
                return _UI_OptionsSource;
            }
            set
            {
                if (_UI_OptionsSource != value)
                {
                    // Detaching from the old instance before attaching to the new one stops a
                    // replaced colorspace object from still raising Updated on these preferences.
                    if (_UI_OptionsSource != null)
                        _UI_OptionsSource.PropertyChanged -= ChildSettingsUpdated;

                    _UI_OptionsSource = value;
                    _UI_OptionsSource.PropertyChanged += ChildSettingsUpdated;

                    // The replacement itself is reported under the property name. Later edits
                    // inside the new object arrive as "Updated" through ChildSettingsUpdated.
                    OnPropertyChanged("UI_OptionsSource");
                }
            }
        }


        // UI Options Data Export
        // This property is here because it has to be saved in the preferences and has to be loaded at the beginning of the program.
        [XmlElement]
        public XML_DataExportSettings DataExport
        {
            get
            {
                return _DataExport;
            }
            set
            {
                // No handler is attached to the export settings, so edits inside that object raise
                // nothing here; only replacing the whole object notifies.
                if (_DataExport != value)
                {
                    _DataExport = value;
                    OnPropertyChanged("DataExport");
                }
            }
        }

        /// <summary>Gets or sets the state of the start up window.</summary>
        /// <value>The state of the start up window.</value>
        [XmlAttribute]
        public WindowState StartUpWindowState
        {
            get
            {
                return _StartUpWindowState;
            }
            set
            {
                // Minimized is never stored. Minimizing the window keeps the last Normal or
                // Maximized state, so the next start-up does not open minimized.
                if (value != _StartUpWindowState && value != WindowState.Minimized)
                {
                    _StartUpWindowState = value;
                    OnPropertyChanged("StartUpWindowState");
                }
            }
        }
        private WindowState _StartUpWindowState;

        /// <summary>Gets or sets the width of the start up.</summary>
        /// <value>The width of the start up.</value>
        [XmlAttribute]
        public double StartUpWidth
        {
            get
            {
                return _StartUpWidth;
            }
            set
            {
                if (value != _StartUpWidth)
                {
                    _StartUpWidth = value;
                    OnPropertyChanged("StartUpWidth");
                }
            }
        }

        /// <summary>Gets or sets the height of the start up.</summary>
        /// <value>The height of the start up.</value>
        [XmlAttribute]
        public double StartUpHeight
        {
            get
            {
                return _StartUpHeight;
            }
            set
            {
                if (value != _StartUpHeight)
                {
                    _StartUpHeight = value;
                    OnPropertyChanged("StartUpHeight");
                }
            }
        }

        /// <summary>Gets or sets the start-up left.</summary>
        /// <value>The start-up left.</value>
        [XmlAttribute]
        public double StartUpLeft
        {
            get
            {
                return _StartUpLeft;
            }
            set
            {
                if (value != _StartUpLeft)
                {
                    _StartUpLeft = value;
                    OnPropertyChanged("StartUpLeft");
                }
            }
        }

        /// <summary>Gets or sets the start-up top.</summary>
        /// <value>The start-up top.</value>
        [XmlAttribute]
        public double StartUpTop
        {
            get
            {
                return _StartUpTop;
            }
            set
            {
                if (value != _StartUpTop)
                {
                    _StartUpTop = value;
                    OnPropertyChanged("StartUpTop");
                }
            }
        }

        /// <summary>
        /// Gets the list of image resolutions that users can choose from.
        /// </summary>
        public IReadOnlyCollection<CopyImageResolutionOptions> SupportedCopyImageResolutions
        {
            get
            {
                // Built lazily on first read and then reused. Enum.GetValues returns members in
                // ascending value order, which here is declaration order, so the list runs from
                // RESOLUTION_0_50 to RESOLUTION_4_00, seven entries.
                if (_SupportedCopyImageResolutions == null)
                {
                    List<CopyImageResolutionOptions> modifiableCollection =
                        Enum.GetValues(typeof(CopyImageResolutionOptions)).Cast<CopyImageResolutionOptions>().ToList();
                    _SupportedCopyImageResolutions = new System.Collections.ObjectModel.ReadOnlyCollection<CopyImageResolutionOptions>(modifiableCollection);
                }

                return _SupportedCopyImageResolutions;
            }
        }
        private IReadOnlyCollection<CopyImageResolutionOptions> _SupportedCopyImageResolutions;

        /// <summary>
        /// The available resolution options.
        /// </summary>
        public enum CopyImageResolutionOptions
        {
            /// <summary>
            /// Member order sets both the order of SupportedCopyImageResolutions and the underlying
            /// numbers. The XML attribute stores member names, so renaming a member breaks reading
            /// saved values.
            /// </summary>
            RESOLUTION_0_50,
            RESOLUTION_0_75,
            RESOLUTION_1_00,
            RESOLUTION_1_50,
            RESOLUTION_2_00,
            RESOLUTION_3_00,
            RESOLUTION_4_00
        }

        /// <summary>
        /// The currently selected image resolution to use when preparing an image to be copied
        /// to the clipboard.
        /// </summary>
        [XmlAttribute]
        public CopyImageResolutionOptions CopyImageResolution
        {
            get
            {
                return _CopyImageResolution;
            }

            // No equality check: every assignment notifies, saves and schedules an event, even one
            // with the value already held, and so does an assignment made while the file is being
            // read.
            set
            {
                _CopyImageResolution = value;
                OnPropertyChanged("CopyImageResolution");
            }
        }

        /// <summary>
        /// Gets the list of supported chart image file types.
        /// </summary>
        public IReadOnlyCollection<SaveImageTypeOptions> SupportedSaveImageTypes
        {
            get
            {
                if (_SupportedSaveImageTypes == null)
                {
                    List<SaveImageTypeOptions> modifiableCollection =
                        Enum.GetValues(typeof(SaveImageTypeOptions)).Cast<SaveImageTypeOptions>().ToList();
                    _SupportedSaveImageTypes = new System.Collections.ObjectModel.ReadOnlyCollection<SaveImageTypeOptions>(modifiableCollection);
                }

                return _SupportedSaveImageTypes;
            }
        }
        private IReadOnlyCollection<SaveImageTypeOptions> _SupportedSaveImageTypes;

        /// <summary>
        /// The available image file types for used when saving.
        /// </summary>
        public enum SaveImageTypeOptions
        {
            /// <summary>
            /// Each member carries a Category attribute holding a short file-type label string
            /// alongside the enum name.
            /// </summary>
            [System.ComponentModel.Category("BMP")]
            IMAGE_TYPE_BMP,
            [System.ComponentModel.Category("GIF")]
            IMAGE_TYPE_GIF,
            [System.ComponentModel.Category("JPG")]
            IMAGE_TYPE_JPG,
            [System.ComponentModel.Category("PDF")]
            IMAGE_TYPE_PDF,
            [System.ComponentModel.Category("PNG")]
            IMAGE_TYPE_PNG,
            [System.ComponentModel.Category("TIFF")]
            IMAGE_TYPE_TIFF
        }

        /// <summary>
        /// The currently selected image file type to use when performing Save As.
        /// </summary>
        [XmlAttribute]
        public SaveImageTypeOptions CurrentSaveImageType
        {
            get
            {
                return _CurrentSaveImageType;
            }

            // Like CopyImageResolution, this setter notifies on every assignment, whether or not
            // the value changed.
            set
            {
                _CurrentSaveImageType = value;
                OnPropertyChanged("CurrentSaveImageType");
            }
        }


        // Meter search mask
        [XmlAttribute]
        public Int32 LastMeterSearchMask
        {
            get
            {
                return _LastMeterSearchMask;
            }
            set
            {
                if (value != _LastMeterSearchMask)
                {
                    _LastMeterSearchMask = value;
                    OnPropertyChanged("LastMeterSearchMask");
                }
            }
        }

        /// <summary>
        /// The last COM port used for the meter search.
        /// </summary>
        [XmlAttribute]
        public int LastMeterComPortSearch
        {
            get
            {
                return _LastMeterComPortSearch;
            }
            // Setting the same port number again raises nothing and causes no save.
            set
            {
                if (value != _LastMeterComPortSearch)
                {
                    _LastMeterComPortSearch = value;
                    OnPropertyChanged("LastMeterComPortSearch");
                }
            }
        }
        private int _LastMeterComPortSearch;

        // Last meter ip address
        [XmlAttribute]
        public string LastMeterIpAddress
        {
            get
            {
                return _LastMeterIpAddress;
            }

            set
            {
                if (value != _LastMeterIpAddress)
                {
                    _LastMeterIpAddress = value;
                    OnPropertyChanged("LastMeterIpAddress");
                }
            }
        }

        // Hardware reconnection at start-up
        [XmlAttribute]
        public bool SU_Reconnect_Meter
        {
            get
            {
                return _SU_Reconnect_Meter;
            }
            set
            {
                if (value != _SU_Reconnect_Meter)
                {
                    _SU_Reconnect_Meter = value;
                    OnPropertyChanged("SU_Reconnect_Meter");
                }
            }
        }

        [XmlAttribute]
        public bool SU_Reconnect_Source
        {
            get
            {
                return _SU_Reconnect_Source;
            }
            set
            {
                if (value != _SU_Reconnect_Source)
                {
                    _SU_Reconnect_Source = value;
                    OnPropertyChanged("SU_Reconnect_Source");
                }
            }
        }

        [XmlAttribute]
        public bool SU_Reconnect_Display
        {
            get
            {
                return _SU_Reconnect_Display;
            }
            set
            {
                if (value != _SU_Reconnect_Display)
                {
                    _SU_Reconnect_Display = value;
                    OnPropertyChanged("SU_Reconnect_Display");
                }
            }
        }

        #endregion //Properties that are Serialized to file

        private bool isPaused = false;
        private bool oldSnapSetting;
        /// <summary>
        /// Writes the field directly, so pausing raises no notification and does not save a false
        /// value to the file. A second Pause before Resume records false as the old setting, so
        /// Resume then leaves snapping off.
        /// </summary>
        public void PauseSnapToGrid()
        {
            isPaused = true;
            oldSnapSetting = SnapToGrid;
            _SnapToGrid = false;
        }
        /// <summary>
        /// Does nothing unless a pause is pending. Restoring also bypasses notifications, and it
        /// overwrites any SnapToGrid value assigned through the property while paused.
        /// </summary>
        public void ResumeSnapToGrid()
        {
            if (isPaused)
            {
                _SnapToGrid = oldSnapSetting;
                isPaused = false;
            }
        }

        /// <summary>
        /// Child changes all arrive as the pseudo-name "Updated". Because no property has that
        /// name, the reflection lookup in OnPropertyChanged yields null, so the published NewValue
        /// is null.
        /// </summary>
        private void ChildSettingsUpdated(Object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Updated");
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Listeners, including AppSettings, which saves on this event, run synchronously
            // before the delayed publish is scheduled.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // The AppSettingsChanged object is built inside the lambda. NewValue is therefore read
            // by reflection when the delayed action runs, not when the change happened. A value
            // changed again within the 5000 ms EnableAppSound delay is published with its later
            // value.
            DelayedAction.Execute(() =>
                EventAggregator.Instance.Publish(new AppSettingsChanged
                {
                    SettingName = propertyName,
                    NewValue = this.GetType().GetProperty(propertyName)?.GetValue(this),
                }), TimeSpan.FromMilliseconds(GetWaitTimeMsBeforeSendingEvent(propertyName)));
        }

        /// <summary>
        /// Returns the delay in milliseconds for the aggregator publish. For example, the first
        /// EnableAppSound change on this instance gives 5000, any later one gives 0, and every
        /// other property gives 0. The flag is set on the first call, so the 5000 ms wait happens
        /// at most once per instance.
        /// </summary>
        private double GetWaitTimeMsBeforeSendingEvent(string propertyName)
        {
            double result = 0;

            if (propertyName == nameof(EnableAppSound))
            {
                result = initialDisableSoundPropertyChangeNotificationSent ? 0 : 5000;
                initialDisableSoundPropertyChangeNotificationSent = true;
            }

            return result;
        }
    }

    /// <summary>
    /// Exception with no message or inner exception; with no access modifier it is internal to this
    /// assembly.
    /// </summary>
    [Serializable]
    class InvalidLicenseException : Exception
    {
        public InvalidLicenseException() { }
    }

}
