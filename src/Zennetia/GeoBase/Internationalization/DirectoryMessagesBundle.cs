using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Zennetia.GeoBase.Internationalization
{
    /// <summary>
    /// Messages read from an XML file in a directory per culture: the file of the culture
    /// (e.g. en-US/lang.xml), else of its language (en/lang.xml), else the directory's own file.
    /// The file holds &lt;bundle name="..."&gt; elements of &lt;string key="..."&gt;text&lt;/string&gt;.
    /// </summary>
    public class DirectoryMessagesBundle : MessagesBundle
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        private readonly string cultureId;
        private readonly bool debugMode;

        public DirectoryMessagesBundle(string directory, string fileName, string cultureName, bool debugMode)
        {
            cultureId = string.IsNullOrEmpty(cultureName) ? CultureInfo.CurrentCulture.Name : cultureName;
            this.debugMode = debugMode;
            string language = cultureId.Split('-')[0];
            foreach (string path in new[] { Path.Combine(Path.Combine(directory, cultureId), fileName), Path.Combine(Path.Combine(directory, language), fileName), Path.Combine(directory, fileName) })
            {
                if (File.Exists(path))
                {
                    Load(path);
                    return;
                }
            }
            throw new Exceptions.MessagesBundleException(string.Format("No {0} for culture {1} in {2}", fileName, cultureId, directory));
        }

        public override string CultureID
        {
            get { return cultureId; }
        }

        /// <summary>
        /// In debug mode a missing text shows as its key in brackets instead of failing.
        /// </summary>
        protected override string Lookup(string bundle, string key)
        {
            string text;
            if (texts.TryGetValue(bundle + "/" + key, out text))
                return text;
            return debugMode ? "[" + key + "]" : null;
        }

        private void Load(string path)
        {
            var document = new XmlDocument();
            document.Load(path);
            foreach (XmlElement bundle in document.DocumentElement.SelectNodes("bundle"))
            {
                foreach (XmlElement entry in bundle.SelectNodes("string"))
                    texts[bundle.GetAttribute("name") + "/" + entry.GetAttribute("key")] = entry.InnerText;
            }
        }
    }
}
