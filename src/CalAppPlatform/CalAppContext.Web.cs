using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CalAppPlatform
{
    // Usage counters (kept in the data folder) and the web calls: telemetry and binary upload, to the endpoint addresses set
    // in the loader configuration ("TelemetryEndpoint", "UploadEndpoint").
    public partial class CalAppContext
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly object counterSync = new object();

        private string CountersPath { get { return Path.Combine(ConfigManager.UsersFileInfo.DataFolder, "Counters.txt"); } }

        // Adds one to the named counter; returns the new count.
        public int CounterIncrement(string counterName)
        {
            if (string.IsNullOrWhiteSpace(counterName))
                throw new ArgumentException("A counter needs a name.", nameof(counterName));
            lock (counterSync)
            {
                var counters = ReadCounters();
                int count;
                counters.TryGetValue(counterName, out count);
                counters[counterName] = ++count;
                File.WriteAllLines(CountersPath, counters.Select(p => p.Key + "=" + p.Value.ToString(CultureInfo.InvariantCulture)));
                return count;
            }
        }

        private Dictionary<string, int> ReadCounters()
        {
            var counters = new Dictionary<string, int>();
            if (!File.Exists(CountersPath))
                return counters;
            foreach (var line in File.ReadAllLines(CountersPath))
            {
                int eq = line.LastIndexOf('=');
                int value;
                if (eq > 0 && int.TryParse(line.Substring(eq + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    counters[line.Substring(0, eq)] = value;
            }
            return counters;
        }

        // Posts a JSON document to the telemetry endpoint: the given JSON file (a relative name is looked up in the custom
        // reports folder, where EXPORT_JSON writes) or the JSON text itself. Returns whether the endpoint accepted it.
        public bool SendTelemetryJSON(string jsonFileOrText)
        {
            var endpoint = GetEndpoint("TelemetryEndpoint");
            if (endpoint == null || string.IsNullOrWhiteSpace(jsonFileOrText))
                return false;
            string eventName = "json", json = jsonFileOrText;
            var path = ConfigManager.ExpandEnvironmentVariables(jsonFileOrText.Trim());
            if (path.IndexOfAny(Path.GetInvalidPathChars()) < 0)
            {
                if (!Path.IsPathRooted(path))
                    path = Path.Combine(ConfigManager.UsersFileInfo.CustReportsDirPath, path);
                if (File.Exists(path))
                {
                    json = File.ReadAllText(path);
                    eventName = Path.GetFileNameWithoutExtension(path);
                }
            }
            try
            {
                Newtonsoft.Json.Linq.JToken.Parse(json);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                AppLogger.LogMessage(LoggingCategory.Warning, "Telemetry not sent: not a JSON file or text (" + ex.Message + ")");
                return false;
            }
            var uri = endpoint + (endpoint.Contains("?") ? "&" : "?") + "event=" + Uri.EscapeDataString(eventName);
            return Post(uri, new StringContent(json, Encoding.UTF8, "application/json"), "telemetry " + eventName);
        }

        // Uploads a file (by default the session's calibration file) to the upload endpoint, under destinationName.
        public bool UploadBinaryToEndpoint(string destinationName, string filePath)
        {
            var endpoint = GetEndpoint("UploadEndpoint");
            if (endpoint == null)
                return false;
            if (!File.Exists(filePath))
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("ERROR_FILE_NOT_FOUND") + " " + filePath, Localizer.LOC("ERROR"), MessageBoxIcon.Error);
                return false;
            }
            var content = new ByteArrayContent(File.ReadAllBytes(filePath));
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            content.Headers.Add("X-File-Name", Path.GetFileName(filePath));
            var ok = Post(endpoint.TrimEnd('/') + "/" + Uri.EscapeDataString(destinationName), content, "upload of " + filePath);
            if (!ok)
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("FILE_NOT_WRITTEN").Replace("{0}", destinationName), Localizer.LOC("ERROR"), MessageBoxIcon.Error);
            return ok;
        }

        private string GetEndpoint(string name)
        {
            string endpoint;
            if (ConfigManager.LoaderFileInfo.AllXmlNodes.TryGetValue(name, out endpoint) && !string.IsNullOrWhiteSpace(endpoint))
                return endpoint.Trim();
            AppLogger.LogMessage(LoggingCategory.Warning, "No " + name + " is configured; nothing sent.");
            return null;
        }

        // Runs the request on a pool thread (never on the UI thread's context) and waits for it.
        private static bool Post(string uri, HttpContent content, string what)
        {
            try
            {
                using (var response = Task.Run(() => http.PostAsync(uri, content)).GetAwaiter().GetResult())
                {
                    AppLogger.LogMessage(response.IsSuccessStatusCode ? LoggingCategory.Information : LoggingCategory.Warning,
                        string.Format("{0} to {1}: {2}", what, uri, (int)response.StatusCode));
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                AppLogger.LogMessage(LoggingCategory.Warning, string.Format("{0} to {1} failed: {2}", what, uri, ex.Message));
                return false;
            }
        }
    }
}
