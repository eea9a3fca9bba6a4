/*
 * Shapes report state for JSON serialization. ReportsJSON's constructor takes a fixed snapshot of
 * version strings, paths, the license ID and two user fields. Its other public properties read the
 * application context on each access, so the serializer sees the state at serialization time.
 * CalData_Title pairs each report's data with its title, and CalManContractResolver can make
 * dictionary types serialize as JSON arrays.
 */
namespace CalMAN_Workflow
{
    using CalAppPlatform;
    using Cal.CalIO;
    using Cal.CalDB;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Class to handle Json serialization for Reports.
    /// </summary>
    public class ReportsJSON
    {
        /// <summary>
        /// Source for every live getter below. It must stay set because none of those getters
        /// caches a value.
        /// </summary>
        protected CalAppContext Context;
        private CalData_Title[] _CalData_With_Title;

        /// <summary>
        /// AppContext must supply a current workflow, a current report and license data, since each
        /// is dereferenced here without a null check.
        /// </summary>
        public ReportsJSON(CalAppContext AppContext, IEnumerable<ReportSource> ReportSources)
        {
            this.Context = AppContext;
            // The sources are enumerated once, into an array, so CalData returns the same array on
            // every read.
            this._CalData_With_Title = ReportSources.Select(v => new CalData_Title(v.ReportData.Data, v.TitleProp.Title)).ToArray();
            this.calman_uiversion = AppContext.UIVersion.ToString();
            this.calman_ioversion = AppContext.IOVersion.ToString();
            this.calman_dllversion = AppContext.DLLVersion;
            this.currentworkflow_version = AppContext.CurrentWorkflow.WorkflowVersion;
            this.currentreport_version = AppContext.CurrentReport.WorkflowVersion;
            this.currentworkflow_path = AppContext.CurrentWorkflow.OriginalWorkflowBaseFullPath;
            this.currentreport_path = AppContext.CurrentReport.OriginalWorkflowBaseFullPath;
            this.lid = AppContext.LicensedFeatures.LW.LicenseID.ToString();
            // FirstOrDefault with ?. yields null instead of throwing when the key is absent. The
            // null is replaced below.
            this.calibration_session_guid = AppContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault(v => v.Key == "Calibration_Session_Guid")?.Value;
            this.employee_id = AppContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault(v => v.Key == "Employee_ID")?.Value;

            // Only the two paths, the license ID, the session GUID and the employee ID are
            // normalized, so those five leave the constructor as strings.
            if (currentworkflow_path == null)
            {
                this.currentworkflow_path = string.Empty;
            }
            if (currentreport_path == null)
            {
                this.currentreport_path = string.Empty;
            }
            if (lid == null)
            {
                this.lid = string.Empty;
            }
            if (calibration_session_guid == null)
            {
                this.calibration_session_guid = string.Empty;
            }
            if (employee_id == null)
            {
                this.employee_id = string.Empty;
            }
        }

        public string calman_uiversion { get; set; }
        public string calman_ioversion { get; set; }
        public string calman_dllversion { get; set; }
        public string currentworkflow_version { get; set; }
        public string currentreport_version { get; set; }
        public string currentworkflow_path { get; set; }
        public string currentreport_path { get; set; }
        public string lid { get; set; }
        public string calibration_session_guid { get; set; }
        public string employee_id { get; set; }

        /// <summary>
        /// Read live on each access, so a null CurrentWorkflow makes serialization of this property
        /// fail instead of producing a null field.
        /// </summary>
        public ICalDataSourceProvider UserFields
        {
            get
            {
                return Context.CurrentWorkflow.UserFieldSource;
            }
        }

        public ICalDataSourceProvider ConnectedHardware
        {
            get
            {
                return Context.TheContextManager;
            }
        }

        public ICalDataSourceProvider MeterData
        {
            get
            {
                return Context.CurrentIOContext.MeterResponse;
            }
        }

        public ICalDataSourceProvider SourceData
        {
            get
            {
                return Context.CurrentIOContext.SourceResponse;
            }
        }

        public ICalDataSourceProvider DisplayData
        {
            get
            {
                return Context.CurrentIOContext.DisplayResponse;
            }
        }

        public IOptions Options
        {
            get
            {
                return Context.CurrentWorkflow.ColorspaceOptions;
            }
        }

        public IUI_OptionsSource ApplicationPreferences
        {
            get
            {
                return Context.CurrentAppSettings.UI_Preferences.UI_OptionsSource;
            }
        }

        /// <summary>
        /// This getter and the ones below dereference ActiveCalibrationSession, so serializing
        /// without an active session fails.
        /// </summary>
        public IIdentity Company
        {
            get
            {
                return Context.ActiveCalibrationSession.Identity;
            }
        }

        public ICalibrator Calibrator
        {
            get
            {
                return Context.ActiveCalibrationSession.Calibrator;
            }
        }

        public IClient Customer
        {
            get
            {
                return Context.ActiveCalibrationSession.Client;
            }
        }

        public IClientLocation DBClientLocation
        {
            get
            {
                return Context.ActiveCalibrationSession.Location;
            }
        }

        public IWorkstation DBWorkstation
        {
            get
            {
                return Context.ActiveCalibrationSession.Workstation;
            }
        }

        public IDisplays DBDisplay
        {
            get
            {
                return Context.ActiveCalibrationSession.Display;
            }
        }

        public TemporaryCalibration CalibrationRecord
        {
            get
            {
                return Context.ActiveCalibrationSession;
            }
        }

        public LicensePermissions Licensing
        {
            get
            {
                return Context.LicensedFeatures.CurrentPermissions;
            }
        }

        public ICalDataSourceProvider Date
        {
            get
            {
                return Context.CurrentWorkflow.ReportsManager.ReportTime;
            }
        }

        /// <summary>
        /// Returns the array built in the constructor, not a fresh projection of the sources.
        /// </summary>
        public CalData_Title[] CalData
        {
            get
            {
                return _CalData_With_Title;
            }
        }

        public CCDPacket CCDPacket
        {
            get
            {
                return Context.CalibratedControlsData.CCDPacket;
            }
        }

    }

    /// <summary>
    /// Helper class for Json serialization
    /// </summary>
    public class CalData_Title
    {
        private string _Title;
        private CalData _CalData;

        /// <summary>
        /// Stores the data and title as given; neither is checked for null.
        /// </summary>
        public CalData_Title(CalData caldata, string title)
        {
            this._Title = title;
            this._CalData = caldata;
        }

        public string Title
        {
            get
            {
                return _Title;
            }
        }

        public CalData CalData
        {
            get
            {
                return _CalData;
            }
        }
    }

    /// <summary>
    /// Helper for Json serialization
    /// </summary>
    public class CalManContractResolver : CalIO_JSONContractResolver
    {
        /// <summary>
        /// Defaults to None, so dictionaries get whatever contract the base resolver creates.
        /// </summary>
        public CalManContractResolver() : base()
        {
            this.options = Options.None;
        }

        /// <summary>
        /// Initializes a new instance with the given dictionary handling options.
        /// </summary>
        /// <param name="options"> Options enum for handling dictionaries </param>
        public CalManContractResolver(Options options) : this()
        {
            // Runs after this() has set None, so the argument wins.
            this.options = options;
        }

        /// <summary>
        /// CreateContract tests with equality, so the array form applies only when options equals
        /// DictionaryAsArray exactly.
        /// </summary>
        [Flags]
        public enum Options
        {
            None = 0,
            DictionaryAsArray = 1
        }

        private Options options;
        protected override Newtonsoft.Json.Serialization.JsonContract CreateContract(Type objectType)
        {
            // specifies that dictionarys should be serialized as an array of KeyValuePairs
            if (options == Options.DictionaryAsArray)
            {
                // A type qualifies when one of its interfaces is a constructed IDictionary<K,V>.
                // For example, Dictionary<string,double> implements IDictionary<string,double>,
                // whose generic definition equals IDictionary<,>. The non-generic IDictionary does
                // not match.
                if (objectType.GetInterfaces().Any(i => i == typeof(IDictionary<,>) || (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))))
                {
                    // An array contract serializes the dictionary as its enumerated KeyValuePair
                    // entries, each with Key and Value, instead of as a JSON object.
                    return this.CreateArrayContract(objectType);
                }
            }

            // All other types, and every type when the option is off, fall back to the base
            // resolver.
            return base.CreateContract(objectType);
        }
    }
}
