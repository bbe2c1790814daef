using System.Drawing;
using System.IO;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Encodes a raster tile for a tile cache.
    /// </summary>
    public interface IImageFormatter
    {
        void SaveIntoStream(Image image, Stream stream);
    }
}
