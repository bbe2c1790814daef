/*
 * Runs one local point-of-interest lookup around the search's location hint and wraps the found
 * suggestions in a completed result.
 */
#region Imports

using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;

#endregion

namespace App.Geocoding
{
    /// <summary>
    /// A search operation that finds points of interest around the search's location hint.
    /// </summary>
    internal class PoiSearchOperation : LocationSearchOperation
    {
		private LocationSearchArgs searchArgs;

		public PoiSearchOperation( LocationSearchArgs args )
		{
			searchArgs = args;
		}

		public override LocationSearchResult FindResults()
		{
			// An empty type list is passed on as null, so the helper gets no type filter rather
			// than an empty one.
			PoiType[] poiTypes = ArrayUtils.IsNullOrEmpty( searchArgs.PoiTypes ) ? null : searchArgs.PoiTypes;
			LocationSearchSuggestion[] suggestions = SearchHelpers.FindPointsOfInterest( searchArgs.Query, searchArgs.LocationHint, poiTypes, searchArgs.Countries,
				searchArgs.ResultsLimit, LocationSearch.ResultType.IndividualLocalPointOfInterest, searchArgs.SearchDepth );

			// The status only records whether the limit was reached: with a limit of 10, 10
			// suggestions give TooManyResultsReturned and 9 give SearchCompleted.
			return new LocationSearchResult()
			{
				Suggestions = suggestions,
				Errors = new string[0],
				Status = suggestions.Length >= searchArgs.ResultsLimit ? SearchResult.TooManyResultsReturned : SearchResult.SearchCompleted,
			};
		}

		/// <summary>
		/// Reports success without changing any state.
		/// </summary>
		public override bool TryCancel()
		{
			return true;
		}
    }
}
