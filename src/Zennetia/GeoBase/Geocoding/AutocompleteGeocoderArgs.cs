using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// One autocomplete request: the typed text, where to search (countries or a zone), a location
    /// hint, the time budget and the result filters.
    /// </summary>
    [JSONSerializable]
    public class AutocompleteGeocoderArgs
    {
        /// <summary>Servers older than this take only the query, zone or country, hint and timeout.</summary>
        public static readonly Version MinSerializableVersion = new Version(4, 5);

        public const int DefaultResultsLimit = 10;

        public AutocompleteGeocoderArgs()
        {
            ResultsLimit = DefaultResultsLimit;
            SearchDepth = AutocompleteGeocoder.SearchDepth.Medium;
            AllowedMatches = AutocompleteGeocoder.AllowedMatches.Permissive;
            ExcludedResultTypes = AutocompleteGeocoder.ExcludedResults.None;
            LocationHint = LatLon.Empty;
        }

        public AutocompleteGeocoderArgs(string query, Country country, LatLon locationHint, TimeSpan timeout)
            : this()
        {
            Query = query;
            Country = country;
            LocationHint = locationHint;
            Timeout = timeout;
        }

        public AutocompleteGeocoderArgs(string query, BoundingBox countriesZone, LatLon locationHint, TimeSpan timeout)
            : this()
        {
            Query = query;
            CountriesZone = countriesZone;
            LocationHint = locationHint;
            Timeout = timeout;
        }

        public AutocompleteGeocoderArgs(string query, Country country, LatLon locationHint, TimeSpan timeout,
            Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, AutocompleteGeocoderResultsHint resultsHint)
            : this(query, country, locationHint, timeout)
        {
            IncrementalResultsCallback = incrementalResultsCallback;
            ResultsHint = resultsHint;
        }

        public AutocompleteGeocoderArgs(string query, BoundingBox countriesZone, LatLon locationHint, TimeSpan timeout,
            Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, AutocompleteGeocoderResultsHint resultsHint)
            : this(query, countriesZone, locationHint, timeout)
        {
            IncrementalResultsCallback = incrementalResultsCallback;
            ResultsHint = resultsHint;
        }

        [Serialize]
        public string Query { get; set; }

        /// <summary>The first of Countries; setting it makes it the only country searched.</summary>
        public Country Country
        {
            get { return Countries != null && Countries.Length != 0 ? Countries[0] : Country.Unknown; }
            set { Countries = new Country[] { value }; }
        }

        [Serialize, OptionalMember]
        public Country[] Countries { get; set; }

        /// <summary>When valid, the countries inside this box are searched instead of Countries.</summary>
        [Serialize, OptionalMember]
        public BoundingBox CountriesZone { get; set; }

        [Serialize]
        public LatLon LocationHint { get; set; }

        [Serialize]
        public TimeSpan Timeout { get; set; }

        [Serialize, OptionalMember]
        public int ResultsLimit { get; set; }

        [Serialize, OptionalMember]
        public AutocompleteGeocoder.SearchDepth SearchDepth { get; set; }

        [Serialize, OptionalMember]
        public AutocompleteGeocoder.AllowedMatches AllowedMatches { get; set; }

        [Serialize, OptionalMember]
        public AutocompleteGeocoder.ExcludedResults ExcludedResultTypes { get; set; }

        /// <summary>Local searches only; a GeoStream repository refuses it.</summary>
        public Action<AutocompleteGeocoderPartialResult> IncrementalResultsCallback { get; set; }

        /// <summary>Local searches only; a GeoStream repository refuses it.</summary>
        public AutocompleteGeocoderResultsHint ResultsHint { get; set; }

        /// <summary>
        /// Copies the settings; the country array and zone are copied too, so the search may change
        /// them without touching the caller's args.
        /// </summary>
        public AutocompleteGeocoderArgs Clone()
        {
            AutocompleteGeocoderArgs clone = (AutocompleteGeocoderArgs)MemberwiseClone();
            clone.Countries = Countries != null ? (Country[])Countries.Clone() : null;
            clone.CountriesZone = CountriesZone != null ? new BoundingBox(CountriesZone) : null;
            return clone;
        }
    }
}
