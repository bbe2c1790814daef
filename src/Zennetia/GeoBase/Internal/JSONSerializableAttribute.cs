using System;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Marks a type that the JSON-RPC layer serializes member by member (the members carrying [Serialize]).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, Inherited = false)]
    public class JSONSerializableAttribute : Attribute
    {
        /// <summary>Name of the assembly that the type is looked up in on the remote side.</summary>
        public string UseAssembly { get; set; }
    }
}
