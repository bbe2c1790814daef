using System;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// The passes of a map render, in drawing order. Renderers combine the flags of the passes they
    /// take part in.
    /// </summary>
    [Flags]
    public enum RenderMode
    {
        None = 0,
        PreMap = 1,
        PreLabelling = 2,
        Labelling = 4,
        PostLabelling = 8
    }
}
