using System;
using System.Globalization;
using System.Text.RegularExpressions;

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
        /// The text of key in bundle with args put in its {0}, {1}... places and the first argument's
        /// properties in its {Name} places.
        /// </summary>
        public string GetString(string bundle, string key, params object[] args)
        {
            string text = Lookup(bundle, key);
            if (text == null)
                throw new Exceptions.MessagesBundleException(string.Format("No message {0} in bundle {1} ({2})", key, bundle, CultureID));
            if (args == null || args.Length == 0)
                return text;
            var culture = new CultureInfo(CultureID);
            if (args[0] != null)
                text = NamedPlaceholder.Replace(text, match => Convert.ToString(args[0].GetType().GetProperty(match.Groups[1].Value).GetValue(args[0], null), culture));
            return string.Format(culture, text, args);
        }

        /// <summary>
        /// A {Name} placeholder is the member Name of the first argument (the instruction texts
        /// name the properties of the object they are given).
        /// </summary>
        private static readonly Regex NamedPlaceholder = new Regex(@"\{([A-Za-z_]\w*)\}");
    }
}
