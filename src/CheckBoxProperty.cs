/*
 * Models one checkbox of a child window, keyed by a CheckBoxTypes value that also supplies its
 * localized label and its save keys. Requested and enabled states live in dependency properties
 * whose change callback announces EffectiveCheck, the two states combined. Restoring reads
 * "<type>_Requested" and "<type>_Enabled" and falls back to legacy key names for the listed types
 * when the new requested key is absent. Saving writes only the requested state.
 */
using System.Collections.Generic;
using CalBinding;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    /// <summary>
    /// This property is used to properly handle most checkboxes used by childwindows
    /// </summary>
    public class CheckBoxProperty : PropertiesControlVM
    {
        #region Properties
        public CheckBoxTypes CheckBoxType { get; private set; }

        private string _DisplayName;
        /// <summary>
        /// Gets and sets the checkbox's display name
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                if (value != _DisplayName)
                {
                    _DisplayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        #region Dependency Properties
        /// <summary>
        /// Changes to IsRequested go through UpdateEffectiveCheck, so anything bound to
        /// EffectiveCheck is told when the requested state changes.
        /// </summary>
        public static readonly SimpleDependencyProperty IsRequestedProperty =
            SimpleDependencyProperty.Register("IsRequested", typeof(bool), typeof(CheckBoxProperty),
            new PropertyChangedCallback(UpdateEffectiveCheck), null, false);

        public static CalAppContext WorkflowContext;

        /// <summary>
        /// Gets and sets whether the requested state.
        /// </summary>
        public bool IsRequested
        {
            get
            {
                return (bool)this.GetValue(CheckBoxProperty.IsRequestedProperty);
            }
            set
            {
                this.SetValue(CheckBoxProperty.IsRequestedProperty, value);
            }
        }

        public static readonly SimpleDependencyProperty IsBoxEnabledProperty =
            SimpleDependencyProperty.Register("IsBoxEnabled", typeof(bool), typeof(CheckBoxProperty),
            new PropertyChangedCallback(UpdateEffectiveCheck), null, true);

        /// <summary>
        /// Gets whether the checkbox is both requested and enabled.
        /// </summary>
        public bool EffectiveCheck
        {
            // Computed on each read and has no setter; its notifications come from
            // UpdateEffectiveCheck and UpdateLocalEnabled.
            get
            {
                return IsRequested && IsBoxEnabled;
            }
        }
        

        /// <summary>
        /// Gets and sets whether the checkbox is enabled.
        /// </summary>
        public bool IsBoxEnabled
        {
            get
            {
                return (bool)this.GetValue(CheckBoxProperty.IsBoxEnabledProperty);
            }
            set
            {
                this.SetValue(CheckBoxProperty.IsBoxEnabledProperty, value);
            }
        }

        public static readonly SimpleDependencyProperty IsInDesignModeProperty =
            SimpleDependencyProperty.Register("IsInDesignMode", typeof(bool), typeof(CheckBoxProperty),
            null, null, true);

        /// <summary>
        /// Gets and sets whether the checkbox is in design mode.
        /// </summary>
        public bool IsInDesignMode
        {
            get
            {
                return (bool)this.GetValue(CheckBoxProperty.IsInDesignModeProperty);
            }
            set
            {
                this.SetValue(CheckBoxProperty.IsInDesignModeProperty, value);
            }
        }

        private static void UpdateEffectiveCheck(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Shared by IsRequested and IsBoxEnabled; the type check guards against the callback
            // being raised for some other dependency object.
            CheckBoxProperty checkBox = obj as CheckBoxProperty;
            if (checkBox != null)
            {
                checkBox.OnPropertyChanged("EffectiveCheck");
            }
        }
        #endregion

        #endregion

        #region Constructors
        public CheckBoxProperty(CheckBoxTypes checkBoxType)
        {
            InitClass(checkBoxType, null);
        }

        /// <summary>
        /// InitClass is called with no restore data, so the initial state set afterwards is not
        /// overwritten by a restore.
        /// </summary>
        public CheckBoxProperty(CheckBoxTypes checkBoxType, bool initialState)
        {
            InitClass(checkBoxType, null);
            this.IsRequested = initialState;
        }

        public CheckBoxProperty(CheckBoxTypes checkBoxType, ChildWindowSaved restoreData)
        {
           InitClass(checkBoxType, restoreData);
        }

        private void InitClass(CheckBoxTypes checkBoxType, ChildWindowSaved restoreData)
        {
            this.CheckBoxType = checkBoxType;
            DisplayName = Localizer.LOC(checkBoxType.ToString());

            // The restore runs before UpdateLocalEnabled is attached, so changes made during the
            // restore do not reach that handler.
            RestoreData(restoreData);

            PropertyChanged += UpdateLocalEnabled;
        }

        private void UpdateLocalEnabled(object sender, PropertyChangedEventArgs e)
        {
            // Reacts to this object's own IsBoxEnabled notification, and only announces
            // EffectiveCheck while the box is requested.
            if (e.PropertyName == "IsBoxEnabled" && this.IsRequested)
            {
                OnPropertyChanged("EffectiveCheck");
            }
        }

        //Transitional - do not document
        private static Dictionary<CheckBoxTypes, string> OldSaveLoadValueKeys = new Dictionary<CheckBoxTypes, string>()
        {
            { CheckBoxTypes.SHOWTITLE, "ShowTitle" },
            { CheckBoxTypes.AUTO_SCALE, "AutoScale" },
            { CheckBoxTypes.SINGLEPOINT, "SinglePoint" },
            { CheckBoxTypes.BREAKOUT, "Breakout" },
            { CheckBoxTypes.BACKGROUND, "Background" },
            { CheckBoxTypes.BLACKBODY_CURVE, "Blackbody" },
            { CheckBoxTypes.GAMUT_OUTLINE, "Outline" },
            { CheckBoxTypes.AUTOZOOM, "AutoZoom" },
            { CheckBoxTypes.GRIDLINES, "GridLines" },
            { CheckBoxTypes.INTERACTIVE, "InteractiveRequested"}
        };
        /// <summary>
        /// Only INTERACTIVE has a legacy enabled key; other types fall back to the new
        /// "&lt;type&gt;_Enabled" name even when their requested key is legacy.
        /// </summary>
        private static Dictionary<CheckBoxTypes, string> OldSaveLoadEnabledKeys = new Dictionary<CheckBoxTypes, string>()
        {
            { CheckBoxTypes.INTERACTIVE, "InteractiveEnabled"}
        };
        #endregion

        #region Save/Load
        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
                return;

            // For SHOWTITLE this gives "SHOWTITLE_Requested" and "SHOWTITLE_Enabled".
            string requestedKey = CheckBoxType.ToString() + "_Requested";
            string enabledKey = CheckBoxType.ToString() + "_Enabled";

            // The fallback runs only when the new requested key is missing; for SHOWTITLE it
            // retries with "ShowTitle" and "SHOWTITLE_Enabled", while a type in neither legacy
            // table just repeats the same lookup.
            if (!DoRestoreData(restoreData, requestedKey, enabledKey))
            {
                if (OldSaveLoadValueKeys.ContainsKey(CheckBoxType))
                {
                    requestedKey = OldSaveLoadValueKeys[CheckBoxType];
                }
                if (OldSaveLoadEnabledKeys.ContainsKey(CheckBoxType))
                {
                    enabledKey = OldSaveLoadEnabledKeys[CheckBoxType];
                }

                DoRestoreData(restoreData, requestedKey, enabledKey);
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            string requestedKey = CheckBoxType.ToString() + "_Requested";
            string enabledKey = CheckBoxType.ToString() + "_Enabled";

            // IsBoxEnabled is not written, so on restore the enabled state comes only from an
            // existing "_Enabled" or legacy entry.
            saveData.Properties.Add(new ChildWindowSavedProperty(requestedKey, this.IsRequested.ToString()));
        }

        /// <summary>
        /// Returns false only when the requested key is absent; an unparsable value still counts as
        /// found and keeps the current state.
        /// </summary>
        private bool DoRestoreData(ChildWindowSaved restoreData, string requestedKey, string enabledKey)
        {
            ChildWindowSavedProperty prop = restoreData.Properties.FindNode(requestedKey);
            if (prop == null)
                return false;

            bool result;
            if (bool.TryParse(prop.Value, out result))
            {
                this.IsRequested = result;
            }

            // The enabled entry is optional; when it is missing or unparsable, IsBoxEnabled keeps
            // its value.
            prop = restoreData.Properties.FindNode(enabledKey);
            bool result2;
            if (prop != null && bool.TryParse(prop.Value, out result2))
            {
                this.IsBoxEnabled = result2;
            }

            return true;
        }
        #endregion
    }
}
