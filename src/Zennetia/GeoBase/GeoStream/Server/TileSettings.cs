using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The compiled style a vector tile is generated with; GetHandle is its native style machine.
    /// </summary>
    internal abstract class TileSettings
    {
        internal abstract IntPtr GetHandle();
    }
}
