using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Acts on the app context's report requests: each page (the shown one as shown, others drawn off screen like it)
    // is drawn with its child windows to an image and printed, or saved as a PDF of one page per image (JPEG).
    public static class PageReport
    {
        public static void Run(PageView shown, IEnumerable<DataHistoryReportPageBase> pages, ReportRequestType type, string filePath)
        {
            List<Bitmap> images = pages.Select(p => p == null || p == shown.Page ? Render(shown) : RenderPage(p, shown)).ToList();
            try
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
                    WritePdf(images, path);
                }
                else
                {
                    Print(images);
                }
            }
            finally
            {
                images.ForEach(i => i.Dispose());
            }
        }

        public static Bitmap Render(Control page)
        {
            var bitmap = new Bitmap(Math.Max(1, page.Width), Math.Max(1, page.Height));
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                Draw(page, g, Point.Empty);
            }
            return bitmap;
        }

        // Mono's DrawToBitmap paints a control without its children: each visible child is drawn over it in turn (the
        // bottom of the z-order first), within its parent.
        private static void Draw(Control control, Graphics g, Point at)
        {
            if (control.Width <= 0 || control.Height <= 0) return;
            System.Drawing.Drawing2D.GraphicsState state = g.Save();
            g.IntersectClip(new Rectangle(at, control.Size));
            using (var own = new Bitmap(control.Width, control.Height))
            {
                control.DrawToBitmap(own, new Rectangle(Point.Empty, own.Size));
                g.DrawImage(own, at);
            }
            foreach (Control child in control.Controls.Cast<Control>().Reverse().Where(c => c.Visible))
            {
                Draw(child, g, new Point(at.X + child.Left, at.Y + child.Top));
            }
            g.Restore(state);
        }

        // A page not shown: its child windows loaded and drawn in a page view as the shown one (size, design mode), once
        // its CIE charts have their backgrounds.
        private static Bitmap RenderPage(DataHistoryReportPageBase page, PageView shown)
        {
            page.ParentWorkflow.RestoreQueue.LoadPageNow(page);
            using (var view = new PageView { Size = shown.Size, IsDesignMode = shown.IsDesignMode })
            {
                view.Page = page;
                // A CIE chart makes its background (locus, target gamut) after it is loaded, finishing on this thread: wait for it.
                Task backgrounds = Task.WhenAll(page.ChildWindows.OfType<BaseChartWindow>().Select(w => w.CurrentChartVM).OfType<CIEChartVM>().Select(vm => vm.BackgroundAsync()));
                while (!backgrounds.IsCompleted)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Bitmap image = Render(view);
                view.Page = null;
                return image;
            }
        }

        private static void Print(List<Bitmap> images)
        {
            using (var document = new PrintDocument())
            using (var dialog = new PrintDialog { Document = document })
            {
                int next = 0;
                document.BeginPrint += (s, e) => next = 0;
                document.PrintPage += (s, e) =>
                {
                    Image image = images[next++];
                    e.HasMorePages = next < images.Count;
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
                        WritePdf(images, path);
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

        // A PDF of one page per image, each the size of its image (72 dpi), the image drawn over the whole page.
        public static void WritePdf(IList<Bitmap> images, string path)
        {
            var offsets = new List<long>();
            using (var file = new FileStream(path, FileMode.Create))
            {
                Action<string> write = text => { byte[] b = Encoding.ASCII.GetBytes(text); file.Write(b, 0, b.Length); };
                write("%PDF-1.4\n");
                Action<int, string> obj = (n, body) => { offsets.Add(file.Position); write(n + " 0 obj\n" + body + "\nendobj\n"); };
                obj(1, "<< /Type /Catalog /Pages 2 0 R >>");
                string kids = string.Join(" ", images.Select((im, i) => (3 + 3 * i) + " 0 R"));
                obj(2, string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", kids, images.Count));
                for (int i = 0; i < images.Count; i++)
                {
                    byte[] jpeg;
                    using (var ms = new MemoryStream())
                    {
                        images[i].Save(ms, ImageFormat.Jpeg);
                        jpeg = ms.ToArray();
                    }
                    int w = images[i].Width, h = images[i].Height, n = 3 + 3 * i;
                    string content = string.Format("q {0} 0 0 {1} 0 0 cm /Im0 Do Q", w, h);
                    obj(n, string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /XObject << /Im0 {2} 0 R >> >> /Contents {3} 0 R >>", w, h, n + 1, n + 2));
                    offsets.Add(file.Position);
                    write(string.Format("{0} 0 obj\n<< /Type /XObject /Subtype /Image /Width {1} /Height {2} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {3} >>\nstream\n", n + 1, w, h, jpeg.Length));
                    file.Write(jpeg, 0, jpeg.Length);
                    write("\nendstream\nendobj\n");
                    obj(n + 2, string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", content.Length, content));
                }
                long xref = file.Position;
                var table = new StringBuilder(string.Format("xref\n0 {0}\n0000000000 65535 f \n", offsets.Count + 1));
                foreach (long offset in offsets)
                {
                    table.AppendFormat("{0:D10} 00000 n \n", offset);
                }
                table.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", offsets.Count + 1, xref);
                write(table.ToString());
            }
        }
    }
}
