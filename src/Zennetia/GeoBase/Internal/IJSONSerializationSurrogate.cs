using System;
using System.Runtime.Serialization;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Writes and reads a type that InternalJSONFormatter cannot handle member by member, for versions from
    /// MinVersion on. The entries put in the SerializationInfo become the members of the JSON object.
    /// </summary>
    public interface IJSONSerializationSurrogate
    {
        void Serialize(object obj, SerializationInfo info);

        object Deserialize(SerializationInfo info, Type expectedType);

        Version MinVersion { get; }
    }
}
