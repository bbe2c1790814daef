using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// layers.config: a &lt;Layers&gt; element holding RendererLayer, WMSLayer, WMTSLayer, XYZLayer
    /// and TMSLayer elements; plain &lt;Layer&gt; elements are WMS layers in the older form.
    /// </summary>
    [XmlRoot("Layers")]
    public class LayersConfig : ILayersConfig
    {
        public LayersConfig()
        {
            RendererLayers = new List<RendererLayer>();
            WmsLayers = new List<WmsLayer>();
            WmtsLayers = new List<WmtsLayer>();
            XyzLayers = new List<XyzLayer>();
            TmsLayers = new List<TmsLayer>();
            LegacyLayers = new List<WmsLayer>();
        }

        [XmlElement("RendererLayer")]
        public List<RendererLayer> RendererLayers { get; set; }

        [XmlElement("WMSLayer")]
        public List<WmsLayer> WmsLayers { get; set; }

        [XmlElement("WMTSLayer")]
        public List<WmtsLayer> WmtsLayers { get; set; }

        [XmlElement("XYZLayer")]
        public List<XyzLayer> XyzLayers { get; set; }

        [XmlElement("TMSLayer")]
        public List<TmsLayer> TmsLayers { get; set; }

        [XmlElement("Layer")]
        public List<WmsLayer> LegacyLayers { get; set; }

        public static LayersConfig Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (LayersConfig)new XmlSerializer(typeof(LayersConfig)).Deserialize(stream);
            }
        }
    }
}
