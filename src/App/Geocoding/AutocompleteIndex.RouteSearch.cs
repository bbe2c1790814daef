/*
 * Runs a best-first search that matches a candidate's tree of route points against the query
 * graph. FindRoute seeds a priority queue with one state per start cursor, then pops states in the
 * comparer's order. For each edge with a pattern, it gathers search matches from the uncaptured
 * cursors and extends matches that have nothing matched and do not end the query. It passes every
 * resulting match to EnqueueCandidate, which drops weak matches, absorbs a trailing partial word,
 * checks token waypoints and pushes a costed child state. The first popped state that has no edges
 * and gets a best match from the graph becomes the result, split into prefix and suffix terms by
 * BuildPathPair.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    internal partial class AutocompleteIndex : AutocompleteGeocoderBase
    {
        /// <summary>
        /// Returns null when the queue empties without a match. All out values are assigned up
        /// front, so that path still yields an empty region set, an empty postcode and the
        /// truncation flags gathered so far.
        /// </summary>
        private AutocompleteIndex.MatchResult FindRoute(MatchCandidate candidate, AutocompleteQuery query, ref AddressMatcher2.MatchState2 cursor, string searchText, AutocompleteIndex.StreetNumberFilter numberFilter, AutocompleteIndex.PostcodeMatchFilter postcodeFilter, int precision, bool includeRegion, out RegionMatchSet outcome, out AutocompleteQuery.PostcodeInfo postcode, out bool truncated, out bool overflowed)
        {
            truncated = false;
            overflowed = false;
            outcome = new RegionMatchSet();
            postcode = new AutocompleteQuery.PostcodeInfo();
            // The comparer delegate is created once and stored in a static field, so later calls
            // reuse it.
            PriorityQueue<AutocompleteIndex.SearchState> queue = new PriorityQueue<AutocompleteIndex.SearchState>(AutocompleteIndex.NodeOrderComparer.Compare ?? (AutocompleteIndex.NodeOrderComparer.Compare = new Transform<int, AutocompleteIndex.SearchState, AutocompleteIndex.SearchState>(AutocompleteIndex.NodeOrderComparer.Instance.CompareCharge)));
            List<AddressMatcher2.MatchState2> startCursors = new List<AddressMatcher2.MatchState2>() { cursor };
            // The search starts from the given cursor plus every cursor GetAllCursors reports for
            // it.
            startCursors.AddRange(query.QueryGraph.GetAllCursors(ref cursor));
            foreach (AddressMatcher2.MatchState2 start in startCursors)
            {
                AutocompleteIndex.SearchState initial = new AutocompleteIndex.SearchState(start, candidate.Points, Normalization.CountryRegionLevel);
                // An initial state is queued directly only when MatchExactTerms returns false.
                if (!MatchExactTerms(query, initial, queue, numberFilter, postcodeFilter))
                {
                    queue.Push(initial);
                }
            }
            while (queue.Count > 0)
            {
                AutocompleteIndex.SearchState state = queue.Pop();
                int matchIndex;
                // Edges is empty inside this branch, so BuildPathPair below always receives null
                // and builds its terms from SearchedTerms alone.
                if (state.Edges.Count == 0 && query.QueryGraph.FindBestMatch(ref state.Location, out matchIndex))
                {
                    outcome = state.SearchRanker;
                    postcode = state.AnchorNode ?? new AutocompleteQuery.PostcodeInfo();
                    Pair<string[], string[]> terms = BuildPathPair(state, candidate, state.Edges.Count > 0 ? state.Edges[0] : null);
                    return new AutocompleteIndex.MatchResult { Prefix = terms.first, Suffix = terms.second, Index = matchIndex };
                }
                foreach (MatchCandidate.RoutePoint point in state.Edges)
                {
                    string pattern = point.Pattern;
                    if (!string.IsNullOrEmpty(pattern))
                    {
                        AddressMatcher2.SubstituteKind kind = AddressMatcher2.SubstituteKind.Secondary;
                        // The Septenary substitution is added only while the state is still on the
                        // caller's starting node and searchText is a named place.
                        if (state.Location.NodeIndex3 == cursor.NodeIndex3 && AddressMatcher.IsNamedPlace(searchText))
                        {
                            kind |= AddressMatcher2.SubstituteKind.Septenary;
                        }
                        AddressMatcher2.MatchOptions options = new AddressMatcher2.MatchOptions() { Precision = precision, KeepCase = true, IncludeRegion = includeRegion };
                        bool more = false;
                        bool limited = false;
                        List<AddressMatcher2.MatchState2> cursors = new List<AddressMatcher2.MatchState2>() { state.Location };
                        cursors.AddRange(query.QueryGraph.GetAllCursors(ref state.Location));
                        List<AddressMatcher2.MatchResult2> matches = new List<AddressMatcher2.MatchResult2>();
                        foreach (AddressMatcher2.MatchState2 next in cursors)
                        {
                            // Captured cursors are skipped. Each remaining cursor's search is
                            // capped at the point's Threshold results, and any truncated search
                            // sets truncated.
                            if (!next.IsCaptured)
                            {
                                options.MaxResults = point.Threshold;
                                matches.AddRange(query.QueryGraph.GetSearchMatches(pattern, null, next, 0, kind, options, AddressMatcher2.MatchFlags.None, true, false, out more, out limited, null, null));
                                truncated |= more;
                            }
                        }
                        // overflowed takes only the limited value from the last search run for
                        // this edge.
                        overflowed |= limited;
                        foreach (AddressMatcher2.MatchResult2 match in matches)
                        {
                            // A match with nothing matched that does not end the query is extended
                            // through CollectMatches. The state's accumulated street, region and
                            // country counts are added in, and the first count is passed as zero.
                            if (!match.HasMatches && !match.Position.EndsQuery)
                            {
                                AddressMatcher2.LevelCounts combined = new AddressMatcher2.LevelCounts(0, match.Levels.StreetCount + state.MatchCounts.StreetCount, match.Levels.RegionCount + state.MatchCounts.RegionCount, match.Levels.CountryCount + state.MatchCounts.CountryCount);
                                List<AddressMatcher2.MatchResult2> extended = query.QueryGraph.CollectMatches(match.Position, match.Score, combined, kind, match.Rules, match.Part, match.IsReversed);
                                foreach (AddressMatcher2.MatchResult2 extension in extended)
                                {
                                    // Each extension inherits the original match's levels and
                                    // StartNode, so the later waypoint lookup walks back from
                                    // where the original match began.
                                    extension.Levels = extension.Levels.Add(match.Levels);
                                    extension.StartNode = match.StartNode;
                                    EnqueueCandidate(queue, extension, query, state, point, numberFilter, postcodeFilter);
                                }
                                continue;
                            }
                            EnqueueCandidate(queue, match, query, state, point, numberFilter, postcodeFilter);
                        }
                    }
                    if (point.Children != null)
                    {
                        // Whether or not the pattern matched, the search also descends into the
                        // point's children, carrying the point's text.
                        queue.Push(new AutocompleteIndex.SearchState(state, point.Children, point.Text, true, Normalization.CountryRegionLevel));
                    }
                }
            }
            return null;
        }

        private void EnqueueCandidate(PriorityQueue<AutocompleteIndex.SearchState> queue, AddressMatcher2.MatchResult2 match, AutocompleteQuery query, AutocompleteIndex.SearchState parent, MatchCandidate.RoutePoint point, AutocompleteIndex.StreetNumberFilter numberFilter, AutocompleteIndex.PostcodeMatchFilter postcodeFilter)
        {
            // Drops inexact matches with fewer than three matched characters. For example, 1 error
            // with 2 matched is dropped, while 1 error with 3 matched continues.
            bool weakMatch = match.Score.Errors > 0 && match.Score.Matched < 3;
            if (weakMatch)
            {
                return;
            }
            AddressMatcher2.MatchState2 position = match.Position;
            int threshold = point.Threshold;
            string pattern = point.Pattern;
            // Example: with pattern "main st" (length 7) and MatchedCount 6, offset is 1. The next
            // space is at 4, so wordLength is 3. With MatchedCount 3, offset is 4, which is a
            // space, so the match is already at a word end.
            int offset = pattern.Length - match.MatchedCount;
            bool complete = query.QueryGraph.MatchState(ref position);
            bool atWordEnd = complete || match.HasMatches && pattern[offset] == ' ';
            int space = pattern.IndexOf(' ', offset);
            int wordLength = space < 0 ? match.MatchedCount : space - offset;
            // If the rest of the current word still fits within MaxErrors, those characters are
            // charged as city-level cost and removed from MatchedCount, and the match is treated
            // as ending on a word boundary.
            if (match.HasMatches && !atWordEnd && match.Score.Errors + wordLength <= match.Score.MaxErrors)
            {
                match.Levels = match.Levels.AddCity(wordLength);
                match.MatchedCount -= wordLength;
                atWordEnd = true;
            }
            // Here | binds tighter than &&, so this reads as (no matches or at word end) and the
            // position ends the query.
            if (!match.HasMatches | atWordEnd && position.EndsQuery)
            {
                AddressMatcher2.TokenSequence tokens = FindSegmentExtra(match, query.QueryGraph, parent.Location.EndsQuery);
                if (MatchesWaypoints(tokens, point, match))
                {
                    AutocompleteIndex.SearchState next = new AutocompleteIndex.SearchState(parent, position, threshold, CreateCostEntries(threshold, match, tokens), point.Children, point, PostCodeMatchKind.Partial, -1, Normalization.CountryRegionLevel);
                    // A complete position is queued without trying MatchExactTerms.
                    if (complete || !MatchExactTerms(query, next, queue, numberFilter, postcodeFilter))
                    {
                        queue.Push(next);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when there are no tokens. With tokens, the match must have nothing matched
        /// and no city count. Each word must then be found in turn one level deeper: with words
        /// ["a","b"], "a" is looked up among point's children and "b" among the children of that
        /// hit.
        /// </summary>
        private static bool MatchesWaypoints(AddressMatcher2.TokenSequence tokens, MatchCandidate.RoutePoint point, AddressMatcher2.MatchResult2 match)
        {
            if (tokens != null)
            {
                if (match.HasMatches || match.Levels.CityCount > 0)
                {
                    return false;
                }
                string[] words = tokens.Words;
                for (int i = 0; i < words.Length; i++)
                {
                    AutocompleteIndex.StopMatcher matcher = new AutocompleteIndex.StopMatcher();
                    matcher.Word = words[i];
                    point = point.Children.Find(new Predicate<MatchCandidate.RoutePoint>(matcher.Matches));
                    if (point == null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks back from StartNode through Previous and returns the first node whose ExtraData is
        /// a TokenSequence. With skipLast set, the earliest range, the one with no Previous, is not
        /// inspected.
        /// </summary>
        private static AddressMatcher2.TokenSequence FindSegmentExtra(AddressMatcher2.MatchResult2 match, AddressMatcher2 graph, bool skipLast)
        {
            for (AddressMatcher2.AddressRange range = match.StartNode; range != null && (!skipLast || range.Previous != null); range = range.Previous)
            {
                AddressMatcher2.QueryNode node = graph.Nodes[range.Index];
                AddressMatcher2.TokenSequence tokens = node.ExtraData as AddressMatcher2.TokenSequence;
                if (tokens != null)
                {
                    return tokens;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one Tariff per nonzero level, each tagged with threshold, then appends the token
        /// sequence's own tariffs. City cost also includes errors: CityCount 2 plus Errors 1 gives
        /// a Paused tariff of 3.
        /// </summary>
        private static IEnumerable<Tariff> CreateCostEntries(int threshold, AddressMatcher2.MatchResult2 match, AddressMatcher2.TokenSequence tokens)
        {
            List<Tariff> costs = new List<Tariff>();
            int cityCost = match.Levels.CityCount + match.Score.Errors;
            if (cityCost > 0)
            {
                costs.Add(new Tariff(threshold, LinkEventKind.Paused, cityCost));
            }
            if (match.Levels.StreetCount > 0)
            {
                costs.Add(new Tariff(threshold, LinkEventKind.Resumed, match.Levels.StreetCount));
            }
            if (match.Levels.RegionCount > 0)
            {
                costs.Add(new Tariff(threshold, LinkEventKind.Cancelled, match.Levels.RegionCount));
            }
            if (match.Levels.CountryCount > 0)
            {
                costs.Add(new Tariff(threshold, LinkEventKind.Failed, match.Levels.CountryCount));
            }
            // Characters counted in MatchedCount are charged only when HasMatches is set.
            if (match.HasMatches)
            {
                costs.Add(new Tariff(threshold, LinkEventKind.Started, match.MatchedCount));
            }
            if (tokens != null)
            {
                costs.AddRange(tokens.Tokens);
            }
            return costs;
        }

        /// <summary>
        /// Appends to the list returned by SearchedTerms by following each point's first child
        /// until a point has no children. It then returns the first PrefixLength terms and the next
        /// SuffixLength terms.
        /// </summary>
        private static Pair<string[], string[]> BuildPathPair(AutocompleteIndex.SearchState state, MatchCandidate candidate, MatchCandidate.RoutePoint first)
        {
            List<string> terms = state.SearchedTerms;
            MatchCandidate.RoutePoint point = first;
            for (; point != null; point = point.Children.Count > 0 ? point.Children[0] : null)
            {
                terms.Add(point.Text);
            }
            return new Pair<string[], string[]>(terms.GetRange(0, candidate.PrefixLength).ToArray(), terms.GetRange(candidate.PrefixLength, candidate.SuffixLength).ToArray());
        }
    }
}
