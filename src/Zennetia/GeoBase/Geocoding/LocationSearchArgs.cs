using System;
using System.Threading;

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// The arguments of a location search, as each search source receives them.
    /// </summary>
    public class LocationSearchArgs
    {
        public const int DefaultResultsLimit = 10;

        private static int lastSearchID;

        public LocationSearchArgs()
        {
            Query = string.Empty;
            LocationHint = LatLon.Empty;
            ResultsLimit = DefaultResultsLimit;
            ResultTypes = LocationSearch.ResultType.Any;
            SearchDepth = AutocompleteGeocoder.SearchDepth.Medium;
            // Never negative: the ID picks a lock slot by its remainder.
            SearchID = Interlocked.Increment(ref lastSearchID) & int.MaxValue;
            CustomArgs = new CustomArg[0];
        }

        public LocationSearchArgs(string query, LatLon locationHint)
            : this()
        {
            Query = query;
            LocationHint = locationHint;
        }

        public string Query { get; set; }

        public LatLon LocationHint { get; set; }

        /// <summary>The countries searched; null or empty searches all.</summary>
        public Country[] Countries { get; set; }

        /// <summary>The POI types searched; null or empty searches all.</summary>
        public PoiType[] PoiTypes { get; set; }

        public int ResultsLimit { get; set; }

        public LocationSearch.ResultType ResultTypes { get; set; }

        public AutocompleteGeocoder.SearchDepth SearchDepth { get; set; }

        /// <summary>Identifies one search; copies made for its sources keep it.</summary>
        public int SearchID { get; private set; }

        /// <summary>Values of the arguments search sources define for themselves.</summary>
        public CustomArg[] CustomArgs { get; set; }

        /// <summary>
        /// A copy for one source: the arrays are copied, and only the custom arguments the source
        /// defines are kept (none for a null source).
        /// </summary>
        public LocationSearchArgs CloneForSource(LocationSearchSource source)
        {
            var clone = (LocationSearchArgs)MemberwiseClone();
            clone.Countries = Countries != null ? (Country[])Countries.Clone() : null;
            clone.PoiTypes = PoiTypes != null ? (PoiType[])PoiTypes.Clone() : null;
            CustomArg[] defined = source != null ? source.GetCustomSearchArgs() : new CustomArg[0];
            clone.CustomArgs = ArrayUtils.FindAll(CustomArgs ?? new CustomArg[0],
                arg => Array.Exists(defined, d => d.Name == arg.Name));
            return clone;
        }
    }
}
