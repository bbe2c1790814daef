/*
 * Provides autocomplete geocoding for one country from a trie stored in repository files. The
 * constructor derives three file names from the country and builds the trie object, and the
 * Open*Stream methods read those files from the repository with fixed block sizes. PrepareSearch
 * runs a fixed pipeline that fills the query's graph: street numbers and units, primary matches
 * with their word prefixes, exclusion rules, candidate updates, then cross streets sized by search
 * depth. StartSearch picks a result container by depth, and TryAutocompleteMatch and
 * TryResolveMatches check one cached street against the query through a GeocodeContext whose
 * callbacks drive TryLoadZips.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Repositories;

#endregion

namespace App.Geocoding
{
    internal partial class AutocompleteIndex : AutocompleteGeocoderBase
    {
        /// <summary>
        /// Block size passed to OpenFileStream for both trie files.
        /// </summary>
        private const int BlockSize = 256;
        /// <summary>
        /// Smaller block size used only when opening the region file.
        /// </summary>
        private const int RegionBlockSize = 64;
        /// <summary>
        /// Maximum number of entries held by LookupCache.
        /// </summary>
        private const int CacheCapacity = 50;
        private const int MaxTrieDepth = 8;
        private const int MaxCandidateCount = 40000;
        private const int DefaultFlags = 0;
        /// <summary>
        /// Result limit handed to RouteNodeComparers in StartSearch at every search depth.
        /// </summary>
        private const int DefaultMaxResults = 120;
        private const int MinimumMatchCount = 1;
        /// <summary>
        /// The three file names are set once in the constructor from the country and are not
        /// changed afterwards.
        /// </summary>
        private string trieFileName;
        private string regionTrieFileName;
        private string regionFileName;
        private DefaultProfiles trie;
        private SimpleRepository repository;
        /// <summary>
        /// Limit passed to AddChild for each cross street when the depth is Low; Standard is used
        /// for every depth other than High or Low.
        /// </summary>
        internal const int LowSearchLimit = 250;

        internal const int StandardSearchLimit = 1500;
        internal const int HighSearchLimit = 10000;

        /// <summary>
        /// Cache from string keys to int arrays, capped at CacheCapacity (50) entries.
        /// </summary>
        internal BoundedCache<string, int[]> LookupCache = new BoundedCache<string, int[]>(CacheCapacity);

        /// <summary>
        /// The base receives the repository Id as a uint, with -1 cast to uint (4294967295) when
        /// repository is null.
        /// </summary>
        public AutocompleteIndex(SimpleRepository repository, Country country)
            : base((uint)(repository == null ? -1 : (int)repository.Id), country)
        {
            trieFileName = TrieFileNameFor(country);
            regionTrieFileName = RegionTrieFileNameFor(country);
            regionFileName = RegionFileNameFor(country);
            // Repository must be assigned before CreateTrie on the next line, which reads
            // Repository.Id.
            Repository = repository;
            // CreateTrie is virtual and is called from this constructor, so an override runs
            // before the body of any derived constructor and cannot rely on fields that
            // constructor sets.
            trie = CreateTrie((int)Repository.Id, country);
        }

        /// <summary>
        /// Factory hook so a subclass can supply a different trie object for the same repository id
        /// and country.
        /// </summary>
        protected virtual DefaultProfiles CreateTrie(int repositoryId, Country country)
        {
            return new DefaultProfiles(repositoryId, country);
        }

        /// <summary>
        /// Each call returns a new CandidateEnumerator bound to this index.
        /// </summary>
        public override AutocompleteGeocoderBase.ISearchSession CreateSearchSession()
        {
            return new CandidateEnumerator(this);
        }

        public override AutocompleteGeocoderBase.IStreetIndexSearch CreateStreetIndexSearch()
        {
            return new GraphHandle(this);
        }

        internal SimpleRepository Repository
        {
            get { return repository; }
            private set { repository = value; }
        }

        /// <summary>
        /// The name is the raw country name between "ddgc_locationtrie_" and ".lidx"; the region
        /// trie differs only by the added "_regions" part, so the two names never collide.
        /// </summary>
        public static string TrieFileNameFor(Country country)
        {
            return "ddgc_locationtrie_" + CountryToString.GetRawName(country) + ".lidx";
        }

        public static string RegionTrieFileNameFor(Country country)
        {
            return "ddgc_locationtrie_regions_" + CountryToString.GetRawName(country) + ".lidx";
        }

        public static string RegionFileNameFor(Country country)
        {
            return "ddgc_regions_" + CountryToString.GetRawName(country) + ".lreg";
        }

        /// <summary>
        /// Protected virtual so a subclass can supply the trie data from another stream.
        /// </summary>
        protected virtual Stream OpenTrieStream()
        {
            return Repository.OpenFileStream(trieFileName, BlockSize);
        }

        protected virtual Stream OpenRegionTrieStream()
        {
            return Repository.OpenFileStream(regionTrieFileName, BlockSize);
        }

        protected virtual Stream OpenRegionStream()
        {
            return Repository.OpenFileStream(regionFileName, RegionBlockSize);
        }
        
        protected DefaultProfiles Trie
        {
            get { return trie; }
        }

        /// <summary>
        /// Always throws; callers must not use post code region matching with this geocoder.
        /// </summary>
        public override bool MatchesAddressPart(string queryPostCode, int cachedPostCodeArrayIndex, bool queryIncludesCountryCode)
        {
            throw new NotSupportedException("DoesRegionMatchPostCode is not supported with the LocationTrie geocoder and should never be called.");
        }

        /// <summary>
        /// Builds a one-element list holding the lower-case name of SearchCountry.
        /// </summary>
        private List<string> BuildCountryList()
        {
            return new List<string>()
                   {
                       CountryToString.GetLowerName(SearchCountry)
                   };
        }

        internal override void PrepareSearch(AutocompleteQuery query, AutocompleteGeocoder.SearchDepth searchDepth)
        {
            AutocompleteCore(query, searchDepth);
        }
        /// <summary>
        /// Order matters: RemoveRedundantQueries reads FullPath only after number, unit, primary
        /// and exclusion nodes are in the graph, and cross-street children are added last, taking
        /// their first street from Subgraph of the graph built so far.
        /// </summary>
        internal void AutocompleteCore(AutocompleteQuery preparedQuery, AutocompleteGeocoder.SearchDepth searchDepth)
        {
            AddNumberAndUnitQueries(preparedQuery);
            AddPrimaryQueryMatches(preparedQuery);
            AddExclusionRegexQueries(preparedQuery);
            RemoveRedundantQueries(preparedQuery);
            AddCrossStreetQueries(preparedQuery, searchDepth);
        }

        /// <summary>
        /// Each detected street number becomes an entry with its SubStreet, and each detected unit
        /// becomes an address entry with its digit type, both keyed by index and length in the
        /// query.
        /// </summary>
        private void AddNumberAndUnitQueries(AutocompleteQuery preparedQuery)
        {
            foreach (AutocompleteQuery.StreetNumberMatch streetNumberMatch in preparedQuery.PossibleStreetNumbers)
            {
                preparedQuery.QueryGraph.AddEntry(streetNumberMatch.Index, streetNumberMatch.Length,
                                        streetNumberMatch.SubStreet);
            }

            foreach (AddressUnitDetector.UnitMatch unitTypeMatch in preparedQuery.PossibleUnits)
            {
                preparedQuery.QueryGraph.AddAddress(unitTypeMatch.Index, unitTypeMatch.Length,
                                        unitTypeMatch.DigitType);
            }
        }

        private void AddPrimaryQueryMatches(AutocompleteQuery preparedQuery)
        {
            // Primary nodes are resolved with TypeBeforeDetector, and the result is passed on as
            // the directional queries used by each prefix lookup.
            List<AddressCandidate> consideredPrimaryQueries = FindPrimaryQueryNodes(preparedQuery);

            AddPrefixQueries(preparedQuery, consideredPrimaryQueries);
        }

        private List<AddressCandidate> FindPrimaryQueryNodes(AutocompleteQuery preparedQuery)
        {
            return preparedQuery.QueryGraph.ResolveMatches(preparedQuery.PossiblePrimaryQueries,
                                                                       TypeBeforeDetector);
        }

        /// <summary>
        /// Every word prefix of every primary query is looked up, and all results are gathered so
        /// that PrepareResults runs once over the full list.
        /// </summary>
        private void AddPrefixQueries(AutocompleteQuery preparedQuery, List<AddressCandidate> directionalQueries)
        {
            List<AddressCandidate> normalQueries = new List<AddressCandidate>();
            foreach (AutocompleteQuery.PrimaryQuery2 primaryMatch in preparedQuery.PossiblePrimaryQueries)
            {
                // For "main st north" this yields "main", "main st" and "main st north".
                List<string> termsToConsider = SplitWordPrefixes(primaryMatch.Text);

                for (int i = 0; i < termsToConsider.Count; i++)
                {
                    // The last term is always the whole primary text, as SplitWordPrefixes appends
                    // it at the end.
                    bool lastTerm = i == termsToConsider.Count -1;
                    bool allowStreetType = false;

                    // Street types are allowed only for the full text and only when the query is a
                    // plain street query; shorter prefixes never allow them.
                    if (lastTerm && preparedQuery.IsPlainStreetQuery)
                    {
                        allowStreetType = true;
                    }

                    normalQueries.AddRange(preparedQuery.QueryGraph.LookupEntries(termsToConsider[i],
                                                                        primaryMatch.Offset, directionalQueries,
                                                                        TypeAfterDetector, allowStreetType));
                }
            }
            preparedQuery.QueryGraph.PrepareResults(normalQueries, preparedQuery.PossiblePrimaryQueries);
        }

        /// <summary>
        /// Each exclusion rule match inserts a node over its span carrying the rule's word and
        /// token requirements together with the match itself.
        /// </summary>
        private static void AddExclusionRegexQueries(AutocompleteQuery preparedQuery)
        {
            foreach (AutocompleteQuery.ExclusionMatch exclusionMatch in preparedQuery.ExclusionRegexMatches)
            {
                preparedQuery.QueryGraph.InsertNode(exclusionMatch.Index, exclusionMatch.Length,
                                             exclusionMatch.Rule.WordMatchMusts, exclusionMatch.Rule.TokenMatchMusts, exclusionMatch);
                    
            }
        }

        private void RemoveRedundantQueries(AutocompleteQuery preparedQuery)
        {
            // Candidates are built from the graph's full path using Normalization, and each one is
            // fed back into the graph through Update.
            List<AddressCandidate> candidates = AddressCandidate.GetCandidates(preparedQuery.QueryGraph.FullPath, Normalization);
            foreach (AddressCandidate candidate in candidates)
            {
                preparedQuery.QueryGraph.Update(candidate);
            }
        }

        private static void AddCrossStreetQueries(AutocompleteQuery preparedQuery, AutocompleteGeocoder.SearchDepth searchDepth)
        {
            int minLength;
            // Maps depth to the cross-street limit: High gives 10000, Low 250, and any other value
            // 1500.
            switch (searchDepth)
            {
                case AutocompleteGeocoder.SearchDepth.High:
                    minLength = HighSearchLimit;
                    break;

                case AutocompleteGeocoder.SearchDepth.Low:
                    minLength = LowSearchLimit;
                    break;

                default:
                    minLength = StandardSearchLimit;
                    break;
            }

            foreach (AutocompleteQuery.CrossStreetMatch crossStreetMatch in preparedQuery.CrossStreets)
            {
                // The child spans the cross street's own index and length and is linked to the
                // subgraph covering the first street's span.
                preparedQuery.QueryGraph.AddChild(crossStreetMatch.Index, crossStreetMatch.Length,
                                                              preparedQuery.QueryGraph.Subgraph(crossStreetMatch.FirstIndex,
                                                                                     crossStreetMatch.FirstLength),
                                                              minLength);

            }
        }

        /// <summary>
        /// Returns the text up to each space, then the whole text. A space at index 0 stops the
        /// loop at once, so " main st" yields only itself, and "" yields a single empty string.
        /// Double spaces yield a prefix ending in a space: "a  b" gives "a", "a " and "a  b".
        /// </summary>
        private List<string> SplitWordPrefixes(string primaryMatchText)
        {
            List<string> toReturn = new List<string>();
            int lastSpace = primaryMatchText.IndexOf(' ');
            while (lastSpace > 0)
            {
                toReturn.Add(primaryMatchText.Substring(0, lastSpace));
                // Searching from lastSpace + 1 moves past the space just used, so each space
                // yields one prefix.
                lastSpace = primaryMatchText.IndexOf(' ', lastSpace + 1);
            }
            toReturn.Add(primaryMatchText);
            return toReturn;
        }

        #region Internal geocoder


        /// <summary>
        /// The container depends only on searchDepth: High adds the extra 1800 argument, and every
        /// other depth uses only the 120 result limit.
        /// </summary>
        public override ICountedItem StartSearch(
            AutocompleteQuery preparedQuery, LatLon currentLocation, Country country, AutocompleteGeocoder.SearchDepth searchDepth, CancelSource.CancellationFlag cancel)
        {
            if (searchDepth == AutocompleteGeocoder.SearchDepth.High)
            {
                return new AddressMatcher.RouteNodeComparers(DefaultMaxResults, 1800);
            }

            return new AddressMatcher.RouteNodeComparers(DefaultMaxResults);
        }

        /// <summary>
        /// Always returns false, so this override never reports a search as complete.
        /// </summary>
        public override bool IsSearchComplete(ICountedItem depth)
        {
            return false;
        }

        public override bool UsesStreetNumbers
        {
            get { return false; }
        }

        public override bool UsesFuzzyMatching
        {
            get { return true; }
        }

        /// <summary>
        /// Always returns a new, empty list.
        /// </summary>
        public override List<int> GetMatchingIndexes(AutocompleteQuery preparedQuery)
        {
            return new List<int>();
        }

        /// <summary>
        /// Checks one cached street against the query. When skipQuery is false, it resolves fresh
        /// matches and stores them. When skipQuery is true, it keeps the existing match and only
        /// re-ranks it. Either way it returns true only if the street number also validates.
        /// </summary>
        private bool TryAutocompleteMatch(AutocompleteQuery preparedQuery, CachedStreetData queryResult, ref AddressMatcher2.MatchState2 state, string query, AddressRange range, bool skipQuery, bool allowPrefix, AutocompleteGeocoder.AllowedMatches allowedMatches, out bool skipped, out bool buildingNumberMatched, out bool anotherMatchIsImpossible, out int preferredMatch)
        {
            RegionMatchSet outputMatch = null;
            AutocompleteQuery.PostcodeInfo outputRegion = null;
            buildingNumberMatched = false;
            anotherMatchIsImpossible = false;
            // The cached street's post codes are replaced with just this query string before any
            // matching.
            queryResult.SetPostcodes(new[] {query}, false);
            preferredMatch = 0;
            // Because of the && short-circuit, TryResolveMatches runs only when skipQuery is
            // false. When skipQuery is true, skipped is false and the out values keep the defaults
            // set above.
            skipped = !skipQuery && !TryResolveMatches(preparedQuery, state, queryResult, allowPrefix, allowedMatches, out outputMatch, out outputRegion, out buildingNumberMatched, out anotherMatchIsImpossible, out preferredMatch);

            if (!skipped && AutocompleteGeocoderBase.ValidateStreetNumber(preparedQuery, range, queryResult, query))
            {
                if (!skipQuery)
                {
                    queryResult.Match = outputMatch;
                    queryResult.Region = outputRegion;
                }
                else
                {
                    PostCodeMatchKind kind;
                    int score;
                    AutocompleteGeocoder.MatchFlags flags = AutocompleteGeocoder.MatchFlags.None2;
                    // An existing Exact or Complete rank asks MatchStreetName for a strict-length
                    // comparison.
                    if (queryResult.Match.Rank == PostCodeMatchKind.Exact || queryResult.Match.Rank == PostCodeMatchKind.Complete)
                    {
                        flags |= AutocompleteGeocoder.MatchFlags.StrictLength;
                    }
                    // Unlike TryResolveMatches, fuzzy matching here depends only on the allowed
                    // matches, not on whether the street is a cross street.
                    if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.FuzzyMatch) != 0)
                    {
                        flags |= AutocompleteGeocoder.MatchFlags.Fuzzy;
                    }
                    if (queryResult.CrossStreet != null || queryResult.IsCrossStreetMatch)
                    {
                        flags |= AutocompleteGeocoder.MatchFlags.Geo;
                    }
                    AutocompleteGeocoder.MatchStreetName(queryResult.Region, queryResult, flags, preparedQuery.CurrentPostcoder, out kind, out score);
                    // Only when the rank changes is a new RegionMatchSet built from the current
                    // one and given the new rank and score. An unchanged rank keeps the old score.
                    if (kind != queryResult.Match.Rank)
                    {
                        queryResult.Match = new RegionMatchSet(queryResult.Match);
                        queryResult.Match.Rank = kind;
                        queryResult.Match.MatchScore = score;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs a match through a GeocodeContext. The out values are set first so that the early
        /// return leaves them defined.
        /// </summary>
        private bool TryResolveMatches(AutocompleteQuery preparedQuery, AddressMatcher2.MatchState2 state, CachedStreetData queryResult, bool allowPrefix, AutocompleteGeocoder.AllowedMatches allowedMatches, out RegionMatchSet outputMatch, out AutocompleteQuery.PostcodeInfo outputRegion, out bool buildingNumberMatched, out bool anotherMatchIsImpossible, out int preferredMatch)
        {
            GeocodeContext context = new GeocodeContext();
            context.Owner = this;
            context.Index = queryResult;
            context.Query = preparedQuery;
            context.Cursor = state;
            context.AllowPrefix = allowPrefix;
            preferredMatch = 0;
            anotherMatchIsImpossible = false;
            buildingNumberMatched = false;
            context.Outcome = new RegionMatchSet();
            context.Data = new AutocompleteQuery.PostcodeInfo();

            // With a captured cursor, TryLoadZips gets no callback, and the method returns true
            // with an empty outcome and empty post code info whatever TryLoadZips returns.
            if (context.Cursor.IsCaptured)
            {
                context.Index.TryLoadZips(null);
                outputMatch = context.Outcome;
                outputRegion = context.Data;
                return true;
            }

            bool crossStreet = context.Index.IsCrossStreetMatch || context.Index.CrossStreet != null;
            context.Flags = AutocompleteGeocoder.MatchFlags.None2;
            // The non-short-circuit | evaluates both sides. Cross streets get fuzzy matching even
            // when FuzzyMatch is not allowed, and they also get the Geo flag.
            if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.FuzzyMatch) != 0 | crossStreet)
            {
                context.Flags = context.Flags | AutocompleteGeocoder.MatchFlags.Fuzzy;
            }
            if (crossStreet)
            {
                context.Flags = context.Flags | AutocompleteGeocoder.MatchFlags.Geo;
            }

            // The selector and filter are delegates bound to the context's own methods, so the
            // lookup reports back into this same context.
            context.Selector = new StreetNumberFilter(context.ResolveLocation);
            context.Filter = new PostcodeMatchFilter(context.MatchesNode);
            // SingleMatch sets the limit to 1; otherwise it is 0.
            context.MaxCount = (allowedMatches & AutocompleteGeocoder.AllowedMatches.SingleMatch) != 0 ? 1 : 0;
            context.FlagA = false;
            context.FlagB = false;
            context.Count = 0;

            // TryLoadZips calls FindNext for each candidate, and its result becomes this method's
            // return value.
            bool result = context.Index.TryLoadZips(new Func<MatchCandidate, MatchResult>(context.FindNext));

            // Count, FlagA and FlagB are read only after TryLoadZips finishes, as the callbacks
            // may have updated them during the lookup.
            preferredMatch = context.Count;
            buildingNumberMatched = context.FlagA;
            anotherMatchIsImpossible = context.FlagB;
            outputMatch = context.Outcome;
            outputRegion = context.Data;
            return result;
        }
        #endregion

    }
}
