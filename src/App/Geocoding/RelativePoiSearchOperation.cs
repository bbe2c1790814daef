/*
 * Supplies the point-of-interest half of a relative search. The base RelativeSearchOperation
 * parses the query, runs the inner place search, calls back here for each inner suggestion, then
 * merges and ranks what comes back. PrepareForQuery must run first, because it fills poiTypes,
 * which every later per-place search reads.
 */
#region Imports

using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;

#endregion

namespace App.Geocoding
{
    /// <summary>
    /// Finds points of interest near or inside each place found by the inner query.
    /// </summary>
    internal class RelativePoiSearchOperation : RelativeSearchOperation
    {
		private PoiType[] poiTypes;

		public RelativePoiSearchOperation( LocationSearchArgs args )
			: base( args )
		{
		}

		protected override bool PrepareForQuery( string outerQuery )
		{
			// Maps the outer words to POI types, limited by the search's own PoiTypes; finding
			// none returns false, and the base then returns no suggestions.
			poiTypes = PoiTypesForOuterQuery( outerQuery );
			return poiTypes.Length != 0;
		}

		protected override LocationSearchSuggestion[] SearchNearInnerSuggestion( string outerQuery, LocationSearchSuggestion innerSuggestion, RelativeSource.RelativeQueryType relativeType )
		{
			LocationSearchSuggestion[] suggestions;
			// Near queries, and In queries whose place has no box, search around a single anchor
			// point (the place's Location, else its box centre); In queries with a box search
			// inside it.
			if( relativeType == RelativeSource.RelativeQueryType.Near || innerSuggestion.BoundingBox == null )
			{
				LatLon anchor = GetAnchorLocation( innerSuggestion );
				suggestions = SearchHelpers.FindPointsOfInterest( (string)null, anchor, poiTypes, SearchArgs.Countries, SearchArgs.ResultsLimit,
					LocationSearch.ResultType.RelativeLocalPointOfInterest, SearchArgs.SearchDepth );
			}
			else
			{
				suggestions = SearchHelpers.FindPointsOfInterest( (string)null, innerSuggestion.BoundingBox, poiTypes, SearchArgs.Countries, SearchArgs.ResultsLimit,
					LocationSearch.ResultType.RelativeLocalPointOfInterest, SearchArgs.SearchDepth );
			}
			return suggestions;
		}

		protected override double GetOuterConfidence( LocationSearchSuggestion outerSuggestion, BoundingBox innerSuggestionLocation )
		{
			// Scores the POI by its name and location against the inner place; for Near the base
			// passes a zero-size box at the anchor.
			return SearchHelpers.GetPoiConfidence( outerSuggestion.Name, outerSuggestion.Location, null, innerSuggestionLocation );
		}

		public override bool TryCancel()
		{
			// The base sets its cancel flag and cancels any inner search still running.
			return base.TryCancel();
		}
    }
}
