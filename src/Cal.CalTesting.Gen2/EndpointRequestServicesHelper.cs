using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CalAppPlatform;
using Newtonsoft.Json.Linq;

namespace Cal.CalTesting.Gen2
{
    // Calls of the web services the workflows use that are not telemetry or uploads: the link shortener (WORKFLOW.REQUEST_SHORT_LINK).
    public static class EndpointRequestServicesHelper
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        // Address of the short-link service: the running program's loader setting "ShortLinkEndpoint".
        public static string ShortLinkEndpoint
        {
            get
            {
                string endpoint;
                return Bootstrapper.Instance.ConfigManager.LoaderFileInfo.AllXmlNodes.TryGetValue("ShortLinkEndpoint", out endpoint) ? endpoint : null;
            }
        }

        // Posts {"longUrl": longLink} to the short-link service; on success shortLink is the "shortUrl" it answered.
        public static bool RequestShortLink(string longLink, ref string shortLink)
        {
            string endpoint = ShortLinkEndpoint;
            if (string.IsNullOrWhiteSpace(endpoint) || string.IsNullOrWhiteSpace(longLink))
            {
                Trace.TraceWarning("Short link not requested: " + (string.IsNullOrWhiteSpace(endpoint) ? "no ShortLinkEndpoint is configured." : "no link given."));
                return false;
            }
            try
            {
                var body = new JObject { ["longUrl"] = longLink }.ToString();
                var content = new StringContent(body, Encoding.UTF8, "application/json");
                // On a pool thread, so that a caller on the UI thread's context cannot deadlock.
                using (HttpResponseMessage response = Task.Run(() => http.PostAsync(endpoint.Trim(), content)).GetAwaiter().GetResult())
                {
                    string answer = Task.Run(() => response.Content.ReadAsStringAsync()).GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        Trace.TraceWarning(string.Format("Short link service {0} answered {1}.", endpoint, (int)response.StatusCode));
                        return false;
                    }
                    string result = (string)JObject.Parse(answer)["shortUrl"];
                    if (string.IsNullOrWhiteSpace(result))
                        return false;
                    shortLink = result;
                    return true;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is Newtonsoft.Json.JsonException)
            {
                Trace.TraceWarning(string.Format("Short link request to {0} failed: {1}", endpoint, ex.Message));
                return false;
            }
        }
    }
}
