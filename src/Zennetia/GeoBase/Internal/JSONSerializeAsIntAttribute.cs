using System;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Marks an enum that is written as its number rather than its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field | AttributeTargets.Property)]
    public class JSONSerializeAsIntAttribute : Attribute
    {
    }
}
