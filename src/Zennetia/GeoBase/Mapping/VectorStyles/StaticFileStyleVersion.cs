/*
 * Defines an abstract base for style versions that carry a name, a version and a path, with JSON
 * conversion left to subclasses, plus an exception type for failed style loads.
 */
using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    [Unobfuscated]
    internal abstract class StaticFileStyleVersion : IAlphaVectorStyle, IJSONSerializable
    {
        /// <summary>
        /// Properties stay null or default until a subclass assigns them through the protected
        /// setters.
        /// </summary>
        protected StaticFileStyleVersion()
        {
        }

        public abstract string JSONName { get; }

        [Unobfuscated]
        public string StyleName { get; protected set; }

        [Unobfuscated]
        public VectorStyleVersion Version { get; protected set; }

        [Unobfuscated]
        public string Path { get; protected set; }

        /// <summary>
        /// Subclasses supply both JSON directions.
        /// </summary>
        public abstract JSONObject ToJSON();

        public abstract void FromJSON(JSONObject source);
    }

    [Serializable]
    class VectorStyleLoadException : Exception
    {
        public VectorStyleLoadException(string message) : base(message) { }
        /// <summary>
        /// Keeps the underlying failure as the inner exception.
        /// </summary>
        public VectorStyleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }
}
