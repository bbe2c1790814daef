using System;
using System.Collections.Generic;

namespace App.Geocoding
{
    /// <summary>
    /// Splits a street text into the alternative names it holds ("allee|rue" holds two).
    /// </summary>
    internal static class NameTokenizer
    {
        private static readonly char[] Alternatives = { '|' };

        /// <summary>
        /// One token per non-empty alternative. A token is a prefix when prefixes are allowed and
        /// it does not end in a space (a trailing space marks a finished word).
        /// </summary>
        public static NameParsing.NameToken[] Tokenize(string text, bool allowPrefix)
        {
            List<NameParsing.NameToken> tokens = new List<NameParsing.NameToken>();
            foreach (string part in (text ?? string.Empty).Split(Alternatives))
            {
                string name = part.TrimStart();
                if (name.Trim().Length == 0)
                    continue;
                tokens.Add(new NameParsing.NameToken(name, allowPrefix && !name.EndsWith(" ", StringComparison.Ordinal)));
            }
            if (tokens.Count == 0)
                tokens.Add(new NameParsing.NameToken(string.Empty, allowPrefix));
            return tokens.ToArray();
        }
    }
}
