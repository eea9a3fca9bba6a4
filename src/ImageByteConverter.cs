using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Turns an image into the PNG bytes a WorkflowImage stores.
    /// </summary>
    public static class ImageByteConverter
    {
        public static byte[] GetBytes(Image image)
        {
            if (image == null)
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
