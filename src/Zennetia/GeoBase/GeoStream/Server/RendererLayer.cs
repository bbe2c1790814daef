using System.Xml.Serialization;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A layers.config entry naming a GeoStreamRenderer class that draws the layer.
    /// </summary>
    [XmlRoot("RendererLayer")]
    public class RendererLayer : IServerLayer
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Full name of the GeoStreamRenderer type.
        /// </summary>
        [XmlAttribute]
        public string Renderer { get; set; }

        [XmlAttribute]
        public int ExpiryMinutes { get; set; }
    }
}
