/*
 * Pattern child window that tracks the source's last shown pattern and classifies it into a
 * PatternWindowType. The constructor binds an expand-levels checkbox to the app's
 * UI_Preferences.ExpandPatterns setting and restores an IsForCalibration checkbox. It also binds
 * four dependency properties to the child cal context: the last source pattern, the options, the
 * ICC pattern flag and the pattern 3D LUT. Only the pattern property has a change callback, which
 * maps the pattern's MetaCommand (or its type) to a window type and raises a notification for it.
 * MetadataMode reads the HDR mode straight from the context's source response.
 */
using System;
using System.Linq;

using CalBinding;
using CalAppPlatform;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Window used to hold pattern basic pattern controls.
    /// </summary>
    public class PatternWindow : ChildWindow, IPatternControlContainer
    {
        /// <summary>
        /// Written only through the private setter, which UpdateSeletedItem calls.
        /// </summary>
        private PatternWindowTypes _PatternWindowType;

        /// <summary>
        /// Not restored from saved data; its requested state comes from the app-settings binding
        /// made in the constructor.
        /// </summary>
        private CheckBoxProperty _ExpandLevelsProp = new CheckBoxProperty(CheckBoxTypes.EXPANDPATTERN);
        public CheckBoxProperty ExpandLevelsProp{get{return _ExpandLevelsProp;} }
        /// <summary>
        /// Unlike the expand option, this checkbox is restored from the saved data.
        /// </summary>
        private CheckBoxProperty _IsForCalibration = new CheckBoxProperty(CheckBoxTypes.ISFORCALIBRATION);
        public CheckBoxProperty IsForCalibration
        {
            get { return _IsForCalibration; } 
        }
        public PatternWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved saveData) :
            base(childContext, ChildWindowTypes.PATTERN_WINDOW, parent, saveData, new ChartSubType[1], new RunType[] { (RunType)11 })
        {
            ExpandLevelsProp.SetBinding(CheckBoxProperty.IsRequestedProperty, new Binding("UI_Preferences.ExpandPatterns") { Source = childContext.TheAppContext.CurrentAppSettings });
            CheckBoxProps.CheckBoxes.Add(ExpandLevelsProp);

            CheckBoxProps.CheckBoxes.Add(IsForCalibration);
            IsForCalibration.RestoreData(saveData);


            // All four bindings use the child window context as their source, so they follow
            // whatever ChildCalContext it exposes.
            SetBinding(CurrentPatternProperty, new Binding("ChildCalContext.SourceResponse.LastPattern") { Source = childWindowContext });
            SetBinding( GamutOptionsProperty, new Binding("ChildCalContext.Options") { Source = childWindowContext });
            SetBinding(UseICCProperty, new Binding("ChildCalContext.SourceResponse.ICC_PatternsEnabled") { Source = childWindowContext });
            SetBinding(CurrentVirtualLUTProperty, new Binding("ChildCalContext.DisplayResponse.Pattern3DLUT") { Source = childWindowContext });



        }

        public bool UseICC
        {
            get
            {
                return (bool)GetValue(UseICCProperty);
            }
            set { SetValue(UseICCProperty, value); }
        }

        public static readonly SimpleDependencyProperty UseICCProperty =
            SimpleDependencyProperty.Register("UseICC", typeof(bool), typeof(PatternWindow));


        public IOptions GamutOptions
        {
            get { return (IOptions)GetValue(GamutOptionsProperty); }
            set { SetValue(GamutOptionsProperty, value); }
        }

        public static readonly SimpleDependencyProperty GamutOptionsProperty =
            SimpleDependencyProperty.Register("GamutOptions", typeof(IOptions), typeof(PatternWindow));
            

        public static SimpleDependencyProperty CurrentPatternProperty =
            SimpleDependencyProperty.Register("CurrentPattern", typeof(ISourcePattern),
            typeof(PatternWindow), new PropertyChangedCallback(UpdateSelectedItemCallback),null, 
            //default value = 8bit RGB pattern
            new RGB_SourcePattern { Is8Bit = true});


        public ISourcePattern CurrentPattern
        {
            get { return (ISourcePattern)GetValue(CurrentPatternProperty); }
            set { SetValue(CurrentPatternProperty, value); }
        }

        /// <summary>
        /// Registered without a change callback, so a new LUT raises no window-type update.
        /// </summary>
        public static SimpleDependencyProperty CurrentVirtualLUTProperty =
            SimpleDependencyProperty.Register("CurrentVirtualLUT", typeof(PatternAdaptive3D_Spline),
            typeof(PatternWindow), null, null);

        public PatternAdaptive3D_Spline CurrentVirtualLUT
        {
            get { return (PatternAdaptive3D_Spline)GetValue(CurrentVirtualLUTProperty); }
            set { SetValue(CurrentVirtualLUTProperty, value); }
        }



        /// <summary>
        /// The callback casts to PatternWindow and classifies the new pattern.
        /// </summary>
        private static void UpdateSelectedItemCallback(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PatternWindow).UpdateSeletedItem(e);
        }

        public PatternWindowTypes PatternWindowType
        {
            get { return _PatternWindowType; }
            private set
            {
                // Announces PatternWindowType only when the classification actually changes.
                if (value != _PatternWindowType)
                {
                    _PatternWindowType = value;
                    OnPropertyChanged("PatternWindowType");
                }
            }
        }

        private void UpdateSeletedItem(DependencyPropertyChangedEventArgs e)
        {
            var theSource = e.NewValue as ISourcePattern;

            if (theSource == null)
                return; // no pattern shown yet
            // Exact commands come first: "CONTRAST" and "BRIGHTNESS" both map to Brightness, and
            // "COLOR" and "TINT" both map to Tint.
            switch (theSource.MetaCommand)
            {
                case "CONTRAST":
                case "BRIGHTNESS":
                    PatternWindowType = PatternWindowTypes.Brightness;
                    break;
                case "GRADIENT":
                    PatternWindowType = PatternWindowTypes.Gradient;
                    break;
                case "COLOR":
                case "TINT":
                    PatternWindowType = PatternWindowTypes.Tint;
                    break;
                case "BRIGHTNESS_RAMP":
                    PatternWindowType = PatternWindowTypes.BrightnessRamp;
                    break;
                case "DV_CHECK":
                    PatternWindowType = PatternWindowTypes.Image;
                    break;
                default:
                    // The type test runs before the substring tests, so an ANSI_Pattern whose
                    // command contains "CCRA_" is still ANSI; a command such as "X_USER_1" gives
                    // Image, and a null command on a non-ANSI pattern falls through to RGB.
                    if (theSource is ANSI_Pattern)
                    {
                        PatternWindowType = PatternWindowTypes.ANSI;
                    }
                    else if (!String.IsNullOrWhiteSpace(theSource.MetaCommand) && theSource.MetaCommand.Contains("X_USER"))
                    {
                        PatternWindowType = PatternWindowTypes.Image;
                    }
                    else if (!String.IsNullOrWhiteSpace(theSource.MetaCommand) && theSource.MetaCommand.Contains("CCRA_"))
                    {
                        PatternWindowType = PatternWindowTypes.CCRA;
                    }
                    else
                    {
                        PatternWindowType = PatternWindowTypes.RGB;
                    }
                    break;
            }
        }

        /// <summary>
        /// HDR metadata mode of the current source.
        /// </summary>
        public Cal.CalIO.HDRMetadataModes MetadataMode
        {
            // Read on demand through the context cast to CalContext; no change notification is
            // raised for this property.
            get { return (childWindowContext.ChildCalContext as CalContext).SourceResponse.HDRMetaDataMode; }
        }
    }

}
