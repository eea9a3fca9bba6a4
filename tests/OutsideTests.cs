using System;
using System.Drawing;
using System.Linq;
using System.Net;
using Cal.CalIO;
using Cal.CalTesting.Gen2;
using CalMAN.Stubs;
using CalMAN_Workflow;
using Xunit;

namespace CalMAN.Tests
{
    public class OutsideTests
    {
        [Fact]
        public void ShortLinkRequestReachesTheEndpointAndComesBackShort()
        {
            using (var server = new EndpointStandInServer())
            {
                const string longLink = "https://example.invalid/reports/2026/display?id=1234&session=abcdef";
                string shortLink = "";
                EndpointRequestServicesHelper.ShortLinkEndpoint = null;
                Assert.False(EndpointRequestServicesHelper.RequestShortLink(longLink, ref shortLink));
                Assert.Equal("", shortLink);

                EndpointRequestServicesHelper.ShortLinkEndpoint = server.Url + "shortlink";
                Assert.True(EndpointRequestServicesHelper.RequestShortLink(longLink, ref shortLink));
                Assert.Equal(server.Url + "s/" + EndpointStandInServer.ShortCode(longLink), shortLink);
                Assert.True(shortLink.Length < longLink.Length);

                // The short link leads back to the long one.
                var request = (HttpWebRequest)WebRequest.Create(shortLink);
                request.AllowAutoRedirect = false;
                using (var response = (HttpWebResponse)request.GetResponse())
                    Assert.Equal(longLink, response.Headers["Location"]);

                EndpointRequestServicesHelper.ShortLinkEndpoint = server.Url + "nothing-here";
                shortLink = "";
                Assert.False(EndpointRequestServicesHelper.RequestShortLink(longLink, ref shortLink));
                Assert.Equal("", shortLink);
            }
        }

        [Fact]
        public void QRCodeSizeFollowsPixelsPerModule()
        {
            using (var small = (Bitmap)CalmanQRCodeGenerator.GenerateQRCodeImage("CalMAN QR", 2, null, 0, 0))
            using (var large = (Bitmap)CalmanQRCodeGenerator.GenerateQRCodeImage("CalMAN QR", 5, null, 0, 0))
            {
                Assert.Equal(small.Width, small.Height);
                Assert.Equal(small.Width * 5 / 2, large.Width);
                // Version 1 (21 modules) plus a quiet zone of 4 modules each side.
                Assert.Equal((21 + 8) * 5, large.Width);
                // Quiet zone white, the finder pattern's corner black.
                Assert.Equal(Color.White.ToArgb(), large.GetPixel(2, 2).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), large.GetPixel(4 * 5 + 1, 4 * 5 + 1).ToArgb());
            }
        }

        [Fact]
        public void ECDIS_FileHoldsGamutGammaAndLuminance()
        {
            var gamut = new CalGamut("Rec709", false, false, null, true);
            string file = ECDIS_Export.GetECDIS_File(gamut, new PowerGammaFormula(2.4), 0.5, 120.0);
            string[] lines = file.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Contains("Red 0.6400 0.3300", lines);
            Assert.Contains("Green 0.3000 0.6000", lines);
            Assert.Contains("Blue 0.1500 0.0600", lines);
            Assert.Contains("White 0.3127 0.3290", lines);
            Assert.Contains("Gamma StdGamma 2.4", lines);

            Func<string, double[]> row = rgb => lines.First(l => l.StartsWith(rgb + " ")).Split(' ').Skip(3).Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            double[] white = row("255 255 255");
            Assert.Equal(new[] { 0.3127, 0.3290, 120.0 }, white);
            Assert.Equal(0.5, row("0 0 0")[2], 4);
            Assert.Equal(0.5 + 119.5 * Math.Pow(128 / 255.0, 2.4), row("128 128 128")[2], 3);
            // Red at full drive: its luminance share of white (0.2126) above black.
            Assert.Equal(0.5 + 119.5 * 0.2126, row("255 0 0")[2], 1);
            Assert.Equal(9 * 9 * 9, lines.Count(l => char.IsDigit(l[0])));
        }
    }
}
