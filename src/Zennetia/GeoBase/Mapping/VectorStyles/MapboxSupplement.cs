using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Nii.JSON;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    /// <summary>
    /// A supplement for a Mapbox GL style: one tile source (TileJSON) and the layers drawn from it.
    /// </summary>
    [JSONSerializable]
    public class MapboxSupplement : Supplement
    {
        public MapboxSupplement()
        {
        }

        public MapboxSupplement(string name, string description, string styleName, JSONObject tileJson,
            EncodedStops layers, VectorStyleVersion version, string spriteId)
            : base(name, description, styleName, version)
        {
            TileJson = tileJson;
            Layers = layers;
            SpriteId = spriteId;
        }

        [Serialize]
        public JSONObject TileJson { get; set; }

        [Serialize]
        public EncodedStops Layers { get; set; }

        /// <summary>The sprite id with its minor version ("a_b.3"), empty when the supplement has none.</summary>
        [Serialize]
        public string SpriteId { get; set; }
    }
}
