using System.Xml;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// An alias table held in an element of a larger document, such as a manifest's country element.
    /// </summary>
    internal class XmlAliasSource
    {
        public XmlAliasSource(XmlNode node)
        {
            Root = node;
        }

        internal XmlNode Root { get; private set; }
    }
}
