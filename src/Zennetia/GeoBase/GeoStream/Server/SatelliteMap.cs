using System.Drawing;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A map whose image is satellite imagery: its super tile is kept as one image.
    /// </summary>
    public class SatelliteMap : Map
    {
        public SatelliteMap(Size size, int displayScale)
            : base(size, null, displayScale)
        {
        }
    }
}
