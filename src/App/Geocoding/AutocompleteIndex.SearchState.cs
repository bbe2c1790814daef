/*
 * Expands autocomplete search states that pin a search to a postcode anchor, and defines the state
 * the search queue orders by cost. MatchExactTerms and MatchSearchTerms look up postcode
 * candidates from a state's location through the query graph. They enqueue derived SearchState
 * objects carrying the matched kind, code and anchor, and report whether anything was enqueued.
 * Each SearchState starts from its predecessor's score, counts and searched terms and adds tariff
 * charges and level weights to the score. CandidateEnumerator lazily creates search data and a
 * trie stream, memoises a completion check and passes Search on to Geocode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;

namespace App.Geocoding
{
    internal partial class AutocompleteIndex : AutocompleteGeocoderBase
    {
        #region Methods

        /// <summary>
        /// Returns false without enqueuing anything when the state already has an anchor. Otherwise
        /// each graph match that the street number filter accepts becomes a new anchored state.
        /// When the graph yields nothing and prefix matching is off, postcodeMatcher decides
        /// instead and its result is returned.
        /// </summary>
        private bool MatchExactTerms(
			AutocompleteQuery geocoderBase,
			SearchState handler,
			PriorityQueue<SearchState> queue,
			StreetNumberFilter match,
			PostcodeMatchFilter postcodeMatcher)
        {
            var haveMatches = false;

            if (!handler.HasAnchor)
            {
                // Each entry pairs the candidate anchor (first) with the graph position to
                // continue from (second).
                var partialStates = geocoderBase.QueryGraph.FindMatches(handler.Location);

                foreach (var data in partialStates) {
                	var state = data.first;
                	var t = data.second;

                    int code;
                    var result = match(state, t.IsCaptured, out code);

                    if (result != PostCodeMatchKind.NoMatch) {
                        // With SearchState.UnlimitedRank as its rank, the new state replaces its
                        // match kind and code instead of adding a region level.
                        queue.Enqueue(new SearchState(
							handler, t, SearchState.UnlimitedRank, null, handler.Edges,
							null, result, code, Normalization.CountryRegionLevel) {AnchorNode = state});

                        haveMatches = true;
                    }
                }

                // This fallback runs only when the graph returned nothing; if matches were found
                // but the filter rejected them all, false is returned and postcodeMatcher is not
                // tried.
                if (partialStates.Count == 0 && !geocoderBase.SupportsPostCodePrefixMatching)
                {
                    return postcodeMatcher(geocoderBase, handler, queue);
                }
            }

            return haveMatches;
        }

        /// <summary>
        /// Tries the index's postcodes in sorted order and stops at the first text match that
        /// ClassifyMatch accepts, enqueuing one anchored state and returning true. An earlier
        /// postcode therefore wins over a later one even if the later one would classify better.
        /// False means no postcode produced an accepted match.
        /// </summary>
        private bool MatchSearchTerms(
         AutocompleteQuery geocoderBase,
         SearchState handler,
         CachedStreetData index,
         PriorityQueue<SearchState> queue)
        {
            // The holder gives every NameQuery built in the loop the same index as its owner.
            var context = new ContextHolder();
            context.Index = index;
            var matchData = new AddressMatcher2.MatchOptions{KeepCase = true};

            var postcodes = context.Index.SortedPostcodes;

            for (var i = 0; i < postcodes.Length; i++)
            {
                var term = new NameQuery();
                term.Owner = context;
                term.Name = postcodes[i];

                var results = geocoderBase.QueryGraph.MatchText(
                    term.Name, null, handler.Location, AddressMatcher2.SubstituteKind.Secondary, matchData,
                    AddressMatcher2.MatchFlags.None, true, null, null);

                foreach (var found in results) {
                    var termMatch = new PostcodeQuery();
                    termMatch.Parent = term;
                    var suffix = found.ExtractSuffix(geocoderBase.QueryGraph, handler.Location);
                    termMatch.Postcode = geocoderBase.CreatePostcodeInfo(suffix, termMatch.Parent.Name);
                    // -1 becomes the code stored on the enqueued state, since no street number
                    // takes part in this match.
                    termMatch.Number = -1;

                    Func<string> matchFunc = termMatch.LookupName;

                    // Range matching is always requested; captured positions are also categorised
                    // as place names.
                    AutocompleteGeocoder.MatchFlags searchType =
                        AutocompleteGeocoder.MatchFlags.RangeMatch |
                            (found.Position.IsCaptured ? AutocompleteGeocoder.MatchFlags.CategoriseAsPlaceName : AutocompleteGeocoder.MatchFlags.None2);

                    var searchResult = AutocompleteGeocoder.ClassifyMatch(matchFunc, termMatch.Parent.Name, termMatch.Postcode, searchType, null);

                    if (searchResult != PostCodeMatchKind.NoMatch)
                    {
                        queue.Enqueue(
                            new SearchState(
                                handler, found.Position, SearchState.UnlimitedRank, null, handler.Edges, null,
                                searchResult, termMatch.Number, Normalization.CountryRegionLevel) {AnchorNode = termMatch.Postcode});

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the counts from a new list, so the caller's input list is left unchanged; the
        /// set's flags, when present, are appended after the input tariffs.
        /// </summary>
        private static AddressMatcher2.LevelCounts CombineCandidates(List<Tariff> input, RegionMatchSet searchData)
        {
            var maybe = new List<Tariff>(input);

            if (searchData.Flags != null)
            {
                maybe.AddRange(searchData.Flags);
            }

            return new AddressMatcher2.LevelCounts(maybe);
        }
        #endregion

        /// <summary>
        /// A node in the cost-ordered search: each derived state starts from its predecessor's
        /// score, counts and searched terms, and copies the term list before extending it.
        /// </summary>
        internal class SearchState
        {
            #region Constants

            /// <summary>
            /// Passed as the rank to mean "replace the match kind and code" instead of adding a
            /// hierarchy level; see the second constructor.
            /// </summary>
            internal const int UnlimitedRank = 999;
            /// <summary>
            /// Cost added after a partial street-type term, and the scale factor for level
            /// penalties.
            /// </summary>
            internal const double PartialMatchWeight = 0.1;

            #endregion

            #region Fields

            public AddressMatcher2.MatchState2 Location;
            public AddressMatcher2.LevelCounts MatchCounts;
            public double Score;
            public AutocompleteQuery.PostcodeInfo AnchorNode;
            public List<MatchCandidate.RoutePoint> Edges;
            public List<string> SearchedTerms;
            public RegionMatchSet SearchRanker;
            /// <summary>
            /// Passed to the hierarchy scorer together with a level when the level penalty is
            /// computed.
            /// </summary>
            private int RankDepth;

            #endregion

            #region Constructors

            /// <summary>
            /// Root state with empty counts, ranker and searched terms; Score keeps its default of
            /// zero.
            /// </summary>
            public SearchState(
                AddressMatcher2.MatchState2 location,
                List<MatchCandidate.RoutePoint> edges,
                int rankDepth)
            {
                Location = location;
                Edges = edges;
                SearchRanker = new RegionMatchSet();
                SearchedTerms = new List<string>();
                MatchCounts = AddressMatcher2.LevelCounts.Empty;
                RankDepth = rankDepth;
            }

            /// <summary>
            /// Each tariff adds its Units to one of four level counters chosen by its Mode, and its
            /// Charge to the score. A mode matching none of the four adds only to the score. A null
            /// tariffs leaves counts and score as inherited.
            /// </summary>
            public SearchState(
                SearchState previous,
                AddressMatcher2.MatchState2 location,
                int rank,
                IEnumerable<Tariff> tariffs,
                List<MatchCandidate.RoutePoint> edges,
                MatchCandidate.RoutePoint point,
                PostCodeMatchKind kind,
                int code,
                int rankDepth)
            {
                RankDepth = rankDepth;
                Location = location;

                var counts = previous.MatchCounts;
                var cityCount = counts.CityCount;
                var streetCount = counts.StreetCount;
                var regionCount = counts.RegionCount;
                var countryCount = counts.CountryCount;

                Score = previous.Score;

                if (tariffs != null)
                {
                    foreach (var tariff in tariffs)
                    {
                        if (tariff.Mode == LinkEventKind.Paused)
                        {
                            cityCount += tariff.Units;
                        }

                        if (tariff.Mode == LinkEventKind.Resumed)
                        {
                            streetCount += tariff.Units;
                        }

                        if (tariff.Mode == LinkEventKind.Cancelled)
                        {
                            regionCount += tariff.Units;
                        }

                        if (tariff.Mode == LinkEventKind.Failed)
                        {
                            countryCount += tariff.Units;
                        }

                        Score += tariff.Charge;
                    }
                }

                MatchCounts = new AddressMatcher2.LevelCounts(cityCount, streetCount, regionCount, countryCount);
                Edges = edges;
                SearchRanker = new RegionMatchSet(previous.SearchRanker);

                // A real rank adds a level plus its penalty. With UnlimitedRank the old kind's
                // weight is removed before the new one is added, so the score holds one kind
                // weight at a time: moving from a kind worth 0.75 to Exact lowers the score by
                // 0.75.
                if (rank != UnlimitedRank)
                {
                    SearchRanker.AddLevel(rank, tariffs);
                    Score += ComputeLevelPenalty(rank);
                }
                else
                {
                    Score -= GetLevelWeight(SearchRanker.Rank);
                    SearchRanker.Rank = kind;
                    SearchRanker.RankCode = code;
                    Score += GetLevelWeight(kind);
                }

                SearchedTerms = new List<string>(previous.SearchedTerms);

                if (point != null)
                {
                    SearchedTerms.Add(point.Text);
                    SearchRanker.AddRegion(point.Region);
                }

                // Callers that anchor the new state set AnchorNode in an object initializer, which
                // runs after this assignment and overrides it.
                AnchorNode = previous.AnchorNode;
            }

            /// <summary>
            /// Re-derives a state at the same location with new edges, optionally recording a
            /// partial term; counts, ranker and anchor come from other.
            /// </summary>
            public SearchState(SearchState other, List<MatchCandidate.RoutePoint> edges, string partial, bool lastWasStreetType, int rankDepth)
                : this(other.Location, edges, rankDepth)
            {
                SearchRanker = other.SearchRanker;
                // Adds 0.1 when the last term was a street type.
                Score = other.Score + (lastWasStreetType ? PartialMatchWeight : 0d);
                MatchCounts = other.MatchCounts;
                AnchorNode = other.AnchorNode;

                SearchedTerms = new List<string>(other.SearchedTerms);

                if (partial != null)
                {
                    SearchedTerms.Add(partial);
                }
            }

            #endregion

            #region Properties

            public bool HasAnchor
            {
                get { return AnchorNode != null; }
            }

            /// <summary>The cost the search queue orders by: the lowest comes out first.</summary>
            public double Charge
            {
                get { return Score; }
            }

            #endregion

            /// <summary>
            /// Scales the level's weight against the default weight: a level at the default weight
            /// costs nothing, and one at half the default costs (1 - 0.5) * 0.1 = 0.05. The cast to
            /// double keeps the division from being an integer division.
            /// </summary>
            private double ComputeLevelPenalty(int level)
            {
                return (1d - (double)SuggestionScoring.RegionHierarchyScorer.GetLevelWeight(level, RankDepth)
                             / SuggestionScoring.RegionHierarchyScorer.DefaultLevelWeight) * PartialMatchWeight;
            }

            /// <summary>
            /// Exact costs nothing; other kinds cost 0.25 per step of their numeric value, with
            /// values from 6 up shifted down by one. So 3 gives 0.75, 7 gives 1.5, and 5 and 6 both
            /// give 1.25.
            /// </summary>
            private double GetLevelWeight(PostCodeMatchKind kind)
            {
                if (kind == PostCodeMatchKind.Exact)
                {
                    return 0d;
                }

                var level = (int)kind;

                if (level >= 6)
                {
                    level--;
                }

                return 0.25 * level;
            }
        }

        internal partial class CandidateEnumerator : AutocompleteGeocoderBase.ISearchSession, IDisposable
        {
            #region Fields

            /// <summary>
            /// The index whose CreateSearch and OpenTrieStream serve this session.
            /// </summary>
            private AutocompleteIndex owner;
            /// <summary>
            /// Latches once WaitForCompletion sees true.
            /// </summary>
            private bool resultCached;
            private Stream dataStream;
            private AddressMatcher candidateSearch;

            #endregion

            #region Constructors

            public CandidateEnumerator(AutocompleteIndex accessor)
            {
                this.owner = accessor;
            }

            #endregion

            #region Methods

			/// <summary>
			/// Creates search data with no terms only when the caller passes null, and the ref
			/// parameter hands the new data back. The trie stream is opened in the same step, so a
			/// call that brings existing data opens no stream.
			/// </summary>
			public void RunSearch(
				AutocompleteQuery geocoderBase,
				AutocompleteGeocoder.AllowedMatches results,
				ref CachedStreetData searchData)
			{
				if (searchData == null)
				{
					searchData = this.owner.CreateSearch(new string[0], geocoderBase, results);

					this.dataStream = this.owner.OpenTrieStream();
				}
			}

			/// <summary>
			/// Only a true result is cached: while method returns false, it is called again on each
			/// wait.
			/// </summary>
			public bool WaitForCompletion(Func<bool> method)
			{
				if (!resultCached)
				{
					resultCached = method();
				}

				return resultCached;
			}

            /// <summary>
            /// Forwards to Geocode with the same arguments in the same order, except searchLimit,
            /// which is not passed.
            /// </summary>
            public SearchResult Search(
                AutocompleteQuery geocoderBase,
                LatLon preferredLocation,
                AutocompleteGeocoder.SearchDepth searchDepth,
                AutocompleteGeocoder.AllowedMatches allowedResults,
                ICountedItem counter,
                CancelSource.CancellationFlag cancel,
                AutocompleteGeocoderBase.SearchLimit searchLimit,
                AutocompleteGeocoder.ExcludedResults excludedResults,
                CachedStreetData searchDataArg,
                int maxNumberOfPasses,
                int maximumNumberOfResultsReturned,
                int numberOfResultsRequestingTruncationPass,
                Func<AutocompleteGeocoderBase.IStreetIndexSearch> geocoderCreator,
                Func<List<CachedStreetData>, bool> passCompleteCallback)
            {
                return Geocode(
                    geocoderBase,
                    preferredLocation,
                    searchDepth,
                    allowedResults,
                    counter,
                    cancel,
                    excludedResults,
                    searchDataArg,
                    maxNumberOfPasses,
                    maximumNumberOfResultsReturned,
                    numberOfResultsRequestingTruncationPass,
                    geocoderCreator,
                    passCompleteCallback);
            }

            #endregion
        }
    }
}
