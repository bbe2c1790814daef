using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A renderer layers.config names (its class has a constructor taking its RendererLayer), or a
    /// Tile page that draws its own tiles.
    /// </summary>
    public interface GeoStreamRenderer : IMapRenderer
    {
        /// <summary>
        /// How long a rendered tile stays valid; TimeSpan.MaxValue for ever.
        /// </summary>
        TimeSpan ExpiresAfter { get; }

        /// <summary>
        /// Changes when the output changes, so cached tiles of older versions are not used.
        /// </summary>
        string CacheId { get; }

        /// <summary>
        /// Whether the output depends on the map data sets (the cache is then kept per data set).
        /// </summary>
        bool DataDependentCache { get; }

        /// <summary>
        /// The area the renderer draws; null for everywhere.
        /// </summary>
        BoundingBox Bounds { get; }
    }
}
