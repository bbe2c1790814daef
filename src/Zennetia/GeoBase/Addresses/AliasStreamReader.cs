using System.IO;
using System.Xml;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// An alias table read from an XML file such as lexicon.alias.xml.
    /// </summary>
    internal class AliasStreamReader
    {
        public AliasStreamReader(Stream stream)
        {
            var document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(stream);
            Root = document.DocumentElement;
        }

        internal XmlNode Root { get; private set; }
    }
}
