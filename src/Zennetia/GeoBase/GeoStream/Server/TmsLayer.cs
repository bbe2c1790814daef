using System.Xml.Serialization;
using App.Geocoding;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Stores a custom TMS layer configuration.
    /// </summary>
    [XmlRoot("TMSLayer")]
    [JSONSerializable]
    public class TmsLayer : TiledLayer
    {
        /// <summary>
        /// Gets the type of the layer.
        /// </summary>
        [XmlAttribute]
        public override string Type { get { return "TMS"; } }

        /// <summary>
        /// TMS layers request tiles by x, y and zoom, using the tile index as given.
        /// </summary>
        internal override TileRequest2 GetLayerRequest(System.Drawing.Point tileIndex, int zoom, StitchParams stitcherParams)
        {
            return new XyzTileRequest(tileIndex, zoom, stitcherParams);
        }
    }
}
