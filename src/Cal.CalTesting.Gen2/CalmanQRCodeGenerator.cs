using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using QRCoder;

namespace Cal.CalTesting.Gen2
{
    // Makes QR code images (WORKFLOW.GENERATE_QR_CODE) with the QRCoder package, optionally with a logo in the middle.
    public static class CalmanQRCodeGenerator
    {
        // An image of text as a QR code, each module pixelsPerModule pixels square (quiet zone of 4 modules included).
        // A logo, when given, is drawn in the centre logoWidth pixels wide on a white border of logoBorderWidth pixels;
        // the code then uses the highest error correction so that it still reads.
        public static Image GenerateQRCodeImage(string text, int pixelsPerModule, Bitmap logo, int logoWidth, int logoBorderWidth)
        {
            if (string.IsNullOrEmpty(text))
                throw new ArgumentException("A QR code needs text.", nameof(text));
            if (pixelsPerModule < 1)
                throw new ArgumentOutOfRangeException(nameof(pixelsPerModule));

            var level = logo != null ? QRCodeGenerator.ECCLevel.H : QRCodeGenerator.ECCLevel.M;
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(text, level))
            using (var code = new QRCode(data))
            {
                Bitmap image = code.GetGraphic(pixelsPerModule, Color.Black, Color.White, true);
                if (logo != null && logoWidth > 0)
                    DrawLogo(image, logo, logoWidth, Math.Max(0, logoBorderWidth));
                return image;
            }
        }

        private static void DrawLogo(Bitmap image, Bitmap logo, int logoWidth, int border)
        {
            // No more than a fifth of the code's area may be covered, or it stops reading.
            int maxWidth = (int)(image.Width * Math.Sqrt(0.2)) - 2 * border;
            int width = Math.Max(1, Math.Min(logoWidth, maxWidth));
            int height = Math.Max(1, (int)Math.Round(width * (double)logo.Height / logo.Width));
            int x = (image.Width - width) / 2;
            int y = (image.Height - height) / 2;
            using (Graphics g = Graphics.FromImage(image))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                if (border > 0)
                    g.FillRectangle(Brushes.White, x - border, y - border, width + 2 * border, height + 2 * border);
                g.DrawImage(logo, new Rectangle(x, y, width, height));
            }
        }
    }
}
