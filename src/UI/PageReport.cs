using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Acts on the app context's report requests: the shown page is drawn to an image and printed, or saved as a
    // one-page PDF (the image embedded as JPEG).
    public static class PageReport
    {
        public static void Run(Control page, ReportRequestType type, string filePath)
        {
            using (Bitmap image = Render(page))
            {
                if (type == ReportRequestType.SaveToPDF)
                {
                    string path = string.IsNullOrEmpty(filePath) ? AskPdfPath() : filePath;
                    if (path == null)
                    {
                        return;
                    }
                    if (Directory.Exists(path))
                    {
                        path = Path.Combine(path, "Report.pdf");
                    }
                    WritePdf(image, path);
                }
                else
                {
                    Print(image);
                }
            }
        }

        public static Bitmap Render(Control page)
        {
            var bitmap = new Bitmap(Math.Max(1, page.Width), Math.Max(1, page.Height));
            page.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
            return bitmap;
        }

        private static void Print(Image image)
        {
            using (var document = new PrintDocument())
            using (var dialog = new PrintDialog { Document = document })
            {
                document.PrintPage += (s, e) =>
                {
                    Rectangle area = e.MarginBounds;
                    double scale = Math.Min(area.Width / (double)image.Width, area.Height / (double)image.Height);
                    e.Graphics.DrawImage(image, area.Left, area.Top, (float)(image.Width * scale), (float)(image.Height * scale));
                };
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                if (document.PrinterSettings.PrintToFile || PrinterSettings.InstalledPrinters.Count == 0)
                {
                    // Printed to a file, or no printer is installed (Mono then prints nothing, not even to a file): a PDF of the page.
                    string path = document.PrinterSettings.PrintToFile && !string.IsNullOrEmpty(document.PrinterSettings.PrintFileName)
                        ? document.PrinterSettings.PrintFileName : AskPdfPath();
                    if (path != null)
                    {
                        WritePdf(image, path);
                    }
                    return;
                }
                document.Print();
            }
        }

        private static string AskPdfPath()
        {
            using (var dialog = new SaveFileDialog { Filter = "PDF|*.pdf", FileName = "Report.pdf" })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        // A PDF of one page the size of the image (72 dpi), the image drawn over the whole page.
        public static void WritePdf(Image image, string path)
        {
            byte[] jpeg;
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Jpeg);
                jpeg = ms.ToArray();
            }
            int w = image.Width, h = image.Height;
            string content = string.Format("q {0} 0 0 {1} 0 0 cm /Im0 Do Q", w, h);
            var offsets = new List<long>();
            using (var file = new FileStream(path, FileMode.Create))
            {
                Action<string> write = text => { byte[] b = Encoding.ASCII.GetBytes(text); file.Write(b, 0, b.Length); };
                write("%PDF-1.4\n");
                Action<int, string> obj = (n, body) => { offsets.Add(file.Position); write(n + " 0 obj\n" + body + "\nendobj\n"); };
                obj(1, "<< /Type /Catalog /Pages 2 0 R >>");
                obj(2, "<< /Type /Pages /Kids [3 0 R] /Count 1 >>");
                obj(3, string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /XObject << /Im0 4 0 R >> >> /Contents 5 0 R >>", w, h));
                offsets.Add(file.Position);
                write(string.Format("4 0 obj\n<< /Type /XObject /Subtype /Image /Width {0} /Height {1} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {2} >>\nstream\n", w, h, jpeg.Length));
                file.Write(jpeg, 0, jpeg.Length);
                write("\nendstream\nendobj\n");
                obj(5, string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", content.Length, content));
                long xref = file.Position;
                var table = new StringBuilder("xref\n0 6\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                {
                    table.AppendFormat("{0:D10} 00000 n \n", offset);
                }
                table.AppendFormat("trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n{0}\n%%EOF\n", xref);
                write(table.ToString());
            }
        }
    }
}
