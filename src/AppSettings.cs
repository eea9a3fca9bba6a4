using System;
using System.ComponentModel;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using Cal;
using System.IO;
using System.Reflection;
using CalAppPlatform.Events;
using System.Globalization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// AppSettings are stored in an XML file. If the file cannot be read,
    /// then default settings are generated.
    /// 
    /// The settings file contains these sections :
    /// <list type="">
    ///     <item>
    ///         <term>Preferences</term> : This section contains user preferences.
    ///     </item>
    ///     <item>
    ///         <term>LastSource</term> : This section contains the information of the Source 
    ///         when the application was last closed.
    ///     </item>
    ///     <item>
    ///         <term>LastDisplay</term> : This section contains the information of the Display 
    ///         when the application was last closed.
    ///     </item>
    ///     <item>
    ///         <term>LastMeter</term>: This section contains the information of the Meter(s) 
    ///         when the application was last closed.
    ///     </item>
    /// </list>
    /// </summary>
    public class AppSettings : INotifyPropertyChanged
    {
        private bool inited = false;
        private bool _DoAutoVersionCheck = true;

        [XmlIgnore]
        string CurrentPath { get; set; }

        [XmlIgnore]
        ConfigurationManager ConfigManager { get; set; }

        ContextManager _contextManager;
        void MonitorContextManager(ContextManager contextManager)
        {
            // Unhooks the previous manager first so this object never hears one manager twice or
            // two managers at once.
            if (_contextManager != null)
                _contextManager.PropertyChanged -= contextManager_PropertyChanged;

            _contextManager = contextManager;

            if (_contextManager != null)
                _contextManager.PropertyChanged += contextManager_PropertyChanged;
        }
        void contextManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ContextManager_PropertyChanged(e);
        }
        void ContextManager_PropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ConnectedMeterResponses":
                case "DisplayResponse":
                case "SourceResponse":
                    var meterInits = new List<XML_MeterInit>();
                    foreach (var meter in _contextManager.ConnectedMeterResponses)
                    {
                        // Simulated and disconnected meters are never remembered, so the saved
                        // list only holds real hardware.
                        if (meter.Status == HardwareConnectionStatus.CONNECTED && !meter.IsSimulated)
                        {
                            meterInits.Add(meter.XMLInit);
                        }
                    }
                    // The previous meter list is kept when no real meter is connected, so
                    // disconnecting everything does not clear what was saved.
                    if (meterInits.Count > 0)
                    {
                        CurrentMeters = meterInits.ToArray();
                    }

                    // A missing or disconnected display or source likewise leaves the last saved
                    // one in place.
                    if (_contextManager.DisplayResponse?.Status == HardwareConnectionStatus.CONNECTED)
                        CurrentDisplay = _contextManager.DisplayResponse.XMLInit;

                    if (_contextManager.SourceResponse?.Status == HardwareConnectionStatus.CONNECTED)
                        CurrentSource = _contextManager.SourceResponse.XMLInit;

                    // Writes the file on each of these three notifications, even when none of the
                    // current values changed.
                    Save();
                    break;
            }
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        void Child_Setting_Changed(object sender, PropertyChangedEventArgs e)
        {
            // Any change inside Preferences, including forwarded child changes, rewrites the whole
            // settings file.
            Save();
        }
        void Save()
        {
            // Saves are suppressed until GetSettings finishes and again after CloseSettings clears
            // the path. Setters run by XML deserialization or by building the defaults therefore
            // never write the file.
            if (inited && !string.IsNullOrEmpty(CurrentPath) && ConfigManager != null)
            {
                SaveAppSettings(CurrentPath, this, ConfigManager);
            }
        }

        #endregion Events

        #region Properties that are Serialized to file

        private Preferences _UI_Preferences;

        // UI Preferences
        [XmlElement("Preferences")]
        public Preferences UI_Preferences
        {
            get
            {
                return _UI_Preferences;
            }
            set
            {
                // A null value must not replace an existing instance, because the new one is
                // subscribed without a null check. The old instance is unhooked so its changes
                // stop triggering saves.
                if (_UI_Preferences != value)
                {
                    if (_UI_Preferences != null)
                        _UI_Preferences.PropertyChanged -= Child_Setting_Changed;

                    _UI_Preferences = value;
                    _UI_Preferences.PropertyChanged += Child_Setting_Changed;
                    OnPropertyChanged("UI_Preferences");
                }
            }
        }

        ////Connected Meters
        [XmlElement("LastMeter")]
        public XML_MeterInit[] CurrentMeters { get; set; }

        //Source
        [XmlElement("LastSource")]
        public XML_SourceInit CurrentSource { get; set; }

        //Display
        [XmlElement("LastDisplay")]
        public XML_DisplayInit CurrentDisplay { get; set; }

        // Restored
        //This is the way it had been saved, so this is all the hardware status before the application was closed
        [XmlIgnore]
        public XML_MeterInit[] RestoredMeters { get; private set; }

        //Source
        [XmlIgnore]
        public XML_SourceInit RestoredSource { get; private set; }

        //Display
        [XmlIgnore]
        public XML_DisplayInit RestoredDisplay { get; private set; }

        //Version checking stuff
        private DateTime _LastVersionCheck;
        // What the date and time was of the last automatic version check for updates.
        [XmlElement("LastVersionCheck")]
        public DateTime LastVersionCheck
        {
            get
            {
                return _LastVersionCheck;
            }
            set
            {
                if (_LastVersionCheck != value)
                {
                    _LastVersionCheck = value;
                    OnPropertyChanged("LastVersionCheck");
                }
            }
        }

        /// <summary>
        /// System.Version exposes only read-only properties, so it goes through XML as the string
        /// property below, stored under the element name "LastVersionFound".
        /// </summary>
        private Version _LastVersionFound;
        // What was the version last retrived
        [XmlElement("LastVersionFound")]
        public string version
        {
            get
            {
                return (LastVersionFound == null) ? string.Empty : LastVersionFound.ToString();
            }
            set
            {
                // Null or empty input leaves LastVersionFound as it was. A malformed string such
                // as "2.x" makes the Version constructor throw.
                if (!string.IsNullOrEmpty(value))
                    LastVersionFound = new Version(value);
            }
        }
        // What was the version last retrived
        [XmlIgnore]
        public Version LastVersionFound
        {
            get
            {
                return _LastVersionFound;
            }
            set
            {
                if (_LastVersionFound != value)
                {
                    _LastVersionFound = value;
                    OnPropertyChanged("LastVersionFound");
                }
            }
        }

        private string _UpdatePackageName;
        // Whether automatic version checks are done
        [XmlElement("DoAutoVersionCheck")]
        public bool DoAutoVersionCheck
        {
            get
            {
                return _DoAutoVersionCheck;
            }
            set
            {
                if (_DoAutoVersionCheck != value)
                {
                    _DoAutoVersionCheck = value;
                    OnPropertyChanged("DoAutoVersionCheck");
                }
            }
        }
        // Where ??? was it downloaded (path and file name to zip)
        [XmlElement("UpdatePackageName")]
        public string UpdatePackageName
        {
            get
            {
                return _UpdatePackageName;
            }
            set
            {
                if (_UpdatePackageName != value)
                {
                    _UpdatePackageName = value;
                    OnPropertyChanged("UpdatePackageName");
                }
            }
        }

        // True is the version found is higher than present
        // and a downloaded package exists.
        public Boolean UpdatePackageReady
        {
            get
            {
                // Every read checks the disk. XmlSerializer skips this get-only property, so it is
                // never stored.
                if (!string.IsNullOrEmpty(UpdatePackageName) && File.Exists(UpdatePackageName))
                {
                    var thisVersion = Assembly.GetExecutingAssembly().GetName().Version;
                    if (this.LastVersionFound > thisVersion)
                        return true;

                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Raises no notification, so setting it does not save by itself; the value reaches the
        /// file only with the next other save.
        /// </summary>
        public int ExpiryWarningCount { get; set; }
        // Called after downloaded packed name is set to kick off the
        // download process on the UI side
        public void UpdatePackageReady_PropertyChanged()
        {
            OnPropertyChanged("UpdatePackageReady");
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
            // Every notified change rewrites the whole file, subject to the conditions in Save.
            Save();
        }

        #endregion //Properties that are Serialized to file

        /// <summary>
        /// Gets the application preferences.
        /// </summary>
        /// <param name="path">The full path to the XML file containing the preferences.</param>
        /// <param name="configManager">The configuration manager that will help us convert the information needed for the Sources and Meters.</param>
        /// <param name="contextManager">ContextManager currently in use.</param>
        /// <returns>The deserizalized preferences.</returns>
        public static AppSettings GetSettings(string path, ConfigurationManager configManager, ContextManager contextManager)
        {
            // Whitespace-only paths are rejected as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }
            if (configManager == null)
            {
                throw new ArgumentNullException("configManager");
            }
            if (contextManager == null)
            {
                throw new ArgumentNullException("contextManager");
            }

            AppSettings appSettings = null;
            // Any read or parse failure is logged and falls through to defaults rather than
            // propagating.
            try
            {
                appSettings = (AppSettings)CalXML_Writer.GetSerializedData(typeof(AppSettings), path);
            }
            catch (Exception exc)
            {
                AppLogger.WriteExceptionMessage(exc);
            }
            // A failed read and an empty result both end in defaults.
            if (appSettings == null)
            {
                appSettings = GenerateDefaultSettings();
            }

            // These are assigned while inited is still false, so none of them writes the file even
            // though a hardware notification could arrive once monitoring starts.
            appSettings.CurrentPath = path;
            appSettings.ConfigManager = configManager;
            appSettings.MonitorContextManager(contextManager);

            // The Restored values keep what was loaded, or the defaults, for the whole session.
            // The Current values are overwritten as hardware connects.
            appSettings.RestoredMeters = appSettings.CurrentMeters;
            appSettings.RestoredSource = appSettings.CurrentSource;
            appSettings.RestoredDisplay = appSettings.CurrentDisplay;

            // Permit save settings on notify.
            appSettings.inited = true;

            return appSettings;
        }

        /// <summary>
        /// Generates a default <see cref="AppSettings"/> object.
        /// </summary>
        /// <returns>The default <see cref="AppSettings"/> object.</returns>
        private static AppSettings GenerateDefaultSettings()
        {
            // Runs with inited false, so building the defaults writes no file. The language is the
            // two-letter code of the current UI culture, for example "en".
            return new AppSettings
            {
                UI_Preferences = new Preferences
                {
                    language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
                    LeftPanelPinned = true,
                    RightPanelPinned = false,
                    WorkflowLoadMode = AppWorkflowLoadModes.LoadLast,
                    EnableKeyboardShortcuts = true,
                    UI_OptionsSource = new AppColorspaceSettings()
                }
            };
        }

        public void CloseSettings()
        {
            // Order matters: the final save needs the path, which is cleared afterwards so that
            // any later property change no longer writes the file.
            Save();
            // Stops hardware notifications from updating and saving these settings.
            MonitorContextManager(null);
            CurrentPath = null;
        }

        /// <summary>
        /// Saves the application preferences to an XML file.
        /// </summary>
        /// <param name="path">The full path to the XML file where the preferences will be stored.</param>
        /// <param name="apps">The <see cref="AppSettings"/> object to be serialized.</param>
        /// <param name="myConfigManager">The configuration manager that helps us convert the information needed for the Sources and Meters.</param>
        private static void SaveAppSettings(string path, AppSettings apps, ConfigurationManager myConfigManager)
        {
            // A blank path writes nothing.
            if (!string.IsNullOrWhiteSpace(path))
            {
                // As the inits containt CalIO types that do not to be serialized in the Preferences, we need to exclude them first...
                var overRide = new XmlAttributeOverrides();
                // One shared XmlAttributes instance with XmlIgnore set makes the serializer skip
                // the SourceInfo, DisplayInfo and MeterDeviceInfo members of the three init types.
                // The overrides apply only to this write.
                var xmlAttributes = new XmlAttributes();
                xmlAttributes.XmlIgnore = true;
                xmlAttributes.XmlElements.Add(new XmlElementAttribute("SourceInfo"));
                xmlAttributes.XmlElements.Add(new XmlElementAttribute("DisplayInfo"));
                xmlAttributes.XmlElements.Add(new XmlElementAttribute("MeterDeviceInfo"));
                overRide.Add(typeof(XML_SourceInit), "SourceInfo", xmlAttributes);
                overRide.Add(typeof(XML_DisplayInit), "DisplayInfo", xmlAttributes);
                overRide.Add(typeof(XML_MeterInit), "MeterDeviceInfo", xmlAttributes);

                CalXML_Writer.WriteXMLString(path, apps, false, overRide);
            }
        }
    }
}
