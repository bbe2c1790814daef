/*
 * Searcher that runs asynchronously. BeginSearch takes a query and a callback, GrabResults returns
 * the results, and AbortSearch stops the search. Each result implements ISearchResult and can
 * match queries. CanSearchEmptyString tells whether empty queries are accepted.
 */
namespace Zennetia.GeoBase
{
    using System;
    using Zennetia.GeoBase.Geocoding;
    using Zennetia.GeoBase.Internal;

    [Unobfuscated]
    internal interface IAsyncSearchable<ResultElementT> where ResultElementT : ISearchResult
    {
        bool CanSearchEmptyString { get; }
        void BeginSearch(string query, Action callback);
        Result<ResultElementT> GrabResults();
        void AbortSearch();

        /// <summary>
        /// Obsolete without the error flag, so using it only produces a warning.
        /// </summary>
        [Obsolete("DrillDownGeocoder now starts a search immediately, as it can be terminated, rather than delaying its start")]
        int SearchDelay { get; set; }
    }
}
