using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    /// <summary>
    /// A named vector style definition, served through its serialization strategy.
    /// </summary>
    internal abstract class VectorDefinition : IJSONSerializable
    {
        public string Name { get; set; }

        public ISerializationStrategy SerializationStrategy { get; protected set; }

        public abstract string JSONName { get; }

        public abstract JSONObject ToJSON();

        public abstract void FromJSON(JSONObject source);
    }
}
