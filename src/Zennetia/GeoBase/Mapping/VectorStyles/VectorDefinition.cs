using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    /// <summary>
    /// A named vector style definition, served through its serialization strategy.
    /// </summary>
    internal abstract class VectorDefinition : IJSONSerializable
    {
        protected const string NameKey = "name";
        protected const string VersionKey = "version";

        public string Name { get; set; }

        /// <summary>The version as "major.minor.revision".</summary>
        public string Version { get; set; }

        public ISerializationStrategy SerializationStrategy { get; protected set; }

        public abstract string JSONName { get; }

        public abstract JSONObject ToJSON();

        /// <summary>
        /// Reads the name and version written under NameKey and VersionKey.
        /// </summary>
        public virtual void FromJSON(JSONObject source)
        {
            Name = source.Get<string>(NameKey, null);
            Version = source.Get<string>(VersionKey, null);
        }

        /// <summary>
        /// Whether the supplement can be combined into this definition; message says why not.
        /// </summary>
        public abstract bool CanCombine(Supplement supplement, out string message);
    }
}
