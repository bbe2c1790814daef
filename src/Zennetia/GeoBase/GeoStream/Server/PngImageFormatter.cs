using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Zennetia.GeoBase.GeoStream.Server
{
    public class PngImageFormatter : IImageFormatter
    {
        public void SaveIntoStream(Image image, Stream stream)
        {
            image.Save(stream, ImageFormat.Png);
        }
    }
}
