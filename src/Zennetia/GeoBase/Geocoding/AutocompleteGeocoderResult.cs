/*
 * Carries an autocomplete geocoding response: the suggestions found and a SearchResult status,
 * both marked for JSON serialization and settable by the caller.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding
{
    [JSONSerializable]
    public class AutocompleteGeocoderResult
    {
        public AutocompleteGeocoderResult() { }

        [Serialize]
        public AutocompleteGeocoderSuggestion[] Suggestions
        {
            get;
            set;
        }

        [Serialize]
        public SearchResult Status
        {
            get;
            set;
        }
    }
}
