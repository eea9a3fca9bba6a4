using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Cal.CalIO;
using CalAppPlatform;
using CalMAN.Stubs;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    // The outside pieces reached the way the program reaches them: workflow actions on an application context whose
    // loader settings point the web endpoints at the stand-in server on 127.0.0.1.
    public class OutsideTests : IDisposable
    {
        readonly HeadlessUI ui = new HeadlessUI();
        readonly string folder = Path.Combine(Path.GetTempPath(), "CalMAN_OutsideTests_" + Guid.NewGuid().ToString("N"));
        readonly EndpointStandInServer server = new EndpointStandInServer();
        readonly CalAppContext app;

        public OutsideTests()
        {
            string program = Path.Combine(folder, "program");
            Directory.CreateDirectory(Path.Combine(program, "Config"));
            File.WriteAllText(Path.Combine(program, "Config", "Loader.xml"), "<Loader><ShortLinkEndpoint>" + server.Url + "shortlink</ShortLinkEndpoint>"
                + "<TelemetryEndpoint>" + server.Url + "telemetry</TelemetryEndpoint></Loader>");
            app = new CalAppContext(new Bootstrapper(new ConfigurationManager(Path.Combine(folder, "data"), program)), new ContextManager(), new LicenseServerStandIn());
            app.NewWorkflow();
        }

        public void Dispose()
        {
            server.Dispose();
            try { Directory.Delete(folder, true); } catch (IOException) { }
            ui.Dispose();
        }

        void Run(string action)
        {
            using (var done = new ManualResetEvent(false))
            {
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction(action, new AppActionContainer(), app, app.CurrentIOContext, o => done.Set()));
                Assert.True(done.WaitOne(30000), action);
            }
        }

        [Fact]
        public void ShortLinkAndTelemetryReachTheEndpointStandIn()
        {
            const string longLink = "https://example.invalid/reports/2026/display?id=1234&session=abcdef";
            var field = new StringUserField("ReportLink");
            app.CurrentWorkflow.UserFieldSource.UserFields.Add(field);
            Run("WORKFLOW.REQUEST_SHORT_LINK(" + longLink + ", ReportLink)");
            SpinWait.SpinUntil(() => !string.IsNullOrEmpty(field.Value), 30000);
            Assert.Equal(server.Url + "s/" + EndpointStandInServer.ShortCode(longLink), field.Value);

            string json = "{\"display\":\"SD0001\",\"dE\":[0.4,1.2]}";
            File.WriteAllText(Path.Combine(app.ConfigManager.UsersFileInfo.CustReportsDirPath, "run.json"), json);
            Run("WORKFLOW.SEND_TELEMETRY(run.json)");
            Run("WORKFLOW.SEND_TELEMETRY(no such file.json)");
            ReceivedRequest sent = Assert.Single(server.Received);
            Assert.Equal("/telemetry", sent.Path);
            Assert.Equal("?event=run", sent.Query);
            Assert.Equal(json, sent.BodyText);
        }

        [Fact]
        public void QRCodeLandsInWorkflowImagesSizedByPixelsPerModule()
        {
            int Width(System.Collections.Generic.IEnumerable<WorkflowImage> images)
            {
                WorkflowImage image = images.Single(i => i.Name == "Report QR");
                using (var bitmap = new Bitmap(new MemoryStream(image.CurrentImageData)))
                {
                    Assert.Equal(bitmap.Width, bitmap.Height);
                    Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(bitmap.Width / 29 * 4, bitmap.Width / 29 * 4).ToArgb());
                    return bitmap.Width;
                }
            }

            Run("WORKFLOW.GENERATE_QR_CODE(CalMAN QR, 3, Report QR)");
            // Version 1 (21 modules) and a quiet zone of 4 modules each side.
            Assert.Equal(29 * 3, Width(app.CurrentWorkflow.WorkflowImages));
            Run("WORKFLOW.GENERATE_QR_CODE(CalMAN QR, 5, Report QR)");
            Assert.Equal(29 * 5, Width(app.CurrentWorkflow.WorkflowImages));
            Assert.Equal(29 * 5, Width(app.CurrentReport.WorkflowImages));
            Run("WORKFLOW.GENERATE_QR_CODE(CalMAN QR, 0, Report QR)");
            Assert.Equal(29 * 5, Width(app.CurrentWorkflow.WorkflowImages));
        }

        [Fact]
        public void ECDIS_FileHoldsTheContextsGamutAndGamma()
        {
            IOptions options = app.CurrentIOContext.Options;
            options.GamutCoordinates = new CalGamut("P3_D65", false, false, null, false);
            options.GammaFormula = GammaFormulas.StdGamma;
            options.Gamma = 2.4;
            string file = ECDIS_Export.GetECDIS_File(options.GamutCoordinates, options.GammaController, 0.5, 120.0);
            string[] lines = file.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Contains("Red 0.6800 0.3200", lines);
            Assert.Contains("Green 0.2650 0.6900", lines);
            Assert.Contains("Blue 0.1500 0.0600", lines);
            Assert.Contains("White 0.3127 0.3290", lines);
            Assert.Contains("Gamma StdGamma 2.4", lines);
            Func<string, double[]> row = rgb => lines.First(l => l.StartsWith(rgb + " ")).Split(' ').Skip(3).Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(new[] { 0.3127, 0.3290, 120.0 }, row("255 255 255"));
            Assert.Equal(0.5, row("0 0 0")[2], 4);
            Assert.Equal(0.5 + 119.5 * Math.Pow(128 / 255.0, 2.4), row("128 128 128")[2], 3);
            Assert.Equal(9 * 9 * 9, lines.Count(l => char.IsDigit(l[0])));
        }
    }
}
