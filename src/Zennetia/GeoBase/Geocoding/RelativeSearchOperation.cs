#region Imports

using System;
using System.Collections.Generic;
using App.Geocoding;

#endregion

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// Returns suggestions that are relative to something else, e.g "Cafes near Courtney Point".
    /// This class stores and aggregates search results from one search, and calls a sub-class's
    /// implementation for generating the relative suggestions.
    /// </summary>
    public abstract class RelativeSearchOperation : LocationSearchOperation
    {
        #region Constants

        private const int InnerSuggestionsCount = 10;       // Number of inner suggestions to query
        private const int RelativeSuggestionsAtOnceCount = 100; // Number of lock slots shared between searches
        private const int MaxSuggestionsCached = 20;

        #endregion

        #region Fields

        private LocationSearch query;										// Store a queryy
        private LocationSearchResult innerSearchResult;						// The full results of it

		private RelativeSource.RelativeQueryType queryType;
		private bool cancel;

        #endregion

        #region Constructors

        public RelativeSearchOperation(LocationSearchArgs args)
        {
			SearchArgs = args;
        }

		private object syncObject = new object();

		List<string> errors = new List<string>();

        #endregion

        #region Properties

        protected LocationSearchArgs SearchArgs { get; set; }

        #endregion

        #region Static Fields

        /// <summary>
        /// One lock object per slot, created lazily; searches whose IDs share a remainder modulo
        /// 100 share a slot, so IDs 7 and 107 serialise against each other.
        /// </summary>
        private static readonly object[] SyncObject_SearchNearPlace = new object[RelativeSuggestionsAtOnceCount];
        /// <summary>
        /// Holds inner results by search ID so repeated operations for the same search reuse the
        /// first inner query; holds at most 20 entries.
        /// </summary>
        private static BoundedCache<int, LocationSearchResult> searchResultsCompletedByID = new BoundedCache<int, LocationSearchResult>(MaxSuggestionsCached);

        #endregion

        #region Methods

		public PoiType[] PoiTypesForOuterQuery( string outerQuery )
		{
			return SearchHelpers.PoiTypesForOuterQuery( outerQuery, SearchArgs.PoiTypes, false );
		}

		/// <summary>
		/// Status is TooManyResultsReturned whenever the combined list reached ResultsLimit, even
		/// if no more were available.
		/// </summary>
		public sealed override LocationSearchResult FindResults()
		{
			LocationSearchSuggestion[] outerResults = FindOuterResults();
			return new LocationSearchResult()
			{
				Suggestions = outerResults,
				Errors = errors.ToArray(),
				Status = outerResults.Length >= SearchArgs.ResultsLimit ? SearchResult.TooManyResultsReturned : SearchResult.SearchCompleted,
			};
		}

		private LocationSearchSuggestion[] FindOuterResults()
		{
			String outerQuery;
			String innerQuery;

			// Find the inner and outer searches
			if( !RelativeSource.TryParseRelativeQuery( SearchArgs.Query, out outerQuery, out innerQuery, out queryType ) ||
				innerQuery.Length < 3 || // We only fetch the best for the inner query, but POI queries are particular about this.
				!PrepareForQuery( outerQuery ) )
				return new LocationSearchSuggestion[0];

			// Perform the inner searches to find areas to search within
			innerSearchResult = GetInnerResultsFromCacheOrQuery( innerQuery, queryType );

			// Check we got results and that we havn't been cancelled.
			if( innerSearchResult == null || innerSearchResult.Suggestions.Length == 0 || cancel )
				return new LocationSearchSuggestion[0];

			// Starts empty so the first merge has nothing to deduplicate against.
			LocationSearchSuggestion[] outerSuggestions = new LocationSearchSuggestion[0];

			foreach( LocationSearchSuggestion innerSuggestion in innerSearchResult.Suggestions )
			{
				// Outer results are fetched per inner place in the inner result's order, and the
				// loop stops early once the limit is reached.
				LocationSearchSuggestion[] newOuterSuggestions = SearchNearInnerSuggestion( outerQuery, innerSuggestion, queryType );

				foreach( LocationSearchSuggestion outerSuggestion in newOuterSuggestions )
				{
					// Update the confidences because we only querried the outer suggestions
					// pertaining to the inner suggestions best match.
					outerSuggestion.Confidence = ConfidenceForSuggestion( outerSuggestion );
				}

				// Merging re-sorts by the recomputed confidence and truncates, so a later inner
				// place can displace earlier results.
				outerSuggestions = OuterSuggestionsCombined( outerSuggestions, newOuterSuggestions, SearchArgs.ResultsLimit );

				// Stop once we have enough results or have been cancelled
				if( outerSuggestions.Length >= SearchArgs.ResultsLimit || cancel )
					break;
			}
			return outerSuggestions;
		}

		private LocationSearchSuggestion[] OuterSuggestionsCombined( LocationSearchSuggestion[] previousOuter, LocationSearchSuggestion[] newOuter, int limit )
		{
			// Drops new suggestions whose Location equals one already kept; equality is on
			// location only, so two different places at the same point collapse to one.
			LocationSearchSuggestion[] theseSuggestions = ArrayUtils.FindAll( newOuter,
				delegate ( LocationSearchSuggestion newSuggestion )
				{
					return !ArrayUtils.Exists( previousOuter, delegate ( LocationSearchSuggestion ls2 ) { return ls2.Location == newSuggestion.Location; } );
				} );

			LocationSearchSuggestion[] allSuggestions = ArrayUtils.Concat( previousOuter, theseSuggestions );

			// This sort of defeats the point of having the caching for the inner queries, but becasue
			// we have to query the outer suggestion service before knowing what the confidence of the
			// outer suggestion is that's to be decided.
			Array.Sort( allSuggestions, LocationSearch.SortByConfidenceDescending );
			allSuggestions = ArrayUtils.SubArray( allSuggestions, 0, MathUtil.Min( allSuggestions.Length, limit ) );

			return allSuggestions;
		}

		private static object GetSearchNearPlaceSyncObject( int searchID )
		{
			// For a negative search ID the remainder is negative and indexing the array throws.
			int subIndex = searchID % RelativeSuggestionsAtOnceCount;

			// The array lock only guards lazy creation of the slot object, not the search itself.
			lock( SyncObject_SearchNearPlace )
			{
				if( SyncObject_SearchNearPlace[subIndex] == null )
					SyncObject_SearchNearPlace[subIndex] = new object();

				return SyncObject_SearchNearPlace[subIndex];
			}
		}

		private LocationSearchResult GetInnerResultsFromCacheOrQuery( string innerQuery, RelativeSource.RelativeQueryType queryType )
		{
			// Holding the slot lock across the whole lookup means only one operation per slot runs
			// the inner query; others wait, then read it from the cache.
			lock( GetSearchNearPlaceSyncObject( SearchArgs.SearchID ) )
			{
				LocationSearchResult returnResults;

				if( !searchResultsCompletedByID.TryGetValue( SearchArgs.SearchID, out returnResults ) )
				{
					LocationSearchArgs args = SearchArgs.CloneForSource( null );
					args.Query = innerQuery;
					// Only the best 10 inner places are queried, whatever the outer results limit.
					args.ResultsLimit = InnerSuggestionsCount;

					if( queryType == RelativeSource.RelativeQueryType.In )
						args.ResultTypes &= LocationSearch.ResultType.StreetNumber | LocationSearch.ResultType.City;

					lock( syncObject )
					{
						// Checked under syncObject so a cancel either happens before the query
						// exists or finds it and cancels it.
						if( cancel )
							return null;

						query = new LocationSearch( args );
					}
					// The search runs outside syncObject so TryCancel can take the lock and call
					// Cancel while it runs.
					returnResults = query.Search();
					// A cancelled search's partial result is cached too, and later operations with
					// this ID reuse it.
					searchResultsCompletedByID.Add( SearchArgs.SearchID, returnResults );

					lock( syncObject )
					{
						query = null;
					}
				}
				return returnResults;
			}
		}

		/// <summary>
		/// Confidence is the best, over all inner places, of outer confidence times that place's
		/// confidence; e.g. 0.8 × 0.9 = 0.72 beats 0.9 × 0.5 = 0.45.
		/// </summary>
		private double ConfidenceForSuggestion( LocationSearchSuggestion thisSuggestion )
		{
			return ArrayUtils.Max( innerSearchResult.Suggestions, delegate( LocationSearchSuggestion definingLocation ) // Define each location
				{
					BoundingBox location;
					// Near queries, or inner places without a box, use a zero-size box at the
					// anchor point.
					if( queryType != RelativeSource.RelativeQueryType.In || // If we're does near something, define the location by the center
						definingLocation.BoundingBox == null )
					{
						location = new BoundingBox()
						{
							P1 = GetAnchorLocation( definingLocation ),
							P2 = GetAnchorLocation( definingLocation ),
						};
					}
					else
					{
						location = definingLocation.BoundingBox;
					}

					// Define the confidence for the inner result
					return GetOuterConfidence( thisSuggestion, location ) * definingLocation.Confidence; // Confidence is the outer confidence times the inner confidence.
				} );
		}

		/// <summary>
		/// Falls back to the bounding box centre when the suggestion has no point; with no box
		/// either this throws.
		/// </summary>
		internal LatLon GetAnchorLocation( LocationSearchSuggestion thisSuggestion )
		{
			LatLon innerLocation = thisSuggestion.Location;
			if( innerLocation == LatLon.Empty )
				innerLocation = thisSuggestion.BoundingBox.Center;
			return innerLocation;
		}

		protected abstract LocationSearchSuggestion[] SearchNearInnerSuggestion( string outerQuery, LocationSearchSuggestion innerSuggestion, RelativeSource.RelativeQueryType relativeType );

		protected virtual bool PrepareForQuery( String outerQuery )
		{
			return true;
		}

		/// <summary>
		/// Calculates the confidence of a outer suggestion using the inner suggestion's location.
		/// </summary>
		protected abstract double GetOuterConfidence( LocationSearchSuggestion outerSuggestion, BoundingBox innerSuggestionLocation );

		protected void AddError( string error )
		{
			errors.Add( error );
		}

		#endregion

		/// <summary>
		/// Sets the flag before locking so a query about to start sees it; always reports success.
		/// </summary>
		public override bool TryCancel()
		{
			cancel = true;
			lock( syncObject )
			{
				if( query != null )
				{
					query.Cancel();
				}
			}
			return true;
		}
	}
}
