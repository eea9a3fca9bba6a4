/*
 * Keeps track of which measurement run type a properties panel has selected. The choice is limited
 * to the requested types that the current license permits, and it carries sub-data-source,
 * specific-color and gamut-ring options that apply only to some run types. InitProperty binds
 * CurrentRunTypeLicenses to the app context's run-type permissions, and each change to that value
 * runs SetupRunTypes. SetupRunTypes rebuilds SupportedRunTypes and the per-type Enabled flags, and
 * moves CurrentRunType to a supported type when needed. CheckNewRunType is registered as the
 * coerce callback for CurrentRunType and maps a requested value onto a supported one. RestoreData
 * and SaveData move the choice and its dependent options to and from ChildWindowSaved nodes,
 * writing an option only when it applies to the current run type and layout.
 */
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalMAN_Workflow
{
    public class RunTypeProperty : PropertiesControlVM
    {
        /// <summary>
        /// Binding target for the license data; its change callback, UpdateSupportedRunTypes,
        /// rebuilds the supported list whenever the bound permissions value changes.
        /// </summary>
        public static readonly CalBinding.SimpleDependencyProperty CurrentRunTypeLicensesProperty = CalBinding.SimpleDependencyProperty.Register(nameof(CurrentRunTypeLicenses), typeof(RunTypeLicenses), typeof(RunTypeProperty), new CalBinding.PropertyChangedCallback(UpdateSupportedRunTypes));
        private CalAppContext CurrentAppContext;
        private AdditionalSourceOptions _additionalSourceOptions;
        /// <summary>
        /// Run types that can carry a sub-data source; RestoreData and SaveData read or write the
        /// SubDataSource and SpecificColor keys only for these.
        /// </summary>
        private static readonly List<RunType> CompositeDataRunTypes = new List<RunType> { RunType.Luminance, RunType.Saturation, RunType.ColorChecker };
        
        /// <summary>
        /// The requested types after license filtering, rebuilt by SetupRunTypes. CheckNewRunType
        /// reads it, so it must be filled before CurrentRunType is assigned.
        /// </summary>
        public RunType[] SupportedRunTypes { get; private set; }
        /// <summary>
        /// The unfiltered list passed to the constructor, kept so the license filter can be applied
        /// again each time the licenses change.
        /// </summary>
        protected RunType[] RequestedSupportedRunTypes { get; private set; }

        public ChildWindowBaseVM ChildContext { get; private set; }

        /// <summary>
        /// Standalone use: there is no child window, so ChildContext stays null and
        /// AdditionalSourceOptions keeps its default value.
        /// </summary>
        public RunTypeProperty(RunType[] supportedRunTypes, CalAppContext currentAppContext)
        {
            this.CurrentAppContext = currentAppContext;
            this.InitProperty(supportedRunTypes, null);
        }

        /// <summary>
        /// Child-window use: the app context is taken from the child window, and restoreData is
        /// applied once the supported list has been built.
        /// </summary>
        public RunTypeProperty(RunType[] supportedRunTypes, ChildWindowSaved restoreData, AdditionalSourceOptions additionalSourceOptions, ChildWindowBaseVM childContext)
        {
            this.CurrentAppContext = childContext.TheAppContext;
            this.ChildContext = childContext;
            this._additionalSourceOptions = additionalSourceOptions;
            this.InitProperty(supportedRunTypes, restoreData);
        }

        private void InitProperty(RunType[] supportedRunTypes, ChildWindowSaved restoreData)
        {
            // Must be set before the binding below, because SetupRunTypes iterates this list as
            // soon as a license value is present.
            RequestedSupportedRunTypes = supportedRunTypes;
            // Binds the license property to the context's permissions path, so later permission
            // changes re-run SetupRunTypes through the property's change callback.
            CalBinding.BindingOperations.SetBinding(this, RunTypeProperty.CurrentRunTypeLicensesProperty, new CalBinding.Binding("LicensedFeatures.CurrentPermissions.RunTypes") { Source = CurrentAppContext });
            // Called directly so SupportedRunTypes is filled even if setting the binding raised no
            // change callback.
            SetupRunTypes();
            // Runs last because it checks saved run types against SupportedRunTypes.
            RestoreData(restoreData);
        }

        public AdditionalSourceOptions AdditionalSourceOptions => _additionalSourceOptions;

        /// <summary>
        /// Shows the selector when there is a real choice (two or more supported types), or in the
        /// Grid layout even when only one type is supported.
        /// </summary>
        public bool ShowRunTypePropertyControl => SupportedRunTypes.Length > 1 || this.AdditionalSourceOptions == CalMAN_Workflow.AdditionalSourceOptions.Grid;

        private void SetupRunTypes()
        {
            List<RunType> newSupportedRunType = new List<RunType>();
            // When no license data is present yet, every requested type is accepted unfiltered.
            if (this.CurrentRunTypeLicenses != null)
            {
                foreach (var item in RequestedSupportedRunTypes)
                {
                    // A type counts only if the license has an entry for it and that entry is
                    // Enabled. For example, requesting [Grayscale, Cube, CGT] with Grayscale
                    // enabled, Cube present but disabled and CGT absent gives [Grayscale].
                    if (this.CurrentRunTypeLicenses.LicensedRunTypes.Keys.Contains(item) 
                        && this.CurrentRunTypeLicenses.LicensedRunTypes[item].Enabled)
                    {
                        newSupportedRunType.Add(item);
                    } 
                }
            }
            else
            {
                newSupportedRunType.AddRange(RequestedSupportedRunTypes);
            }
            SupportedRunTypes = newSupportedRunType.ToArray();
            // Each flag mirrors membership in the filtered list; its setter raises a notification
            // only when the value actually changes.
            this.GrayscaleEnabled = SupportedRunTypes.Contains(RunType.Grayscale);
            this.GamutEnabled = SupportedRunTypes.Contains(RunType.GamutColor);
            this.SpectrumEnabled = SupportedRunTypes.Contains(RunType.Spectrum);
            this.GamutLuminanceEnabled = SupportedRunTypes.Contains(RunType.Luminance);
            this.GamutSaturationEnabled = SupportedRunTypes.Contains(RunType.Saturation);
            this.CubeEnabled = SupportedRunTypes.Contains(RunType.Cube);
            this.CGTEnabled = SupportedRunTypes.Contains(RunType.CGT);
            this.ColorCheckerEnabled = SupportedRunTypes.Contains(RunType.ColorChecker);
            this.UniformityEnabled = SupportedRunTypes.Contains(RunType.Uniformity);
            this.HistoryEnabled = SupportedRunTypes.Contains(RunType.History);
            // Moves the selection to the first supported type if the current one was filtered out.
            // When the list is empty, the current value is left as it is.
            if (SupportedRunTypes.Length > 0 && !SupportedRunTypes.Contains(this.CurrentRunType))
            {
                this.CurrentRunType = SupportedRunTypes[0];
            }
        }

        /// <summary>
        /// Reads the run type first, then only the options that belong to it. Option values go
        /// straight into backing fields, and the final CurrentRunType assignment raises
        /// notifications for the dependent Show properties and GamutRingData.
        /// </summary>
        public override void RestoreData(ChildWindowSaved restoreData)
        {
            //Restore Saved settings
            if(restoreData == null)
            {
                // Without saved data, the values built by SetupRunTypes stay untouched.
                return;
            }

            ChildWindowSavedProperty prop = restoreData.Properties.FindNode(RUNTYPE_KEY);
            // Fallback used when the key is missing, or when it names a type that parses but is
            // not supported; the final assignment then leaves the actual choice to the coerce
            // callback.
            RunType loadRunType = RunType.Grayscale;
            if (prop != null)
            {
                try
                {
                    // Enum.Parse throws for a name that is not a RunType member and for a null
                    // value, which sends control to the catch block.
                    RunType tmpRunType = (RunType)Enum.Parse(typeof(RunType), prop.Value);
                    if (this.SupportedRunTypes.Contains(tmpRunType))
                    {
                        loadRunType = tmpRunType;
                    }
                }
                catch
                {
                    // If SupportedRunTypes is empty, this yields the enum's default value.
                    loadRunType = this.SupportedRunTypes.FirstOrDefault(); //SupportedRunTypes are checked against available licenses - deliberately loadRunType is overwritten if an exception is thrown
                }
            }

            // Sub-source options are read only for Luminance, Saturation and ColorChecker, which
            // matches what SaveData writes.
            if (CompositeDataRunTypes.Contains(loadRunType))
            {
                prop = restoreData.Properties.FindNode(SUB_DATA_SOURCE);
                if (prop != null)
                {
                    // Written to the backing field, so none of the SubDataSource setter's
                    // notifications fire here.
                    SubDataSource source = (SubDataSource)Enum.Parse(typeof(SubDataSource), prop.Value);
                    this._subDataSource = source;
                }
                // Checks the restored (or existing) sub-source, so a specific color is loaded only
                // when that mode is active.
                if(this.SubDataSource == SubDataSource.SpecificColor)
                {
                    prop = restoreData.Properties.FindNode(SPECIFIC_COLOR);
                    if (prop != null)
                    {
                        specificColor = prop.Value;
                    }
                }
            }

            // The gamut-ring flag is read only for Cube and applied only when the text parses as a
            // boolean; otherwise the field keeps its prior value.
            if (loadRunType == RunType.Cube)
            {
                prop = restoreData.Properties.FindNode(USE_GAMUT_DATA);
                if (prop != null)
                {
                    bool useGamutData = false;
                    if (Boolean.TryParse(prop.Value, out useGamutData))
                    {
                        this._GamutRingData = useGamutData;
                    }
                }
            }

            // Goes through the setter, which may reset CompositeData. A saved Saturation run with
            // a CompositeData sub-source comes back as Saturation with Default, because the setter
            // keeps CompositeData only for Luminance and ColorChecker.
            CurrentRunType = loadRunType;
        }

        /// <summary>
        /// Node names in ChildWindowSaved; RestoreData looks values up by these names, so renaming
        /// one stops older saved values from loading. SUB_DATA_SOURCE and SPECIFIC_COLOR also serve
        /// as property-change names and match the property names.
        /// </summary>
        private const string RUNTYPE_KEY = "RunType";
        private const string SUB_DATA_SOURCE = "SubDataSource";
        private const string SPECIFIC_COLOR = "SpecificColor";
        private const string USE_GAMUT_DATA = "UseGamutData";
        private const string INNER_GAMUT = "InnerGamut";
        private const string OUTER_GAMUT = "OuterGamut";

        /// <summary>
        /// The run type is always written. Sub-source and gamut-ring values are written only when
        /// they apply and differ from their starting value, so a missing key on restore leaves the
        /// field at its initial value.
        /// </summary>
        public override void SaveData(ChildWindowSaved saveData)
        {
            //Save RunType
            saveData.Properties.Add(new ChildWindowSavedProperty(RUNTYPE_KEY, this.CurrentRunType.ToString()));

            //OptionalSaveData based on runtype ==> No searching through ChildContext
            if (CompositeDataRunTypes.Contains(this.CurrentRunType))
            {
                // Grid layout with Luminance or Saturation: either composite data or a specific
                // color can be saved. For example, SpecificColor mode writes
                // SubDataSource=SpecificColor plus the color name.
                if (ShowGridSubDataSourceOption)
                {
                    if (this.UseCompositeData || this.UseSpecificColor)
                    {
                        saveData.Properties.Add(new ChildWindowSavedProperty(SUB_DATA_SOURCE, this.SubDataSource.ToString()));
                    }
                    if (this.UseSpecificColor)
                    {
                        saveData.Properties.Add(new ChildWindowSavedProperty(SPECIFIC_COLOR, this.SpecificColor.ToString()));
                    }
                }
                else if (this.ShowCompositeDataSourceOption && this.UseCompositeData)
                {
                    // Other layouts that show the composite option save only a CompositeData
                    // choice. A ColorChecker run in Grid ends up here, because the grid sub-source
                    // option excludes ColorChecker.
                    saveData.Properties.Add(new ChildWindowSavedProperty(SUB_DATA_SOURCE, this.SubDataSource.ToString()));
                }
            }
            // Only a true flag is stored; false is the field's initial value.
            if(this.CurrentRunType == RunType.Cube && this.GamutRingData)
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(USE_GAMUT_DATA, this.GamutRingData.ToString()));
            }
        }

        /// <summary>
        /// The getter falls back to Grayscale when the stored value is not a RunType, for example
        /// null.
        /// </summary>
        public RunType CurrentRunType
        {
            get
            {
                var value = this.GetValue(CurrentRunTypeProperty);
                if(!(value is RunType))
                {
                    value = RunType.Grayscale;
                }
                return (RunType)value;
            }
            set
            {
                // The check below reads the stored run type back rather than the argument, so it
                // sees whatever value was actually stored.
                this.SetValue(CurrentRunTypeProperty, value);
                // CompositeData is kept only for Luminance and ColorChecker here; switching to any
                // other type drops it back to Default.
                if(this.SubDataSource == SubDataSource.CompositeData && this.CurrentRunType != RunType.Luminance && this.CurrentRunType != RunType.ColorChecker)
                {
                    this.SubDataSource = SubDataSource.Default;
                }
                // Required to update 
                OnPropertyChanged(nameof(ShowGridSubDataSourceOption));
                OnPropertyChanged(nameof(ShowCompositeDataSourceOption));
                OnPropertyChanged(nameof(ShowGamutDataToggle));
                OnPropertyChanged(nameof(GamutRingData));
                OnPropertyChanged(nameof(ShowGamutRingOptions));
            }
        }
        
        /// <summary>
        /// The default of Grayscale matches the getter's fallback.
        /// </summary>
        public static readonly CalBinding.SimpleDependencyProperty CurrentRunTypeProperty = CalBinding.SimpleDependencyProperty.Register(nameof(CurrentRunType), typeof(RunType), typeof(RunTypeProperty), new CalBinding.PropertyChangedCallback(RunTypeUpdated), new CalBinding.CoerceValueCallback(CheckNewRunType), RunType.Grayscale);

        /// <summary>
        /// Passes dependency-property changes on as a CurrentRunType property-change notification.
        /// </summary>
        private static void RunTypeUpdated(CalBinding.SimpleDependencyObject d, CalBinding.DependencyPropertyChangedEventArgs e)
        {
            RunType val = (RunType)e.NewValue;
            (d as RunTypeProperty).OnPropertyChanged(nameof(CurrentRunType));
        }

        /// <summary>
        /// Keeps the run type within SupportedRunTypes: the requested value if supported, otherwise
        /// the current value if still supported, otherwise the first supported type. For example,
        /// with supported [Grayscale, Cube], current Cube and a request for Spectrum, Cube is kept.
        /// An empty list yields the enum's default value.
        /// </summary>
        private static object CheckNewRunType(CalBinding.SimpleDependencyObject d, object value)
        {
            RunTypeProperty obj = d as RunTypeProperty;
            RunType val = (RunType)value;
            if (obj.SupportedRunTypes.Contains(val))
            {
                return val;
            }
            else if (obj.SupportedRunTypes.Contains(obj.CurrentRunType))
            {
                return obj.CurrentRunType;
            }
            return obj.SupportedRunTypes.FirstOrDefault();
        }

        /// <summary>
        /// Change callback for the license property; the pattern check skips any object that is not
        /// a RunTypeProperty.
        /// </summary>
        private static void UpdateSupportedRunTypes(CalBinding.SimpleDependencyObject obj, CalBinding.DependencyPropertyChangedEventArgs e)
        {
            if((obj as RunTypeProperty) is RunTypeProperty ctrl)
            {
                ctrl.SetupRunTypes();
            }
        }
        
        /// <summary>
        /// True only in the Grid layout for Luminance or Saturation; SaveData uses it to decide
        /// which sub-source keys to write.
        /// </summary>
        public bool ShowGridSubDataSourceOption => this.AdditionalSourceOptions == AdditionalSourceOptions.Grid && (this.CurrentRunType == RunType.Luminance || this.CurrentRunType == RunType.Saturation);

        /// <summary>
        /// Offered for Luminance or ColorChecker in the AdditivityChart or Grid layouts. Grid with
        /// Luminance makes both this and the grid option true.
        /// </summary>
        public bool ShowCompositeDataSourceOption => (this.CurrentRunType == RunType.Luminance || this.CurrentRunType == RunType.ColorChecker) && (this.AdditionalSourceOptions == AdditionalSourceOptions.AdditivityChart || this.AdditionalSourceOptions == AdditionalSourceOptions.Grid);

        /// <summary>
        /// Starts at Default; RestoreData may write this field directly.
        /// </summary>
        private SubDataSource _subDataSource = SubDataSource.Default;
        public SubDataSource SubDataSource
        {
            get
            {
                return _subDataSource;
            }
            set
            {
                // Notifies only on a real change; the three Use flags are recomputed from this
                // value, so they are re-announced along with CurrentRunType.
                if (_subDataSource != value)
                {
                    _subDataSource = value;
                    this.OnPropertyChanged(SUB_DATA_SOURCE);
                    this.OnPropertyChanged(nameof(UseSelectedColor));
                    this.OnPropertyChanged(nameof(UseSpecificColor));
                    this.OnPropertyChanged(nameof(UseCompositeData));
                    this.OnPropertyChanged(nameof(CurrentRunType));
                }
            }
        }
        /// <summary>
        /// UseSelectedColor and UseSpecificColor work like radio buttons: setting true switches the
        /// sub-source, setting false does nothing, so leaving one requires choosing another option.
        /// </summary>
        public bool UseSelectedColor
        {
            get
            {
                return SubDataSource == SubDataSource.Default;
            }
            set
            {
                if (value && SubDataSource != SubDataSource.Default)
                {
                    SubDataSource = SubDataSource.Default;
                }
            }
        }
        public bool UseSpecificColor
        {
            get
            {
                return SubDataSource == SubDataSource.SpecificColor;
            }
            set
            {
                if (value && SubDataSource != SubDataSource.SpecificColor)
                {
                    SubDataSource = SubDataSource.SpecificColor;
                }
            }
        }
        public bool UseCompositeData
        {
            get
            {
                return this.SubDataSource == SubDataSource.CompositeData;
            }
            set
            {
                // In Grid, clearing the flag resets to Default only when the grid sub-source
                // choice is hidden. When that choice is shown, clearing changes nothing and
                // switching is left to the other options.
                if (this.AdditionalSourceOptions == AdditionalSourceOptions.Grid)
                {
                    if (value && this.SubDataSource != SubDataSource.CompositeData)
                    {
                        this.SubDataSource = SubDataSource.CompositeData;
                    }
                    else if (!value && !ShowGridSubDataSourceOption)
                    {
                        this.SubDataSource = SubDataSource.Default;
                    }
                }
                else
                {
                    // Outside Grid, true selects CompositeData and false falls back to Default.
                    if (value && this.SubDataSource != SubDataSource.CompositeData)
                    {
                        this.SubDataSource = SubDataSource.CompositeData;
                    }
                    else
                    {
                        this.SubDataSource = SubDataSource.Default;
                    }
                }
            }
        }

        /// <summary>
        /// The first entry, White, is the initial specific color; SpecificColors hands this same
        /// static list to every instance.
        /// </summary>
        private static readonly List<string> StaticSpecificColors = new List<string> { "White", "Red", "Green", "Blue", "Cyan", "Magenta", "Yellow" };
        private string specificColor = RunTypeProperty.StaticSpecificColors[0];
        public string SpecificColor
        {
            get
            {
                return specificColor;
            }
            set
            {
                if (specificColor != value)
                {
                    specificColor = value;
                    // SPECIFIC_COLOR equals the property name, so this notification reaches
                    // bindings on SpecificColor.
                    OnPropertyChanged(SPECIFIC_COLOR);
                    OnPropertyChanged(nameof(this.CurrentRunType));
                }
            }
        }
        public List<string> SpecificColors
        {
            get
            {
                return StaticSpecificColors;
            }
        }

        /// <summary>
        /// A toggle offered only for Cube, in the CieChart and Grid layouts.
        /// </summary>
        public bool ShowGamutDataToggle => this.CurrentRunType == RunType.Cube && (this.AdditionalSourceOptions == AdditionalSourceOptions.CieChart || this.AdditionalSourceOptions == AdditionalSourceOptions.Grid);

        private bool _GamutRingData = false;
        public bool GamutRingData
        {
            get
            {
                return this._GamutRingData;
            }
            set
            {
                // Notifies even when the value is unchanged, and re-announces
                // ShowGamutRingOptions, which depends on it.
                this._GamutRingData = value;
                this.OnPropertyChanged(nameof(GamutRingData));
                this.OnPropertyChanged(nameof(ShowGamutRingOptions));
            }
        }
        /// <summary>
        /// Ring options appear only while the toggle is visible and switched on; hiding the toggle
        /// hides them without clearing GamutRingData.
        /// </summary>
        public bool ShowGamutRingOptions => this.ShowGamutDataToggle && this.GamutRingData;

        /// <summary>
        /// Normally filled by the binding set up in InitProperty; assigning a different value
        /// directly also re-runs SetupRunTypes through the registered callback.
        /// </summary>
        public RunTypeLicenses CurrentRunTypeLicenses
        {
            get
            {
                return (RunTypeLicenses)this.GetValue(CurrentRunTypeLicensesProperty);
            }
            set
            {
                this.SetValue(CurrentRunTypeLicensesProperty, value);
            }
        }

        /// <summary>
        /// The ten Enabled flags below are set by SetupRunTypes from SupportedRunTypes and notify
        /// only when their value actually changes.
        /// </summary>
        private bool _GrayscaleEnabled = false;
        public bool GrayscaleEnabled
        {
            get
            {
                return _GrayscaleEnabled;
            }
            set
            {
                if (_GrayscaleEnabled != value)
                {
                    this._GrayscaleEnabled = value;
                    this.OnPropertyChanged(nameof(GrayscaleEnabled));
                }
            }
        }

        /// <summary>
        /// Mirrors GamutColor membership.
        /// </summary>
        private bool _GamutEnabled = false;
        public bool GamutEnabled
        {
            get
            {
                return _GamutEnabled;
            }
            set
            {
                if (_GamutEnabled != value)
                {
                    _GamutEnabled = value;
                    this.OnPropertyChanged(nameof(GamutEnabled));
                }
            }
        }

        private bool _SpectrumEnabled = false;
        public bool SpectrumEnabled
        {
            get
            {
                return _SpectrumEnabled;
            }
            set
            {
                if (_SpectrumEnabled != value)
                {
                    this._SpectrumEnabled = value;
                    this.OnPropertyChanged(nameof(SpectrumEnabled));
                }
            }
        }

        /// <summary>
        /// Mirrors Luminance membership.
        /// </summary>
        private bool _GamutLuminanceEnabled = false;
        public bool GamutLuminanceEnabled
        {
            get
            {
                return _GamutLuminanceEnabled;
            }
            set
            {
                if (_GamutLuminanceEnabled != value)
                {
                    this._GamutLuminanceEnabled = value;
                    this.OnPropertyChanged(nameof(GamutLuminanceEnabled));
                }
            }
        }

        /// <summary>
        /// Mirrors Saturation membership.
        /// </summary>
        private bool _GamutSaturationEnabled = false;
        public bool GamutSaturationEnabled
        {
            get
            {
                return _GamutSaturationEnabled;
            }
            set
            {
                if (_GamutSaturationEnabled != value)
                {
                    this._GamutSaturationEnabled = value;
                    this.OnPropertyChanged(nameof(GamutSaturationEnabled));
                }
            }
        }

        private bool _CGTEnabled = false;
        public bool CGTEnabled
        {
            get
            {
                return _CGTEnabled;
            }
            set
            {
                if (value != _CGTEnabled)
                {
                    _CGTEnabled = value;
                    OnPropertyChanged(nameof(CGTEnabled));
                }
            }
        }

        private bool _CubeEnabled = false;
        public bool CubeEnabled
        {
            get
            {
                return _CubeEnabled;
            }
            set
            {
                if (value != _CubeEnabled)
                {
                    _CubeEnabled = value;
                    OnPropertyChanged(nameof(CubeEnabled));
                }
            }
        }

        private bool _ColorCheckerEnabled = false;
        public bool ColorCheckerEnabled
        {
            get
            {
                return _ColorCheckerEnabled;
            }
            set
            {
                if (_ColorCheckerEnabled != value)
                {
                    this._ColorCheckerEnabled = value;
                    OnPropertyChanged(nameof(ColorCheckerEnabled));
                }
            }
        }

        private bool _UniformityEnabled = false;
        public bool UniformityEnabled
        {
            get
            {
                return _UniformityEnabled;
            }
            set
            {
                if (value != _UniformityEnabled)
                {
                    _UniformityEnabled = value;
                    OnPropertyChanged(nameof(UniformityEnabled));
                }
            }
        }

        /// <summary>
        /// Mirrors History membership; this is the last of the flags set by SetupRunTypes.
        /// </summary>
        private bool _HistoryEnabled = false;
        public bool HistoryEnabled
        {
            get
            {
                return _HistoryEnabled;
            }
            set
            {
                if (_HistoryEnabled != value)
                {
                    this._HistoryEnabled = value;
                    OnPropertyChanged(nameof(HistoryEnabled));
                }
            }
        }
    }
}
