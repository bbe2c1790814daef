using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Addresses;

namespace App.Geocoding
{
    /// <summary>
    /// Finds units such as "apt 4" or "fl 2" in a query, by the unit words of a normalization profile.
    /// A unit is a word followed by a designator holding a digit, or by a single letter.
    /// </summary>
    internal class AddressUnitDetector
    {
        private readonly Dictionary<string, UnitType> unitWords;
        private readonly Regex unitRegex;

        public AddressUnitDetector(IDictionary<string, UnitType> words)
        {
            unitWords = new Dictionary<string, UnitType>(words, StringComparer.OrdinalIgnoreCase);
            var names = new List<string>(unitWords.Keys);
            // Longer words first, so "floor" is not read as "fl" followed by "oor".
            names.Sort((a, b) => b.Length.CompareTo(a.Length));
            unitRegex = new Regex(@"(?<![\p{L}\p{N}])(?<word>" + string.Join("|", names.ConvertAll(Regex.Escape).ToArray()) +
                @")\.?\s*#?\s*(?<unit>[\p{L}\p{N}]*\p{N}[\p{L}\p{N}]*|\p{L})(?![\p{L}\p{N}])", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns the units of the text and the text without them.
        /// </summary>
        public List<AddressUnit> ExtractUnits(string text, out string remainder)
        {
            var units = new List<AddressUnit>();
            remainder = unitRegex.Replace(text, match =>
            {
                units.Add(new AddressUnit(unitWords[match.Groups["word"].Value], match.Groups["unit"].Value));
                return " ";
            });
            remainder = Regex.Replace(remainder, @"\s*,(\s*,)+", ",");
            remainder = Regex.Replace(remainder, @"\s+", " ").Trim(' ', ',');
            return units;
        }

        public List<UnitMatch> GetPossibleUnits(string text)
        {
            var matches = new List<UnitMatch>();
            foreach (Match match in unitRegex.Matches(text))
            {
                matches.Add(new UnitMatch
                {
                    Index = match.Index,
                    Length = match.Length,
                    DigitType = new AddressUnit(unitWords[match.Groups["word"].Value], match.Groups["unit"].Value)
                });
            }
            return matches;
        }

        internal class UnitMatch
        {
            public int Index;
            public int Length;
            public AddressUnit DigitType;
        }
    }
}
