using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Country names: the raw enum name (used in file names and JSON) and the English display
    /// name, which splits the enum name into words except for the names listed here.
    /// </summary>
    public static class CountryToString
    {
        private static readonly Dictionary<Country, string> irregularNames = new Dictionary<Country, string>
        {
            { Country.USA, "United States" },
            { Country.UK, "United Kingdom" },
            { Country.TrinidadTobago, "Trinidad and Tobago" },
            { Country.AntiguaandBarbuda, "Antigua and Barbuda" },
            { Country.BosniaAndHerzegovina, "Bosnia and Herzegovina" },
            { Country.ExternalTerritoriesofAustralia, "External Territories of Australia" },
            { Country.GuernseyandAlderney, "Guernsey and Alderney" },
            { Country.GuineaBissau, "Guinea-Bissau" },
            { Country.SaintKittsandNevis, "Saint Kitts and Nevis" },
            { Country.SaintPierreandMiquelon, "Saint Pierre and Miquelon" },
            { Country.SaintVincentandTheGrenadines, "Saint Vincent and the Grenadines" },
            { Country.SmallerTerritoriesofChile, "Smaller Territories of Chile" },
            { Country.SmallerTerritoriesofNorway, "Smaller Territories of Norway" },
            { Country.SmallerTerritoriesoftheUK, "Smaller Territories of the UK" },
            { Country.SvalbardandJanMayen, "Svalbard and Jan Mayen" },
            { Country.SaoTomeandPrincipe, "Sao Tome and Principe" },
            { Country.TurksandCaicosIslands, "Turks and Caicos Islands" },
            { Country.VirginIslandsoftheUnitedStates, "Virgin Islands of the United States" },
            { Country.WallisandFutuna, "Wallis and Futuna" },
        };

        private static readonly Regex wordStart = new Regex("(?<=[a-z])(?=[A-Z])");

        public static string GetRawName(Country country)
        {
            return country.ToString();
        }

        public static string ToString(Country country)
        {
            string name;
            return irregularNames.TryGetValue(country, out name) ? name : wordStart.Replace(country.ToString(), " ");
        }

        /// <summary>The display name in lower case, as user text is compared after StringUtil.Normalize.</summary>
        public static string GetLowerName(Country country)
        {
            return ToString(country).ToLowerInvariant();
        }
    }
}
