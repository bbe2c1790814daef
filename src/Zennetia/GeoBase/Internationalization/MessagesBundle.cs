using System;
using System.Globalization;

namespace Zennetia.GeoBase.Internationalization
{
    /// <summary>
    /// Localized message texts, grouped in named bundles and looked up by key.
    /// </summary>
    public abstract class MessagesBundle
    {
        /// <summary>
        /// The culture name the texts are in, e.g. "en-US".
        /// </summary>
        public abstract string CultureID { get; }

        /// <summary>
        /// The text of key in bundle; null when there is none.
        /// </summary>
        protected abstract string Lookup(string bundle, string key);

        /// <summary>
        /// The text of key in bundle with args put in its {0}, {1}... places.
        /// </summary>
        public string GetString(string bundle, string key, params object[] args)
        {
            string text = Lookup(bundle, key);
            if (text == null)
                throw new Exceptions.MessagesBundleException(string.Format("No message {0} in bundle {1} ({2})", key, bundle, CultureID));
            if (args == null || args.Length == 0)
                return text;
            return string.Format(new CultureInfo(CultureID), text, args);
        }
    }
}
