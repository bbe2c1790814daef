using System;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Marker: the name of the member stays as written.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class UnobfuscatedAttribute : Attribute
    {
    }
}
