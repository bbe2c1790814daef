using System.Xml;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// A country's alias table: the language code (attribute "language") of its names, "ENG" when not given.
    /// </summary>
    internal class AddressFormat
    {
        private const string DefaultLanguageCode = "ENG";

        public AddressFormat(AliasStreamReader source)
            : this(source.Root)
        {
        }

        public AddressFormat(XmlAliasSource source)
            : this(source.Root)
        {
        }

        private AddressFormat(XmlNode root)
        {
            var language = root != null && root.Attributes != null ? root.Attributes["language"] : null;
            LanguageCode = language != null ? language.Value : DefaultLanguageCode;
        }

        public string LanguageCode { get; private set; }
    }
}
