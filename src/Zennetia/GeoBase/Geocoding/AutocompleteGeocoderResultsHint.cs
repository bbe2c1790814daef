/*
 * Packages autocomplete suggestions with their status and the query text that produced them, so
 * the serialized hint shows which input the suggestions answer.
 */
using Zennetia.GeoBase.Internal;


namespace Zennetia.GeoBase.Geocoding
{
    [JSONSerializable]
    public class AutocompleteGeocoderResultsHint
	{
		/// <summary>
		/// Copies the array reference and status from the full result, so changes to that array
		/// also show through this hint.
		/// </summary>
		public AutocompleteGeocoderResultsHint(AutocompleteGeocoderResult result, string query)
        {
			Suggestions = result.Suggestions;
			Status = result.Status;
			Query = query;
        }

		/// <summary>
		/// Used for an incomplete set of suggestions: the status is always TooManyResults, whatever
		/// the suggestions contain.
		/// </summary>
		public AutocompleteGeocoderResultsHint(AutocompleteGeocoderSuggestion[] partialSuggestions, string query)
        {
			Suggestions = partialSuggestions;
			Status = SearchResult.TooManyResults;
			Query = query;
        }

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
		
		[Serialize]
		public string Query
		{
			get;
			set;
		}
	}
}
