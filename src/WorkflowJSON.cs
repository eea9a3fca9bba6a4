/*
 * Writes the current workflow and calibration session to an indented JSON file. ExportToJSON
 * configures a Newtonsoft serializer, wraps the context in a WorkflowJSON and serializes it. Each
 * public property reads the context when the serializer visits it, so the file reflects state at
 * export time.
 */
namespace CalMAN_Workflow
{
    using CalAppPlatform;
    using Cal.CalIO;
    using Cal.CalDB;
    using Newtonsoft.Json;
    using System.Collections.ObjectModel;
    using System.IO;
    using Newtonsoft.Json.Serialization;

    public class WorkflowJSON
    {
        protected CalAppContext Context;

        /// <summary>
        /// Writes the current workflow context as JSON to the given path
        /// </summary>
        public static void ExportToJSON(CalAppContext context, string path)
        {
            // Enum values are written by name rather than number.
            JsonSerializer serializer = new JsonSerializer();
            ((Collection<JsonConverter>)serializer.Converters).Add((JsonConverter)new Newtonsoft.Json.Converters.StringEnumConverter());
            // Uses default options, so dictionaries stay JSON objects here.
            serializer.ContractResolver = new CalManContractResolver();
            // Properties that refer back to an object already on the current serialization path
            // are skipped instead of raising a self-referencing loop error.
            serializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            // Null properties are left out entirely rather than written as null.
            serializer.NullValueHandling = NullValueHandling.Ignore;
            WorkflowJSON json = new WorkflowJSON(context);
            // Creates or overwrites the file at path. Nothing here catches I/O failures, so they
            // reach the caller.
            using (StreamWriter streamWriter = new StreamWriter(path))
            {
                JsonTextWriter jsonTextWriter = new JsonTextWriter((TextWriter)streamWriter);
                jsonTextWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                // Disposing the JSON writer flushes and closes the stream writer too; the outer
                // using then disposes it again, which is harmless.
                using (JsonWriter writer = (JsonWriter)jsonTextWriter)
                    serializer.Serialize(writer, json);
            }
        }

        /// <summary>
        /// Protected, so instances come only from ExportToJSON or derived classes.
        /// </summary>
        protected WorkflowJSON(CalAppContext context)
        {
            this.Context = context;
        }

        public Workflow Workflow
        {
            get
            {
                return this.Context.CurrentWorkflow;
            }
        }

        public IIdentity Identity
        {
            get
            {
                return this.Context.ActiveCalibrationSession.Identity;
            }
        }

        public ICalibrator Calibrator
        {
            get
            {
                return this.Context.ActiveCalibrationSession.Calibrator;
            }
        }

        public IClient Client
        {
            get
            {
                return this.Context.ActiveCalibrationSession.Client;
            }
        }

        public IClientLocation Location
        {
            get
            {
                return this.Context.ActiveCalibrationSession.Location;
            }
        }

        public IWorkstation Workstation
        {
            get
            {
                return this.Context.ActiveCalibrationSession.Workstation;
            }
        }

        public IDisplays Display
        {
            get
            {
                return this.Context.ActiveCalibrationSession.Display;
            }
        }

        public TemporaryCalibration CalibrationSessionInfo
        {
            get
            {
                return this.Context.ActiveCalibrationSession;
            }
        }

        public IUI_OptionsSource UI_Options
        {
            get
            {
                return Context.CurrentAppSettings.UI_Preferences.UI_OptionsSource;
            }
        }

        public WorkflowUserFields UserFields
        {
            get
            {
                return Context.CurrentWorkflow.UserFieldSource;
            }
        }
    }
}
