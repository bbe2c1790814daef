using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// What renders a vector tile: its native style machine handle (MdlVm*).
    /// </summary>
    public interface TileSettings
    {
        IntPtr GetHandle();
    }
}
