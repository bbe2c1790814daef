using System;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Which placement layers a reserved rectangle blocks: street labels, icons, or both.
    /// </summary>
    [Flags]
    public enum RenderMask
    {
        Labels = 1,
        Icons = 2,
        Both = Labels | Icons
    }
}
