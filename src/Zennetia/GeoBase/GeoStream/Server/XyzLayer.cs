using System.Xml.Serialization;
using App.Geocoding;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Stores a custom XYZ layer configuration.
    /// </summary>
    [XmlRoot("XYZLayer")]
    [JSONSerializable]
    public class XyzLayer : TiledLayer
    {
        [XmlAttribute]
        public override string Type { get { return "XYZ"; } }

        internal override TileRequest2 GetLayerRequest(System.Drawing.Point tileIndex, int zoom, StitchParams stitcherParams)
        {
            return new XyzTileRequest(tileIndex, zoom, stitcherParams);
        }
    }
}
