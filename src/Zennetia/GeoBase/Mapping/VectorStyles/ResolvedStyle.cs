using System.Collections.Generic;
using System.Web;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Nii.JSON;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    /// <summary>
    /// One version of a style (a Mapbox GL style document), possibly with supplements combined into it.
    /// </summary>
    [JSONSerializable]
    public class ResolvedStyle
    {
        private const string SourcesKey = "sources";
        private const string LayersKey = "layers";
        private const string IdKey = "id";
        private const string SourceKey = "source";

        public ResolvedStyle()
        {
        }

        public ResolvedStyle(string name, VectorStyleVersion version, JSONObject style)
        {
            Name = name;
            Version = version;
            Style = style;
        }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public VectorStyleVersion Version { get; set; }

        [Serialize]
        public JSONObject Style { get; set; }

        /// <summary>
        /// A supplement fits when it is a Mapbox supplement whose source and layer ids are not in the style yet.
        /// </summary>
        public bool CanCombine(Supplement supplement, out string message)
        {
            var mapbox = supplement as MapboxSupplement;
            if (mapbox == null)
            {
                message = string.Format("Supplement {0} is not a Mapbox supplement", supplement.Name);
                return false;
            }
            var sources = Style[SourcesKey] as JSONObject;
            if (sources != null && sources.has(supplement.Name))
            {
                message = string.Format("Style {0} already has a source {1}", Name, supplement.Name);
                return false;
            }
            var ids = new HashSet<string>();
            var layers = Style[LayersKey] as EncodedStops;
            if (layers != null)
            {
                foreach (object layer in layers.Values)
                    ids.Add(LayerId(layer));
            }
            if (mapbox.Layers != null)
            {
                foreach (object layer in mapbox.Layers.Values)
                {
                    string id = LayerId(layer);
                    if (id != null && ids.Contains(id))
                    {
                        message = string.Format("Style {0} already has a layer {1} of supplement {2}", Name, id, supplement.Name);
                        return false;
                    }
                }
            }
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// A copy of this style with each supplement's tile source added under the supplement's name and its
        /// layers appended (drawn from that source unless they name another).
        /// </summary>
        public ResolvedStyle Combine(List<Supplement> supplements)
        {
            var style = new JSONObject(Style.ToString());
            var sources = style[SourcesKey] as JSONObject;
            if (sources == null)
                style[SourcesKey] = sources = new JSONObject();
            var layers = style[LayersKey] as EncodedStops;
            if (layers == null)
                style[LayersKey] = layers = new EncodedStops();
            foreach (MapboxSupplement supplement in supplements)
            {
                sources[supplement.Name] = supplement.TileJson;
                if (supplement.Layers == null)
                    continue;
                foreach (object layer in new EncodedStops(JSONObject.Write(supplement.Layers, 0)).Values)
                {
                    var layerObject = layer as JSONObject;
                    if (layerObject != null && !layerObject.has(SourceKey))
                        layerObject[SourceKey] = supplement.Name;
                    layers.Add(layer);
                }
            }
            return new ResolvedStyle(Name, Version, style);
        }

        public void SendAsResponse(HttpResponse response)
        {
            response.ContentType = "application/json";
            response.Write(Style.ToString(2));
        }

        private static string LayerId(object layer)
        {
            var layerObject = layer as JSONObject;
            return layerObject == null ? null : layerObject[IdKey] as string;
        }
    }
}
