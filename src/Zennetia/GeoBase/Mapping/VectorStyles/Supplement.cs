using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    /// <summary>
    /// One version of a supplement made for one style: extra sources and layers combined into it.
    /// </summary>
    [JSONSerializable]
    public abstract class Supplement
    {
        protected Supplement()
        {
        }

        protected Supplement(string name, string description, string styleName, VectorStyleVersion version)
        {
            Name = name;
            Description = description;
            StyleName = styleName;
            Version = version;
        }

        /// <summary>The supplement's id in vectorsupplement.config.</summary>
        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public string Description { get; set; }

        /// <summary>The url-safe name of the style this variant was made for.</summary>
        [Serialize]
        public string StyleName { get; set; }

        [Serialize]
        public VectorStyleVersion Version { get; set; }
    }
}
