using System.Collections.Generic;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The layers of layers.config by kind.
    /// </summary>
    public interface ILayersConfig
    {
        List<RendererLayer> RendererLayers { get; }
        List<WmsLayer> WmsLayers { get; }
        List<WmtsLayer> WmtsLayers { get; }
        List<XyzLayer> XyzLayers { get; }
        List<TmsLayer> TmsLayers { get; }
        List<WmsLayer> LegacyLayers { get; }
    }
}
