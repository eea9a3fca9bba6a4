// Stand-in for the web endpoints (an outside service): the link shortener, telemetry and binary upload, on
// http://127.0.0.1:<port>/ for tries and tests. Point the settings at it: ShortLinkEndpoint = Url + "shortlink",
// TelemetryEndpoint = Url + "telemetry", UploadEndpoint = Url + "upload".
//   POST /shortlink {"longUrl": u}  -> {"shortUrl": Url + "s/" + the first 10 characters of u's SHA-256 (base 32)}
//   GET  /s/<code>                  -> 302 to the long URL it was made from
//   POST /telemetry?event=..., POST /upload/<name> -> kept in Received, answered "OK"
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace CalMAN.Stubs
{
    public class EndpointStandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> links = new Dictionary<string, string>();
        private readonly List<ReceivedRequest> received = new List<ReceivedRequest>();
        private readonly Thread thread;

        // Listens on port (0: any free port).
        public EndpointStandInServer(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "EndpointStandInServer" };
            thread.Start();
        }

        public string Url { get; private set; }

        // What the telemetry and upload endpoints have received, oldest first.
        public ReceivedRequest[] Received
        {
            get { lock (received) return received.ToArray(); }
        }

        // The short code of a long URL: 10 base-32 characters of its SHA-256.
        public static string ShortCode(string longUrl)
        {
            const string alphabet = "abcdefghijkmnpqrstuvwxyz23456789";
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(longUrl));
                return new string(hash.Take(10).Select(b => alphabet[b % 32]).ToArray());
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Reply(context.Response, 500, "text/plain", ex.Message);
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.Trim('/');
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            if (request.HttpMethod == "POST" && path == "shortlink")
            {
                string longUrl = (string)JObject.Parse(Encoding.UTF8.GetString(body))["longUrl"];
                if (string.IsNullOrWhiteSpace(longUrl))
                {
                    Reply(context.Response, 400, "text/plain", "longUrl missing");
                    return;
                }
                string code = ShortCode(longUrl);
                lock (links)
                    links[code] = longUrl;
                Reply(context.Response, 200, "application/json", new JObject { ["shortUrl"] = Url + "s/" + code }.ToString());
            }
            else if (request.HttpMethod == "GET" && path.StartsWith("s/"))
            {
                string longUrl;
                lock (links)
                    links.TryGetValue(path.Substring(2), out longUrl);
                if (longUrl == null)
                {
                    Reply(context.Response, 404, "text/plain", "unknown link");
                    return;
                }
                context.Response.Redirect(longUrl);
                context.Response.Close();
            }
            else if (request.HttpMethod == "POST" && (path == "telemetry" || path.StartsWith("upload/")))
            {
                lock (received)
                {
                    received.Add(new ReceivedRequest
                    {
                        Path = "/" + path,
                        Query = request.Url.Query,
                        ContentType = request.ContentType,
                        FileName = request.Headers["X-File-Name"],
                        Body = body
                    });
                }
                Reply(context.Response, 200, "text/plain", "OK");
            }
            else
            {
                Reply(context.Response, 404, "text/plain", "no such endpoint");
            }
        }

        private static void Reply(HttpListenerResponse response, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
                listener.Close();
            }
        }
    }

    // One request a telemetry or upload endpoint of the stand-in received.
    public class ReceivedRequest
    {
        public string Path { get; set; }
        public string Query { get; set; }
        public string ContentType { get; set; }
        public string FileName { get; set; }
        public byte[] Body { get; set; }

        public string BodyText
        {
            get { return Encoding.UTF8.GetString(Body); }
        }
    }
}
