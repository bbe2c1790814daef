using System.IO;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Builds a tile from the bytes read back from a tile cache.
    /// </summary>
    public delegate T TileCreationFunc<T>(Stream data);
}
