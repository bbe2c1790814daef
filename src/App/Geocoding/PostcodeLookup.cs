using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    /// <summary>
    /// Finds postcodes typed into a street name ("MAIN ST 2000", "HIGH ST SW1A").
    /// </summary>
    internal static class PostcodeLookup
    {
        private static readonly Regex Ordinal = new Regex(@"^[0-9]+(ST|ND|RD|TH)$", RegexOptions.IgnoreCase);
        private static readonly Regex PostcodeLike = new Regex(@"^(?=.*[0-9])[A-Z0-9]{3,8}$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Splits the trailing postcode-like words (with a digit, 3 to 8 letters or digits, not an
        /// ordinal) off the name. True when some were found: expandedNames then holds the name
        /// without them and postcodes the words.
        /// </summary>
        public static bool TryExpand(string name, out string[] expandedNames, out Set<string> postcodes)
        {
            expandedNames = null;
            postcodes = null;
            List<string> words = new List<string>(name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            Set<string> found = new Set<string>();
            while (words.Count > 1)
            {
                string last = words[words.Count - 1];
                if (!PostcodeLike.IsMatch(last) || Ordinal.IsMatch(last))
                    break;
                found.Add(last);
                words.RemoveAt(words.Count - 1);
            }
            if (found.Count == 0)
                return false;
            expandedNames = new[] { string.Join(" ", words.ToArray()) };
            postcodes = found;
            return true;
        }
    }
}
