/*
 * Holds a query string together with suggestions keyed by integer, as a plain container with
 * settable members and no logic of its own.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geocoding
{
    public class AutocompleteGeocoderPartialResult
    {
        Dictionary<int, AutocompleteGeocoderSuggestion> m_suggestions;
        string m_query;

        public AutocompleteGeocoderPartialResult()
        {
        }

        /// <summary>
        /// Null until a caller assigns it, because the constructor creates no dictionary.
        /// </summary>
        public Dictionary<int, AutocompleteGeocoderSuggestion> Suggestions
        {
            set { m_suggestions = value; }
            get { return m_suggestions; }
        }

        public string Query
        {
            set { m_query = value; }
            get { return m_query; }
        }
    }
}
