using System.Text.RegularExpressions;

namespace App.Geocoding
{
    /// <summary>
    /// The region index of one country.
    /// </summary>
    internal abstract class CountryIndex
    {
        private static readonly Regex Spaces = new Regex(@"\s+");

        /// <summary>
        /// Collapses each run of white space to one space and trims the ends.
        /// </summary>
        internal static string NormalizeSpacing(string text)
        {
            return Spaces.Replace(text, " ").Trim();
        }
    }
}
