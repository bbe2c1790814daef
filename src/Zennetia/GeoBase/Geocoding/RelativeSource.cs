/*
 * Base for sources that answer queries of the form outer words, a relative word, then a place,
 * such as "cafes near park". It splits the query at the earliest relative word in its table and
 * lets subclasses judge the outer part. It also reports RelativePointOfInterest as its only
 * handled type. RelativeSearchOperation calls TryParseRelativeQuery again to split the same query
 * when results are fetched.
 */
#region Imports

using System;
using System.Collections.Generic;
using App.Geocoding;

#endregion

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// An abstract sub-class of Source, used to encapsulate a standard way of parsing and performing queries of the
    /// form "[poi] (near|around|in|on|close to) [place]". 
    /// </summary>
    public abstract class RelativeSource : LocationSearchSource
    {
		public enum RelativeQueryType
		{
			Near, In
		}

        #region Fields

        /// <summary>
        /// Keys carry spaces on both sides, so only whole words between other text match: "cafes
        /// inside mall" does not match " in ".
        /// </summary>
        private static Dictionary<string, RelativeQueryType> startingWordsToRelativeType;

        #endregion

        #region Constructors

        /// <summary>
        /// Fills the word table once for all instances; " on " counts as Near, and only " in " maps
        /// to In.
        /// </summary>
        static RelativeSource()
        {
            startingWordsToRelativeType = new Dictionary<string, RelativeQueryType>();
            startingWordsToRelativeType[" near "] = RelativeQueryType.Near;
            startingWordsToRelativeType[" close to "] = RelativeQueryType.Near;
            startingWordsToRelativeType[" around "] = RelativeQueryType.Near;
            startingWordsToRelativeType[" on "] = RelativeQueryType.Near;
            startingWordsToRelativeType[" in "] = RelativeQueryType.In;
        }

        protected RelativeSource()
        {
        }

        #endregion

        #region Methods

		/// <summary>
		/// Default operation; RelativePoiSearchSource overrides it with the same type.
		/// </summary>
		public override LocationSearchOperation CreateSearchOperation( LocationSearchArgs args )
		{
			return new RelativePoiSearchOperation( args );
		}

		/// <summary>
		/// Sealed so every subclass is judged by the same parse first, then its own
		/// IsValidOuterQuery.
		/// </summary>
		public sealed override bool IsApplicableToSearch( LocationSearchArgs args )
		{
			String outerQuery;
			String innerQuery;
			RelativeQueryType query;

			return TryParseRelativeQuery( args.Query, out outerQuery, out innerQuery, out query ) &&
				IsValidOuterQuery( outerQuery, query, args );
		}

		public override LocationSearch.ResultType HandledResultTypes
		{
			get
			{
				return LocationSearch.ResultType.RelativePointOfInterest;
			}
		}

		public abstract bool IsValidOuterQuery( String outerQuery, RelativeQueryType relativeType, LocationSearchArgs args );

		internal static bool TryParseRelativeQuery( String query, out String outerQuery, out String innerQuery, out RelativeQueryType relativeType )
		{
			query = query.Trim();

			// Find the earliest relative word that has text before it
			String wordFound = String.Empty;
			int firstFoundQueryTypeIndex = -1;
			foreach( String text in startingWordsToRelativeType.Keys )
			{
				// Matching runs on a lower-cased copy so "Cafes NEAR park" matches; the inner
				// query keeps its original casing.
				int index = query.ToLower().IndexOf( text, StringComparison.Ordinal );
				// Index 0 is skipped, so some outer text must come before the word; only each
				// word's first occurrence is checked.
				if( index > 0 )
				{
					// The earliest word wins: "pubs in town near station" gives outer "pubs",
					// inner "town near station" and type In.
					if( index < firstFoundQueryTypeIndex || firstFoundQueryTypeIndex < 0 )
					{
						firstFoundQueryTypeIndex = index;
						wordFound = text;
					}
				}
			}

			if( firstFoundQueryTypeIndex > 0 )
			{
				outerQuery = query.Substring( 0, firstFoundQueryTypeIndex ).ToLower().Trim();
				innerQuery = query.Substring( firstFoundQueryTypeIndex + wordFound.Length ).Trim();
				relativeType = startingWordsToRelativeType[wordFound];

				// A match with no text after the word falls through to the failure path.
				if( innerQuery.Length > 0 )
					return true;
			}

			// On failure the whole trimmed query is the outer part, the inner part is empty and
			// the type defaults to Near.
			outerQuery = query;
			innerQuery = String.Empty;
			relativeType = RelativeQueryType.Near;
			return false;
		}
		#endregion

		/// <summary>
		/// Fixed priority, whatever the args.
		/// </summary>
		public override int PriorityForSearch( LocationSearchArgs args )
        {
            return 70;
        }
		
        /// <summary>
        /// The ignored set is Any with the RelativePointOfInterest bit flipped, so other sources'
        /// result types are set aside when this source applies.
        /// </summary>
        public override LocationSearch.ResultType GetIgnoredTypesForApplicableSearches( LocationSearchArgs args )
        {
			return LocationSearch.ResultType.Any ^ LocationSearch.ResultType.RelativePointOfInterest;
		}
	}
}
