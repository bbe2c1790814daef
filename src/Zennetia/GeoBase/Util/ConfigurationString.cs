using System.Xml;

namespace Zennetia.GeoBase.Util
{
    /// <summary>
    /// Values read from configuration XML.
    /// </summary>
    internal static class ConfigurationString
    {
        /// <summary>
        /// The attribute's value, or null when the attribute is absent.
        /// </summary>
        public static string AsString(XmlAttribute attribute)
        {
            return attribute == null ? null : attribute.Value;
        }
    }
}
