using System;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Marks a field or property that the JSON-RPC layer writes and reads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializeAttribute : Attribute
    {
        /// <summary>First protocol version that carries the member; older peers neither send nor expect it.</summary>
        public string StartAtVersion { get; set; }
    }
}
