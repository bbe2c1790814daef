using System;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Marks a serialized member that may be absent from the JSON text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OptionalMemberAttribute : Attribute
    {
    }
}
