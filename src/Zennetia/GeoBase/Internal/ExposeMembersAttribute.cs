using System;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Marker: the members of the type keep their names as written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class ExposeMembersAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}
