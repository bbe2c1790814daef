/*
 * Answers autocomplete queries by resolving the region words of a query to database regions, then
 * searching a per-country string B-tree index for streets inside the matching clusters.
 * StartSearch turns the query's region words, or the caller's position, into an OffsetFilter of
 * cluster ids. RegionSearchCursor then runs SearchCandidates once for each type-expanded token,
 * and MatchesQueryRegions screens each row it finds. StringBTreeSearchCursor follows a separate
 * path: it turns regioninfo rows found for the query text into RegionHierarchy results. Both
 * cursors share the owner's prepared statements, which are used under lock(this), and its bounded
 * caches of names, bounding boxes, postcode regions and city locations.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Database;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Indexes;
using InputFlags = Zennetia.GeoBase.Normalization.AddressFormatFlags;

namespace App.Geocoding
{
    /// <summary>
    /// Each prepared statement is one shared instance per geocoder, so every Bind/Read/Reset
    /// sequence runs under lock(this). Cache reads happen before taking the lock so that hits avoid
    /// it.
    /// </summary>
    internal class DatabaseAutocompleteGeocoder : AutocompleteGeocoderBase
    {
        #region Constructor

        public DatabaseAutocompleteGeocoder(DBConnection odb, DBConnection ddb, uint hFlags, Country country) :
            base(hFlags, country) 
        {
            // odb_ serves the bounding-box and postcode-to-region queries, and ddb_ serves the
            // regioninfo and clusters queries, so each statement below must be prepared on the
            // connection it is paired with here.
            odb_ = odb;
            ddb_ = ddb;
            // The normalized country name becomes the last name yielded by GetAncestorNames, so
            // the country can match a query word as the top of every region chain.
            countryString_ = StringUtil.Normalize(CountryToString.ToString(country));
            
            // When either connection is null no statement is prepared and all statement fields
            // stay null, so only the cache-free members of this class can be used on such an
            // instance.
            if (odb != null && ddb != null)
            {
                selectRegionLocationStatement_ =
                    odb_.Prepare(DrillDownGeocoderSchema.SelectRegionLocation);
                // Lists regions whose searchname lies in the half-open range from @rname up to,
                // but not including, @rname2. Callers bind @rname2 to the lexical increment of
                // @rname.
                selectRegionInRangeStatement_ = ddb_.Prepare(
                    "SELECT regionid, parentid, name, level from regioninfo WHERE searchname >= @rname AND searchname < @rname2");
                selectRegionExactStatement_ = ddb_.Prepare(
                    "SELECT regionid, parentid, name, level from regioninfo WHERE searchname = @rname");
                selectRegionNameStatment_ = ddb_.Prepare(
                    "SELECT parentid, name, level from regioninfo WHERE regionid = @rid");
                // Postcode prefixes map to fake zips and then to region-level rows. The bound
                // value carries a trailing '%', so LIKE matches every stored prefix that begins
                // with the cleaned postcode.
                selectCloseRegionsStatement_ = odb_.Prepare(
                    "SELECT rli.* from pctofakezip pc INNER JOIN rlidtofakezip fz ON pc.fakezip = fz.fakezip INNER JOIN regionlevelinfo rli ON rli.id = fz.rlid WHERE pc.prefix like @postcode");
                // Same join as the direct query but through the nearby table, capped at 50 rows.
                selectCloseRegionNearbyStatement_ = odb_.Prepare(
                    "SELECT rli.* from pctofakezip pc INNER JOIN rlidnearbyfakezip fz ON pc.fakezip = fz.fakezip INNER JOIN regionlevelinfo rli ON rli.id = fz.rlid WHERE pc.prefix like @postcode limit 50");

                // Returns (clusterid, regionid) pairs for a searchname range. FindRegionsInRange
                // reads the columns in that order.
                selectRegionRangeStatement_ = ddb.Prepare(
                    "SELECT cl.clusterid, ri.regionid from clusters cl INNER JOIN regioninfo ri ON cl.regionid = ri.regionid WHERE ri.searchname >= @rname AND ri.searchname < @rname2");
                // Exact searchname match that also returns parentid, so FindExactRegions can check
                // the ancestor chain against the remaining query parts.
                selectRegionExactSpecialStatement_ = ddb.Prepare(
                    "SELECT cl.clusterid, ri.regionid, ri.parentid from clusters cl INNER JOIN regioninfo ri ON cl.regionid = ri.regionid WHERE ri.searchname = @rname");
            }
        }
        #endregion // Constructor

        #region Private Data Members

        private const int c_MaxCachedTokens = 1000;
        private const int c_MaxCachedRegions = 1000;
        private const int c_MaxStringLookups = 0x14;
        private const int c_MaxCachedBoundingBoxes = 0x32;

        /// <summary>
        /// Caches regionId to (name, parentId) for GetNameAndParent, capped at c_MaxCachedTokens
        /// entries.
        /// </summary>
        private BoundedCache<int, Zennetia.GeoBase.Pair<string, int>> allLookups =
            new BoundedCache<int, Pair<string, int>>(c_MaxCachedTokens);

        /// <summary>
        /// Caches regionId to BoundingBox, capped at c_MaxCachedRegions. A region without a
        /// location row is never stored, so it is queried again on every call.
        /// </summary>
        private BoundedCache<int, BoundingBox> boundingBoxLookups =
            new BoundedCache<int, BoundingBox>(c_MaxCachedRegions);

        /// <summary>
        /// Postcode to region ids from the direct fake-zip join. The nearby cache on the next field
        /// is kept separate because the two queries return different sets for the same postcode.
        /// </summary>
        private BoundedCache<string, Set<int>> closeRegionCache =
            new BoundedCache<string, Set<int>>(c_MaxStringLookups);

        private BoundedCache<string, Set<int>> closeRegionCacheNearby =
            new BoundedCache<string, Set<int>>(c_MaxStringLookups);

        /// <summary>
        /// Keyed by centre name, town and both bounding-box corners. See GetCityLocation.
        /// </summary>
        private BoundedCache<string, LatLon> locationLookup =
            new BoundedCache<string, LatLon>(c_MaxCachedBoundingBoxes);
        
        private PreparedStatement selectRegionLocationStatement_;
        private PreparedStatement selectRegionInRangeStatement_;
        private PreparedStatement selectRegionExactStatement_;
        private PreparedStatement selectRegionNameStatment_;
        private PreparedStatement selectCloseRegionsStatement_;
        private PreparedStatement selectCloseRegionNearbyStatement_;

        private PreparedStatement selectRegionRangeStatement_;
        private PreparedStatement selectRegionExactSpecialStatement_;

        private DBConnection odb_;
        private DBConnection ddb_;

        private string countryString_;
        #endregion // Private Data Members

        /// <summary>
        /// Each call returns a new cursor with its own token list and position. Only the statements
        /// and caches are shared with this geocoder.
        /// </summary>
        public override AutocompleteGeocoderBase.ISearchSession CreateSearchSession()
        {
            return new RegionSearchCursor(this);
        }

        public override AutocompleteGeocoderBase.IStreetIndexSearch CreateStreetIndexSearch()
        {
            return new StringBTreeSearchCursor(this);
        }

        public SearchResult SearchCandidates(string text, bool isPrefix, AutocompleteQuery searchRequest, LatLon position,
            AutocompleteGeocoder.SearchDepth searchDepth, ICountedItem searchState, CancelSource.CancellationFlag options,
            AutocompleteGeocoderBase.SearchLimit budget, AutocompleteGeocoder.ExcludedResults excludedResults,
            CachedStreetData result, int maxResults, Func<List<CachedStreetData>, bool> continueCallback)
        {
            // The `as` cast leaves filter null when searchState is not an OffsetFilter, and that
            // null is passed to the B-tree search unchanged.
            StringBTreeSearcher.OffsetFilter filter = searchState as StringBTreeSearcher.OffsetFilter;
            List<CachedStreetData> matches = new List<CachedStreetData>();
            // The validator ignores its flag arguments and sets all three out values to false or
            // null. Acceptance depends only on whether some query variant matches the candidate's
            // regions.
            CachedStreetData.RegionValidator matchAcceptor =
                (CachedStreetData candidate, string candidateText, bool firstFlag, bool secondFlag, out bool firstResult, out bool secondResult, out CachedStreetData.CachedMatch cachedMatch) =>
                {
                    firstResult = false;
                    secondResult = false;
                    cachedMatch = null;
                    return MatchesQueryRegions(searchRequest, candidate);
                };
            // A prefix search happens only when the query is a plain street query and the token
            // itself is a prefix. In every other case the index is searched for an exact match.
            bool isPrefixSearch = searchRequest.IsPlainStreetQuery && isPrefix;
            // Runs once per index row. Each row is described by its offset, and its streets are
            // expanded by BuildOutcome into the shared matches list. The callback returns the
            // number of individual streets so the searcher can account for them.
            StringBTreeSearcher.RowCallback rowCallback = (StringBTreeSearchRow row, out SearchResult rowResult) =>
            {
                BTreeRowContext context = new BTreeRowContext
                {
                    Offset = row.Offset,
                    Address = searchRequest.SubStreet,
                    IsPrefix = isPrefixSearch
                };
                AutocompleteGeocoderBase.SearchOutcome outcome = BuildOutcome(context, searchRequest, options, budget, excludedResults, result, matches,
                    matchAcceptor, (data, ignored) => { }, continueCallback);
                rowResult = outcome.Result;
                return outcome.NumberOfIndividualStreets;
            };

            using (StringBTreeSearcher searcher = new StringBTreeSearcher())
            {
                // The row limit passed is int.MaxValue. The final lambda hands the accumulated
                // matches to continueCallback when the searcher asks whether to go on.
                return searcher.Search(RepositoryId, IndexName, isPrefixSearch ? StringSearchFlags.None : StringSearchFlags.ExactMatch,
                    text, filter, int.MaxValue, rowCallback, () => continueCallback(matches));
            }
        }

        /// <summary>
        /// Variants are tried in query order, and the first one that passes all three checks wins.
        /// Its RegionMatchSet and postcode are written onto data, so a later variant never
        /// overwrites an earlier winner.
        /// </summary>
        private static bool MatchesQueryRegions(AutocompleteQuery query, CachedStreetData data)
        {
            RegionMatchSet match = null;
            foreach (AutocompleteQuery.QueryVariant variant in query.QueryVariants)
            {
                bool matched = AutocompleteGeocoder.HasStreetMatch(variant.Postcode, data)
                    && AutocompleteGeocoder.MatchRegionWords(variant.Parts, data.RegionNames, data.RegionTokens, data.Country, out match);
                // The street-number check runs only after the postcode and region-word checks
                // succeed. A variant can still fail here, and the loop then moves on to the next
                // variant.
                if (matched && ValidateStreetNumber(query, query.SubStreet, data, null))
                {
                    data.Match = match;
                    data.Region = variant.Postcode;
                    return true;
                }
            }
            return false;
        }

        public override ICountedItem StartSearch(AutocompleteQuery query, LatLon position, Country country,
            AutocompleteGeocoder.SearchDepth searchDepth, CancelSource.CancellationFlag options)
        {
            // The candidate cluster ids become the offset filter that SearchCandidates later
            // receives as searchState.
            return new StringBTreeSearcher.OffsetFilter(GetCandidateRegionIds(query, position, country, options));
        }

        public override bool IsSearchComplete(ICountedItem searchState)
        {
            StringBTreeSearcher.OffsetFilter filter = searchState as StringBTreeSearcher.OffsetFilter;
            // Reports completion when there is no search state, or when the filter holds only the
            // -1 entry added by AddNearbyRegionIds and this country has no string index. This
            // relies on searchState being an OffsetFilter whenever it is not null.
            return searchState == null || filter.Offsets.Length == 1 && filter.Offsets[0] == -1 && !HasStringIndex();
        }

        private Set<int> GetCandidateRegionIds(AutocompleteQuery query, LatLon position, Country country, CancelSource.CancellationFlag options)
        {
            Set<int> regionIds = new Set<int>();
            bool hasIndex = HasStringIndex();
            // hasEmptyVariant is true when at least one variant has no region parts, and
            // allVariantsEmpty is true only when every variant has none.
            bool hasEmptyVariant = ArrayUtils.Any<AutocompleteQuery.QueryVariant>(query.QueryVariants, variant => variant.Parts.Count == 0);
            bool allVariantsEmpty = ArrayUtils.All<AutocompleteQuery.QueryVariant>(query.QueryVariants, variant => variant.Parts.Count == 0);
            // A variant names the country when its single part, once normalized, is a prefix of
            // the country's lower-case name. For example, "ger" against "germany" passes.
            bool namesCountry = ArrayUtils.Any<AutocompleteQuery.QueryVariant>(query.QueryVariants,
                variant => variant.Parts.Count == 1
                    && CountryToString.GetLowerName(country).StartsWith(StringUtil.Normalize(variant.Parts[0]), StringComparison.Ordinal));

            // Region lookup by name is skipped when no variant has region words. It is also
            // skipped when a string index exists and some variant is empty or only names the
            // country. In those cases candidates come from the caller's position instead.
            if (allVariantsEmpty || hasIndex && (namesCountry || hasEmptyVariant))
            {
                AddNearbyRegionIds(regionIds, position, options);
            }
            else
            {
                List<Pair<int, int>> found = FindQueryRegions(query, options);
                // More than 1000 matching regions is treated as too broad when an index exists,
                // and the search falls back to the regions around the position.
                if (found.Count > 1000 && hasIndex)
                {
                    AddNearbyRegionIds(regionIds, position, options);
                }
                else if (!position.Equals(LatLon.Empty))
                {
                    // With a known position, each found pair is ranked by the distance from the
                    // position to the bounding box of its region id (pair.second). The cluster ids
                    // (pair.first) are then added in ascending distance order.
                    List<Pair<int, double>> distances = new List<Pair<int, double>>();
                    foreach (Pair<int, int> pair in found)
                    {
                        BoundingBox bounds = GetBoundingBox(pair.second);
                        distances.Add(new Pair<int, double>(pair.first, AutocompleteGeocoder.GetDistanceToBoundingBox(bounds, position)));
                    }
                    distances.Sort((left, right) => left.second.CompareTo(right.second));
                    regionIds.AddRange(distances.ConvertAll(pair => pair.first));
                }
                else
                {
                    regionIds.AddRange(found.ConvertAll(pair => pair.first));
                }
            }
            return regionIds;
        }

        /// <summary>
        /// Adds the clusters of the regions containing the position, when one is given. It then
        /// always adds -1, so the resulting filter is never empty.
        /// </summary>
        private void AddNearbyRegionIds(Set<int> regionIds, LatLon position, CancelSource.CancellationFlag options)
        {
            if (position != LatLon.Empty)
            {
                regionIds.AddRange(GetRegionsAround(position, options).ConvertAll(pair => pair.first));
            }
            regionIds.Add(-1);
        }

        private List<Pair<int, int>> GetRegionsAround(LatLon position, CancelSource.CancellationFlag options)
        {
            // The position is reverse-geocoded, empty region names are dropped and the rest are
            // lower-cased. FindExactRegions then matches the first name exactly and checks that
            // the following names appear among its ancestors.
            Address address = GeoCoder.ReverseGeoCode(position);
            if (address != null)
            {
                string[] regions = ArrayUtils.FindAll<string>(address.Regions, region => !string.IsNullOrEmpty(region));
                regions = ArrayUtils.ConvertAll<string, string>(regions, region => region.ToLower());
                return FindExactRegions(new List<string>(regions), options);
            }
            return new List<Pair<int, int>>();
        }

        private List<Pair<int, int>> FindQueryRegions(AutocompleteQuery query, CancelSource.CancellationFlag options)
        {
            List<Pair<int, int>> results = new List<Pair<int, int>>();
            // Monitor locks are re-entrant, so the lock(this) taken again inside the helper
            // methods does not block this thread.
            lock (this)
            {
                foreach (AutocompleteQuery.QueryVariant variant in query.QueryVariants)
                {
                    if (variant.Parts.Count > 0)
                    {
                        // Variants are cloned because ShiftLastWord rewrites Parts, and the
                        // query's own variants must stay intact for later matching.
                        AutocompleteQuery.QueryVariant working = variant.Clone();
                        bool found = false;
                        bool shifted = false;
                        // Words move one at a time from the end of Parts[0] into Parts[1] until a
                        // lookup succeeds or Parts[0] is empty. For example, ["main street
                        // london"] is first range-searched. Next comes ["main street","london"],
                        // looked up exactly with "london" checked against ancestors, then
                        // ["main","street london"]. After that, Parts[0] becomes empty and the
                        // loop stops.
                        while (!found && (!shifted || working.Parts[0].Length > 0))
                        {
                            // A single part is searched as a searchname range. Once a second part
                            // exists, the first part must match exactly and the rest must match
                            // its ancestors.
                            if (working.Parts.Count == 1)
                            {
                                found = FindRegionsInRange(results, working, options);
                            }
                            else
                            {
                                found = FindExactRegions(results, working, options);
                            }
                            if (!found)
                            {
                                ShiftLastWord(working, shifted);
                                shifted = true;
                            }
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// On the first shift the removed word becomes a new Parts[1]. On later shifts it is
        /// prepended to the existing Parts[1]. When Parts[0] has no space left, RemoveLastWord
        /// empties it and returns an empty word, so nothing is inserted.
        /// </summary>
        private void ShiftLastWord(AutocompleteQuery.QueryVariant variant, bool appendToNext)
        {
            string remaining = variant.Parts[0];
            string lastWord = RemoveLastWord(ref remaining);
            variant.Parts[0] = remaining;
            if (remaining.Length > 0)
            {
                if (appendToNext)
                {
                    variant.Parts[1] = string.Format("{0} {1}", lastWord, variant.Parts[1]);
                    return;
                }
                variant.Parts.Insert(1, lastWord);
            }
        }

        private bool FindRegionsInRange(List<Pair<int, int>> results, AutocompleteQuery.QueryVariant variant, CancelSource.CancellationFlag options)
        {
            bool found = false;
            lock (this)
            {
                try
                {
                    // The range runs from the part up to its lexical increment, and every row in
                    // it is collected as a (clusterId, regionId) pair.
                    selectRegionRangeStatement_.Bind("rname", variant.Parts[0]);
                    selectRegionRangeStatement_.Bind("rname2", StringUtil.LexicalIncrement(variant.Parts[0]));
                    while (selectRegionRangeStatement_.Read())
                    {
                        // On cancellation the rows already read are kept, and found reports
                        // whether any arrived before the stop.
                        if (options.IsCancelled)
                        {
                            break;
                        }
                        int clusterId = selectRegionRangeStatement_.ReadInt(0);
                        int regionId = selectRegionRangeStatement_.ReadInt(1);
                        found = true;
                        results.Add(new Pair<int, int>(clusterId, regionId));
                    }
                }
                finally
                {
                    // Reset runs even after an exception, so the next caller can bind the shared
                    // statement again.
                    selectRegionRangeStatement_.Reset();
                }
            }
            return found;
        }

        private bool FindExactRegions(List<Pair<int, int>> results, AutocompleteQuery.QueryVariant variant, CancelSource.CancellationFlag options)
        {
            List<Pair<int, int>> found = FindExactRegions(variant.Parts, options);
            results.AddRange(found);
            return found.Count > 0;
        }

        /// <summary>
        /// Only parts[0] is bound. The remaining parts act as a filter through MatchesAncestors, so
        /// a region is kept only if its ancestor names and the country account for those words.
        /// </summary>
        private List<Pair<int, int>> FindExactRegions(List<string> parts, CancelSource.CancellationFlag options)
        {
            List<Pair<int, int>> results = new List<Pair<int, int>>();
            lock (this)
            {
                try
                {
                    selectRegionExactSpecialStatement_.Bind("rname", parts[0]);
                    while (selectRegionExactSpecialStatement_.Read())
                    {
                        if (options.IsCancelled)
                        {
                            break;
                        }
                        int clusterId = selectRegionExactSpecialStatement_.ReadInt(0);
                        int regionId = selectRegionExactSpecialStatement_.ReadInt(1);
                        int parentId = selectRegionExactSpecialStatement_.ReadInt(2);
                        if (MatchesAncestors(parts, parentId))
                        {
                            results.Add(new Pair<int, int>(clusterId, regionId));
                        }
                    }
                }
                finally
                {
                    selectRegionExactSpecialStatement_.Reset();
                }
            }
            return results;
        }

        private bool MatchesAncestors(List<string> parts, int regionId)
        {
            IEnumerable<string> names = GetAncestorNames(regionId);
            // The trailing argument 1 is passed through to MatchRegionWords unchanged. The names
            // are produced lazily, so ancestor lookups run only as far as the matcher enumerates
            // them.
            return AutocompleteGeocoder.MatchRegionWords(parts, names, SearchCountry, 1);
        }

        private IEnumerable<string> GetAncestorNames(int regionId)
        {
            // Walks the parent chain from the given region until it reaches the parent id -1,
            // yielding each name nearest first. The country string always comes last.
            while (regionId != -1)
            {
                Pair<string, int> record = GetNameAndParent(regionId);
                yield return record.first;
                regionId = record.second;
            }
            yield return countryString_;
        }

        private string IndexName
        {
            // The index name is the fixed prefix plus the country's raw name, so every country is
            // searched in its own index.
            get { return "ddgc_stringbtree_" + CountryToString.GetRawName(SearchCountry); }
        }

        private bool HasStringIndex()
        {
            return StringBTreeSearcher.HasIndex(RepositoryId, IndexName);
        }

        public override bool UsesStreetNumbers
        {
            get { return true; }
        }

        public override bool UsesFuzzyMatching
        {
            get { return false; }
        }

        /// <summary>
        /// Returns character offsets in QueryStart where the query could be split. If the query
        /// holds a type-after word before its last token, the offsets of the tokens that follow
        /// such words are returned. Otherwise every token start except the first is returned.
        /// </summary>
        public override List<int> GetMatchingIndexes(AutocompleteQuery query)
        {
            List<int> ret = new List<int>();
            string searchQuery = query.QueryStart;

            var queryTokens = searchQuery.Split(' ');
            var tokenList = new List<string>(queryTokens);
            tokenList.RemoveAll(v => string.IsNullOrEmpty(v));

            // When QueryStart holds no non-empty token the list is empty, and no split is offered.
            bool last_token_IsType = tokenList.Count > 0 && TypeAfterDetector.IsAfter(tokenList[tokenList.Count - 1]);
            // A street number combined with the TypeAfter format flag rules out any split.
            bool number_with_type_after = query.StreetNumber != null && (query.FormatFlags & InputFlags.TypeAfter) != InputFlags.None;

            // An empty list is returned when the query has fewer than two tokens. It is also empty
            // when the last token is a type-after word and either the first variant has region
            // parts or the query has fewer than three tokens.
            if (number_with_type_after || (last_token_IsType && (query.FirstVariant.Parts.Count > 0 || tokenList.Count < 3)) || tokenList.Count < 2)
            {
                return ret;
            }

            var indexes = new List<int>();

            for (int i=0; i<tokenList.Count; ++i)
            {
                // Each token is searched for from just past the previous one, so repeated words
                // get distinct offsets. For example, with "abc  def ghi" the search for "def"
                // starts at 0+3+1=4 and finds 5, and "ghi" is found at 9.
                indexes.Add(searchQuery.IndexOf(tokenList[i], i > 0 ? (indexes[i - 1] + tokenList[i - 1].Length + 1) : 0, StringComparison.Ordinal));
            }

            for (int i = 0; i < tokenList.Count - 1; ++i)
            {
                // The last token is excluded from this scan, so a type word at the end never
                // yields an offset past the end of the list.
                if (TypeAfterDetector.IsAfter(tokenList[i]))
                {
                    ret.Add(indexes[i + 1]);
                }
            }

            if (ret.Count == 0)
            {
                // No type word to split after, so every token boundary is offered. In the example
                // above this gives [5, 9].
                for (int i = 1; i < tokenList.Count; i++)
                {
                    ret.Add(indexes[i]);
                }
            }
        
            return ret;
        }

        /// <summary>
        /// Tries the whole PrimaryQuery first, then drops trailing words until some region matches.
        /// depth stays -1 for a whole-query match. Otherwise it is the length of the text that
        /// matched, and the query is replaced by query.AtOffset(depth).
        /// </summary>
        internal List<RegionRecord> BuildRegionCandidates(ref AutocompleteQuery query, LatLon position)
        {
            string text = query.PrimaryQuery;
            List<RegionRecord> records = new List<RegionRecord>();
            int depth = -1;
            while (text.Length > 0)
            {
                // The range (prefix-style) lookup is used only for plain street queries and only
                // on the first, untrimmed attempt. Every shortened text must match a searchname
                // exactly.
                records = FindRegions(text, query.IsPlainStreetQuery && depth < 0, position);
                if (records.Count > 0)
                {
                    foreach (RegionRecord record in records)
                    {
                        record.depth = depth;
                    }
                    break;
                }
                // For example, "london road" with no match becomes "london" with depth 6. If
                // "london" matches, its records get depth 6 and the query moves to offset 6.
                RemoveLastWord(ref text);
                depth = text.Length;
            }
            // Trimming down to nothing also leaves depth at 0, so the query is still moved to
            // offset 0 even though an empty list is returned.
            if (depth >= 0)
            {
                query = query.AtOffset(depth);
            }
            return records;
        }

        /// <summary>
        /// Splits at the last space and trims the spaces around the split. A text with no space, or
        /// whose only space is at index 0, becomes empty, and an empty string is returned as the
        /// word.
        /// </summary>
        private string RemoveLastWord(ref string text)
        {
            int index = text.LastIndexOf(' ');
            string head = index > 0 ? text.Substring(0, index).TrimEnd() : string.Empty;
            string tail = index > 0 ? text.Substring(index + 1).TrimStart() : string.Empty;
            text = head;
            return tail;
        }

        /// <summary>
        /// correct selects the searchname range query, and otherwise the exact query is used. Both
        /// statements are reset in finally because the method cannot tell from there which one was
        /// bound.
        /// </summary>
        private List<RegionRecord> FindRegions(string searchWord, bool correct, LatLon latLon)
        {
            lock (this)
            {
                try
                {
                    PreparedStatement statement;
                    if (correct)
                    {
                        selectRegionInRangeStatement_.Bind("rname", searchWord);
                        selectRegionInRangeStatement_.Bind("rname2", StringUtil.LexicalIncrement(searchWord));
                        statement = selectRegionInRangeStatement_;
                    }
                    else
                    {
                        selectRegionExactStatement_.Bind("rname", searchWord);
                        statement = selectRegionExactStatement_;
                    }

                    List<RegionRecord> resultTokens = new List<RegionRecord>();
                    while (statement.Read())
                    {
                        RegionRecord regionResult = new RegionRecord();
                        regionResult.regionId = statement.ReadInt(0);
                        regionResult.parentId = statement.ReadInt(1);
                        regionResult.name = statement.ReadText(2);
                        regionResult.level = statement.ReadInt(3);
                        // Each row needs its bounding box. Rows whose region has no location row
                        // get null bounds and are dropped from the results.
                        regionResult.bounds = GetBoundingBox(regionResult.regionId);

                        if (regionResult.bounds != null)
                        {
                            regionResult.distance = AutocompleteGeocoder.GetDistanceToBoundingBox(regionResult.bounds, latLon);
                            resultTokens.Add(regionResult);
                        }
                    }
                    // Distances are computed for every row, but the list is sorted nearest first
                    // only when a real position was given. Otherwise it keeps the database order.
                    if (!latLon.Equals(LatLon.Empty))
                    {
                        resultTokens.Sort((left, right) => left.distance.CompareTo(right.distance));
                    }
                    return resultTokens;
                }
                finally
                {
                    selectRegionInRangeStatement_.Reset();
                    selectRegionExactStatement_.Reset();
                }
            }
        }

        /// <summary>
        /// Returns null when the region has no location row. The cache is checked once without the
        /// lock and again under it, so two threads racing on the same id add it only once.
        /// </summary>
        public BoundingBox GetBoundingBox(int regionId)
        {
            BoundingBox ret = null;
            if (boundingBoxLookups.TryGetValue(regionId, out ret))
            {
                return ret;
            }
            lock (this) {
                try {
                    if (!boundingBoxLookups.TryGetValue(regionId, out ret)) {
                        selectRegionLocationStatement_.Bind("rid", regionId);
                        if (selectRegionLocationStatement_.Read()) {
                            // The stored 64-bit values are reinterpreted as unsigned before
                            // building LatLon, and the box is built from the two corner points.
                            LatLon minPoint = new LatLon((ulong) selectRegionLocationStatement_.ReadInt64(0));
                            LatLon maxPoint = new LatLon((ulong) selectRegionLocationStatement_.ReadInt64(1));
                            ret = BoundingBox.FromPoints(new LatLon[] {minPoint, maxPoint});
                            boundingBoxLookups.Add(regionId, ret);
                        }
                    }
                } finally {
                    selectRegionLocationStatement_.Reset();
                }
                return ret;
            }
        }

        /// <summary>
        /// Collects names from regionId upward, nearest first, stopping at a negative id or a
        /// missing name. Callers pass a parent id, so the last element is the topmost stored
        /// ancestor.
        /// </summary>
        private string[] GetParentNames(int regionId) {
            var ret = new List<string>();
            
            while (regionId >= 0) {
                var record = GetNameAndParent(regionId);

                if (record.first == null) {
                    break;
                }

                regionId = record.second;
                ret.Add(record.first);
            }

            return ret.ToArray();
        }

        // Retrieve name of region and the ID of its parent.
        private Pair<string, int> GetNameAndParent(int regionId) {
            Pair<string, int> ret;

            // Unlike GetBoundingBox, the cache is not checked again after the lock is taken, so
            // two threads can both query the same id.
            if (allLookups.TryGetValue(regionId, out ret)) {
                return ret;
            }
            
            lock (this) {
                try {
                    selectRegionNameStatment_.Bind("rid", regionId);
                    // If several rows share the id, the last one read wins. The result is added to
                    // the cache whether or not a row was found.
                    while (selectRegionNameStatment_.Read()) {
                        // Column 0 is parentid and column 1 is name, following the SELECT order.
                        string name = selectRegionNameStatment_.ReadText(1);
                        int parentId = selectRegionNameStatment_.ReadInt(0);
                        ret = new Pair<string, int>(name, parentId);
                    }
                    allLookups.Add(regionId, ret);
                } finally {
                    selectRegionNameStatment_.Reset();
                }
            }

            return ret;
        }

        /// <summary>
        /// Reports whether regionId is among the regions reached from the postcode through the
        /// direct table or, unless directOnly is set, the nearby table.
        /// </summary>
        public override bool MatchesAddressPart(string postcode, int regionId, bool directOnly)
        {
            Set<int> direct = GetPostcodeRegionIds(postcode, true);
            Set<int> nearby = directOnly ? new Set<int>() : GetPostcodeRegionIds(postcode, false);
            if (!direct.Contains(regionId) && !nearby.Contains(regionId))
            {
                return false;
            }
            return true;
        }

        private Set<int> GetPostcodeRegionIds(string postcode, bool direct)
        {
            // The direct and nearby lookups share this code but use separate caches and
            // statements, chosen by the same flag.
            var source = direct ? closeRegionCache : closeRegionCacheNearby;

            Set<int> results;
            if (source.TryGetValue(postcode, out results) == false)
            {
                var statement = direct ? selectCloseRegionsStatement_ : selectCloseRegionNearbyStatement_; 
                lock (this)
                {
                    try
                    {
                        results = new Set<int>();
                        // Spaces are removed and letters upper-cased before the '%' wildcard is
                        // appended. For example, "ab1 2" becomes "AB12%", which matches every
                        // stored prefix starting with AB12.
                        var pattern = postcode.Replace(" ", string.Empty).ToUpper() + "%";
                        statement.Bind("postcode", pattern);
                        while (statement.Read())
                        {
                            // The query selects rli.*, so every column except the one named "id"
                            // is read as an integer region id. All values from all rows end up in
                            // one set.
                            for (int i = 0, l = statement.NumColumns; i < l; ++i)
                            {
                                if (statement.ColumnName(i) != "id")
                                {
                                    results.Add(statement.ReadInt(i));
                                }
                            }
                        }
                        source.Add(postcode, results);
                    }
                    finally
                    {
                        statement.Reset();
                    }
                }
            }

            return results;
        }

        internal LatLon GetCityLocation(string centreName, string town, BoundingBox range)
        {
            // The two corners are concatenated without a separator. The key still changes whenever
            // either corner changes.
            var key = centreName + "," + town + "," + range.P1.AsInt64 + range.P2.AsInt64 ;
            LatLon ret;
            if(locationLookup.TryGetValue(key, out ret) == false)
            {
                lock (this)
                {
                    // The marshal call is made under the instance lock. Its result is cached even
                    // when it is not inside the range, and RevGeoCodeRegion checks that
                    // afterwards.
                    ret = GBMarshalHelper.GetCityLocation(new int[] { (int)RepositoryId }, centreName, town, SearchCountry, range);
                    locationLookup.Add(key, ret);
                }
            }

            return ret;
        }

        /// <summary>
        /// A query is excluded when it has a street number, carries the TypeAfter flag, and its
        /// primary text is recognised as a type-before form.
        /// </summary>
        internal override bool IsExcluded(AutocompleteQuery query)
        {
            return (query.FormatFlags & InputFlags.TypeAfter) > InputFlags.None
                && query.StreetNumber != null && TypeBeforeDetector.IsBefore(query.PrimaryQuery);
        }

        public override void GetQueryPossibilities(AutocompleteQuery query, out List<NameParsing.NameToken> searchTokens, out Set<NameParsing.NameToken> lookupTokens)
        {
            Set<string> tokensWithoutTypes;
            string[] beforeTypesWithoutNumber;
			
            // When the sanitiser cannot split the query, a fallback is used. Both lists hold
            // PrimaryQuery, and a lower-cased QueryStart is added to them when the query has a
            // street number, the TypeBefore flag and a type word.
            if (!TypeBeforeDetector.GetSanitisedBefore(query.PrimaryQuery, out beforeTypesWithoutNumber, out tokensWithoutTypes))
            {
                tokensWithoutTypes = new Set<string>();
                if ((query.FormatFlags & InputFlags.TypeBefore) > InputFlags.None
                    && query.StreetNumber != null
                    && TypeAfterDetector.ContainsType(query.PrimaryQuery))
                {
                    beforeTypesWithoutNumber = new string[] {
                        query.QueryStart.ToLower(),
                        query.PrimaryQuery
                    };

                    tokensWithoutTypes.Add(query.QueryStart.ToLower());
                } else {
                    beforeTypesWithoutNumber = new String[] { query.PrimaryQuery };
                }
                tokensWithoutTypes.Add(query.PrimaryQuery);
            }

            // lookupTokens, expanded from the type-stripped tokens, become the postcode texts of
            // the search data. searchTokens, from the before-type forms, drive one index search
            // each.
            lookupTokens = new Set<NameParsing.NameToken>();
            foreach (var token in tokensWithoutTypes)
            {
                lookupTokens.AddRange(TypeAfterDetector.GetTypeLookups(token, query.IsPlainStreetQuery));
            }

            List<NameParsing.NameToken> typesBefore =
                new List<NameParsing.NameToken>();

            foreach (var s in beforeTypesWithoutNumber)
            {
                typesBefore.AddRange(TypeAfterDetector.GetTypeLookups(s, query.IsPlainStreetQuery));
            }

            searchTokens = typesBefore;
        }

        public override string GetFormattedAddress(CachedStreetData data, 
            AutocompleteQuery query)
        {
            // Returns null when the data already carries a valid numbered primary unit whose type
            // word the query lacks. Otherwise it returns the primary unit, which can itself be
            // null.
            return HasExistingSearchRowsWithTypeBoosting(query, data) ? null : data.Locality.PrimaryUnit;
        }

        private bool HasExistingSearchRowsWithTypeBoosting(AutocompleteQuery query, CachedStreetData data)
        {
            AddressRange locality = data.Locality;
            string typeToken = locality.PrimaryUnit;
            if (typeToken != null)
            {
                // Type boosting applies only when the data has a primary unit and a valid location
                // for its unit number.
                if (data.GetLocation(locality.PrimaryUnitNumber).IsValid)
                {
                    // If both flags are set, TypeBefore is tested first. The type token must begin
                    // a name that has a leading number and must be missing from the start of the
                    // query. The TypeAfter branch mirrors this at the end of the text.
                    if ((query.FormatFlags & InputFlags.TypeBefore) > InputFlags.None)
                    {
                        return typeToken != null 
                            && !query.PrimaryQuery.StartsWith(typeToken, StringComparison.Ordinal) 
                            && AutocompleteGeocoderBase.LeadingNumberPattern.Match(data.NormalizedName).Success 
                            && data.NormalizedName.StartsWith(typeToken, StringComparison.Ordinal);
                    }
                    else if ((query.FormatFlags & InputFlags.TypeAfter) > InputFlags.None)
                    {
                        return typeToken != null 
                            && !query.PrimaryQuery.EndsWith(typeToken, StringComparison.Ordinal) 
                            && AutocompleteGeocoderBase.TrailingNumberPattern.Match(data.NormalizedName).Success 
                            && data.NormalizedName.EndsWith(typeToken, StringComparison.Ordinal);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Each statement is reset before disposal, and each connection is closed once its
        /// statements are done. The base class is released last in every case, including when
        /// disposing is false.
        /// </summary>
        internal override void ReleaseResources(bool disposing) {
            if (disposing) {
                selectRegionLocationStatement_.Reset();
                selectRegionLocationStatement_.Dispose();
                selectCloseRegionsStatement_.Reset();
                selectCloseRegionsStatement_.Dispose();
                selectCloseRegionNearbyStatement_.Reset();
                selectCloseRegionNearbyStatement_.Dispose();
                odb_.Close();
                odb_.Dispose();

                selectRegionInRangeStatement_.Reset();
                selectRegionInRangeStatement_.Dispose();
                selectRegionExactStatement_.Reset();
                selectRegionExactStatement_.Dispose();
                selectRegionNameStatment_.Reset();
                selectRegionNameStatment_.Dispose();
                selectRegionRangeStatement_.Reset();
                selectRegionRangeStatement_.Dispose();
                selectRegionExactSpecialStatement_.Reset();
                selectRegionExactSpecialStatement_.Dispose();
                ddb_.Close();
                ddb_.Dispose();
            }

            base.ReleaseResources(disposing);
        }

        /// <summary>
        /// Holds the search tokens from the last RunSearch call and an index into them. The owner
        /// calls Search while WaitForCompletion is stepping through those tokens.
        /// </summary>
        private class RegionSearchCursor : AutocompleteGeocoderBase.ISearchSession, IDisposable
        {
            private int index_;
            private DatabaseAutocompleteGeocoder owner_;
            private List<NameParsing.NameToken> tokens_
                = new List<NameParsing.NameToken>();

            public RegionSearchCursor(DatabaseAutocompleteGeocoder owner)
            {
                owner_ = owner;
            }

            public void RunSearch(AutocompleteQuery query, AutocompleteGeocoder.AllowedMatches allowedMatches, ref CachedStreetData location)
            {
                Set<NameParsing.NameToken> lookups;
                // tokens_ is replaced on every run, so results from an earlier query do not carry
                // over.
                owner_.GetQueryPossibilities(query, out tokens_, out lookups);

                // A new search is created the first time. On later runs the existing data only has
                // its postcodes replaced by the new lookup texts.
                if (location == null)
                {
                    location = owner_.CreateSearch(
                        ArrayUtils.ConvertAll<NameParsing.NameToken, string>(lookups, token => token.Text),
                        query, allowedMatches);
                }
                else
                {
                    location.SetPostcodes(ArrayUtils.ConvertAll<NameParsing.NameToken, string>(lookups, token => token.Text), true);
                }

                index_ = 0;
            }

            /// <summary>
            /// index_ advances only after step succeeds. When step returns false the cursor stays
            /// on the same token, so a later call retries it.
            /// </summary>
            public bool WaitForCompletion(Func<bool> step)
            {
                while (index_ < tokens_.Count)
                {
                    if (step() == false)
                    {
                        return false;
                    }

                    index_++;
                }

                return true;
            }

            public SearchResult Search(
                AutocompleteQuery query, LatLon position, AutocompleteGeocoder.SearchDepth searchDepth, AutocompleteGeocoder.AllowedMatches allowedMatches,
                ICountedItem searchState, CancelSource.CancellationFlag options, AutocompleteGeocoderBase.SearchLimit budget,
                AutocompleteGeocoder.ExcludedResults excludedResults, CachedStreetData result, int maxResults, int maxOperations, int costDivisor,
                Func<AutocompleteGeocoderBase.IStreetIndexSearch> createIndexSearch, Func<List<CachedStreetData>, bool> continueCallback)
            {
                // Valid only while index_ is below tokens_.Count, which WaitForCompletion ensures
                // before calling step.
                var token = tokens_[index_];
                return owner_.SearchCandidates(token.Text, token.IsPrefix, query,
                    position, searchDepth, searchState, options, budget, excludedResults, result, maxResults,
                    continueCallback);
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// One regioninfo row plus derived data. distance is measured to the query position, and
        /// depth is -1 or the length of the query prefix that matched, as set by
        /// BuildRegionCandidates.
        /// </summary>
        public class RegionRecord
        {
            public int regionId;
            public int parentId;
            public string name;
            public int level;
            public double distance;
            public BoundingBox bounds;
            public int depth;
        }

        private class StringBTreeSearchCursor : AutocompleteGeocoderBase.IStreetIndexSearch, IDisposable
        {
            public StringBTreeSearchCursor(DatabaseAutocompleteGeocoder owner)
            {
                this.owner_ = owner;
            }

            /// <summary>
            /// The query can be shortened here through BuildRegionCandidates, so callers see the
            /// offset query after Prepare returns. The read position restarts at zero.
            /// </summary>
            public void Prepare(ref AutocompleteQuery query, LatLon position, AutocompleteGeocoder.SearchDepth searchDepth) {
                resultList_ = owner_.BuildRegionCandidates(ref query, position);
                resultPos_ = 0;
            }

            public bool HasMoreResults
            {
                // Returns completed_, which becomes true only once SearchIndex has passed the last
                // record.
                get { return completed_; }
            }

            public int MatchCount
            {
                get { throw new NotSupportedException("Cannot get frontier cost for String B Tree region search"); }
            }

            public int ResultLimit
            {
                get { throw new NotSupportedException("Cannot get max operation cost for String B Tree region search"); }
                set { throw new NotSupportedException("Cannot set max operation cost for String B Tree region search"); }
            }

            public SearchResult SearchIndex(AutocompleteQuery query, LatLon position, AutocompleteGeocoder.SearchDepth searchDepth, AutocompleteGeocoder.AllowedMatches allowedMatches, CancelSource.CancellationFlag options, int costDivisor, Func<RegionHierarchy, bool> results)
            {
                // Resumes from resultPos_. Records with no matching variant produce null and are
                // skipped without reaching the callback.
                for (; resultPos_ < resultList_.Count; ++resultPos_)
                {
                    RegionRecord record = resultList_[resultPos_];

                    var tempResult = CreateSearchResult(record, query);
                    // The early return skips the increment, so the record the callback refused is
                    // offered again on the next call.
                    if (tempResult != null && results(tempResult) == false)
                    {
                        return SearchResult.TooManyResults;
                    }
                }
                
                completed_ = resultPos_ >= resultList_.Count;
                return SearchResult.SearchCompleted;
            }

            /// <summary>
            /// Returns null unless some query variant matches the record's parent names, country
            /// and postcode. The first matching variant supplies the postcode and match set.
            /// </summary>
            private RegionHierarchy CreateSearchResult(RegionRecord record, AutocompleteQuery q)
            {
                RegionHierarchy hierarchy = new RegionHierarchy
                {
                    Name = record.name,
                    Bounds = record.bounds,
                    Location = LatLon.Empty,
                    SourceIndex = -2,
                    Level = record.level,
                    SearchCountry = q.SearchCountry,
                    RegionId = record.regionId,
                    RepositoryId = owner_.RepositoryId,
                    Depth = record.depth,
                    QueryText = q.PrimaryQuery
                };
                // The walk starts at the parent, so ParentNames lists the ancestors nearest first
                // and excludes the region itself.
                hierarchy.ParentNames = owner_.GetParentNames(record.parentId);

                RegionMatchSet match;
                bool matched = false;

                foreach (AutocompleteQuery.QueryVariant variant in q.QueryVariants)
                {
                    if (IsSubsetMatch(variant, hierarchy, out match))
                    {
                        hierarchy.Postcode = variant.Postcode;
                        hierarchy.Match = match;
                        matched = true;
                        break;
                    }
                }

                if (!matched)
                {
                    return null;
                }

                RevGeoCodeRegion(hierarchy);
                return hierarchy;
            }

            private bool IsSubsetMatch(AutocompleteQuery.QueryVariant variant, RegionHierarchy hierarchy, out RegionMatchSet match)
            {
                // The parts are the ancestor names with the lower-case country name appended.
                // Token ids run from Level+1 to Level+Count+1 inclusive. For example, Level 2 with
                // two parents and the country gives ids 3, 4, 5 and 6.
                List<string> searchParts = new List<string>(hierarchy.ParentNames);
                searchParts.Add(CountryToString.GetLowerName(hierarchy.SearchCountry));

                List<int> tokenIds = new List<int>();
                for (int i = hierarchy.Level + 1; i <= hierarchy.Level + searchParts.Count + 1; ++i)
                {
                    tokenIds.Add(i);
                }

                return AutocompleteGeocoder.MatchRegionWords(variant.Parts, searchParts, tokenIds, hierarchy.SearchCountry, 0, out match)
                    && AutocompleteGeocoder.MatchesRegionHierarchy(variant.Postcode, hierarchy, owner_, false);
            }

            private void RevGeoCodeRegion(RegionHierarchy hierarchy)
            {
                // Only regions at level 0 or below that have a parent are given a point. The town
                // is the last, topmost parent name, and both strings are normalized before the
                // lookup.
                if ((hierarchy.Level <= 0) && (hierarchy.ParentNames.Length != 0))
                {
                    String name = hierarchy.Name;
                    String town = hierarchy.ParentNames[hierarchy.ParentNames.Length - 1];

                    StringUtil.Normalize(ref name);
                    StringUtil.Normalize(ref town);

                    BoundingBox bounds = hierarchy.Bounds;
                    LatLon location = owner_.GetCityLocation(name, town, bounds);

                    // A looked-up point outside the region's box is ignored, and Location stays
                    // LatLon.Empty.
                    if (location.IsWithin(bounds.BottomLeft, bounds.TopRight))
                    {
                        hierarchy.Location = location;
                    }
                }
            }

            public void Dispose()
            {
            }

            private DatabaseAutocompleteGeocoder owner_;
            /// <summary>
            /// Filled by Prepare and consumed in order by SearchIndex through resultPos_.
            /// </summary>
            private List<RegionRecord> resultList_;

            private int resultPos_;
            private bool completed_;
        }
    }
}
