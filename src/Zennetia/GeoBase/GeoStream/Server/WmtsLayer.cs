using System.Xml.Serialization;
using App.Geocoding;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Stores a custom WMTS layer configuration.
    /// </summary>
    [XmlRoot("WMTSLayer")]
    [JSONSerializable]
    public class WmtsLayer : TiledLayer
    {
        [XmlAttribute]
        public override string Type { get { return "WMTS"; } }

        internal override TileRequest2 GetLayerRequest(System.Drawing.Point tileIndex, int zoom, StitchParams stitcherParams)
        {
            return new WmtsTileRequest(tileIndex, zoom, stitcherParams);
        }
    }
}
