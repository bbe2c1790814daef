/*
 * Extends a candidate address match by the next query segment and returns the new candidates.
 * FindMatches can first absorb a leading house-number token from the remaining text. It then asks
 * the resolver whether the trie state matches and, on success, passes the adjusted score, costs,
 * prefix and count to CollectMatches. CollectMatches turns each resolver result into a candidate
 * through BuildCandidate. ExpandQuery runs a resolver search with options taken from one
 * candidate, and CreateMatch builds a single candidate with a mode chosen from the substitution
 * flags. All of them read the shared resolver and instance settings such as Level, Index,
 * IsReadOnly, MaxDepth and AddressFormat.
 */
namespace App.Geocoding
{
    internal partial class AddressMatcher
    {

        private System.Collections.Generic.List<AddressMatcher.AddressCandidate>
            FindMatches(
                ref AddressMatcher2.MatchState2 state,
                AddressMatcher.AddressCandidate candidate,
                AddressMatcher2.MatchResult2 result,
                uint mask, bool substituting, int extraErrors,
                string prefix, string remainder,
                int consumed,
                AddressMatcher2.SubstituteKind kind,
                int score, int baseScore, int cost,
                int levelIndex,
                AddressMatcher2.LevelCounts counts,
                int depth, int limit,
                Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieFlags flags,
                bool approximate, out bool matched)
        {
            // matchedCount is a local copy that the steps below adjust; CollectMatches later
            // writes it onto every match it builds.
            var distance = result.Score;
            var matchedCount = result.MatchedCount;
            // A house-number token is absorbed only when score is at least 1801, some text
            // remains, and the current match covers at least 3 characters.
            if ((score >= 1801) &&
                (remainder.Length > 0) &&
                (distance.MatchLength >= 3))
            {
                // The token runs up to the first space, or is the whole remainder if it has no
                // space. For example "12 Main" gives 2, and a remainder starting with a space
                // gives 0, so nothing is absorbed.
                var index = remainder.IndexOf(' ');
                if (index < 0)
                {
                    index = remainder.Length;
                }
                if (index > 0)
                {
                    var length = distance.Cost + index;
                    // With distance cost 1 and token "12", the total is 3, and it must not exceed
                    // MaxDepth.
                    if (length <= MaxDepth)
                    {
                        var hn = remainder.Substring(0, index);
                        // The incoming score is replaced, not added to, and ScoreHouseNumber may
                        // also switch approximate through the ref.
                        score = baseScore + ScoreHouseNumber(hn, flags,
                            candidate.Context, 0,
                            candidate.ErrorCount + extraErrors,
                            state.IsCaptured, substituting,
                            ref approximate);
                        cost = candidate.BaseCost +
                               GetCost(result) +
                               GetCost(index);
                        // The token goes into the prefix without its trailing space, and
                        // matchedCount shrinks by the token length so the counts stay consistent.
                        prefix += remainder.Substring(0, index);
                        consumed += index;
                        matchedCount -= index;
                    }
                }
            }
            // Multiplying kind by 0x400 moves its bits up ten places. noSubstitute is true when
            // the node's SubstituteType has none of those bits set.
            var noSubstitute = ((int)resolver.Nodes[state.NodeIndex3].
                SubstituteType &
                         ((int)kind * 0x400)) == 0;
            // TryMatch receives state by ref, so the node checks below look at whatever state it
            // leaves behind.
            matched = resolver.TryMatch(ref state, substituting);
            var partialMatch = false;
            // The fallback checks run only when Level is None, or when substituting at the Forward
            // level.
            if (!matched && (Level == AddressMatcher.MatchLevel.None ||
                             (substituting &&
                              (Level ==
                               AddressMatcher.MatchLevel.Forward))))
            {
                // The query end counts as a match only if the node allows this substitution kind.
                matched = state.EndsQuery && !noSubstitute;
                // A partial match needs no substitution at all, a node on the original path, and
                // at least 4 characters of matched text plus prefix. For example "Ma" plus "in"
                // qualifies.
                if (!matched && noSubstitute && !substituting &&
                    resolver.Nodes[state.NodeIndex3].IsOriginalPath &&
                    ((candidate.MatchedText.Length + prefix.Length) >= 4))
                {
                    partialMatch = true;
                }
            }
            if (matched || partialMatch)
            {
                // A costly match shorter than 3 characters is dropped. Cost 1 with length 2
                // returns an empty list.
                var tooShort = (distance.Cost > 0) &&
                               (distance.MatchLength < 3);
                if (!tooShort)
                {
                    // This value is passed to CollectMatches as its cost. The distance cost is
                    // added only when the result is not a prefix mismatch.
                    var overRunLevel = cost +
                                       (result.IsPrefixMismatch
                                           ? 0
                                           : GetCost(distance.Cost));
                    // The distance cost is left out while substituting. The sum is passed on as
                    // substitutionCost.
                    var substitutionsOverRunLevel = consumed +
                                                    (substituting
                                                        ? 0
                                                        : distance.Cost);
                    // When the edit both inserted and deleted and its text lacks a trailing space,
                    // the prefix's trailing space is dropped, and matchedCount rises by one to
                    // balance it.
                    if (prefix.EndsWith(" ", System.StringComparison.Ordinal) &&
                        (distance.Insertions > 0) &&
                        (!distance.Text.EndsWith(" ",
                                        System.StringComparison.Ordinal) && (distance.Deletions > 0)))
                    {
                        prefix = prefix.Substring(0, prefix.Length - 1);
                        matchedCount++;
                    }
                    var captures = CollectMatches(candidate,
                        substituting,
                        prefix, result,
                        extraErrors,
                        mask, score,
                        overRunLevel, substitutionsOverRunLevel, counts,
                        levelIndex, depth,
                        limit, flags, matchedCount, approximate);
                    // For a partial match, every returned candidate is marked preferred and
                    // partial, overriding the flags CollectMatches set.
                    if (partialMatch)
                    {
                        foreach (var item in captures)
                        {
                            item.IsPreferred = true;
                            item.IsPartial = true;
                        }
                    }
                    return captures;
                }
            }
            // When nothing matches, callers get an empty list rather than null.
            return new System.Collections.Generic.List<AddressMatcher.AddressCandidate>();
        }

        /// <summary>
        /// Returns false for null or empty input. It returns true when the value contains a space
        /// or does not start with a digit, so "12" is false while "12 B" and "Elm" are true.
        /// </summary>
        internal static bool IsNamedPlace(string value)
        {
            return !string.IsNullOrEmpty(value) &&
                   ((value.IndexOf(" ", System.StringComparison.Ordinal) >= 0) || !char.IsDigit(value[0]));
        }

        private System.Collections.Generic.List<AddressMatcher2.MatchResult2> ExpandQuery(
            AddressMatcher.AddressCandidate candidate, string query,
            AddressMatcher2.SubstituteKind kind)
        {
            // Punctuation is stripped only for error-free candidates; fuzzy matching follows
            // IsFallback and reversal follows IsReversed.
            var options = new AddressMatcher2.MatchOptions
            {
                Precision = MaxDepth,
                KeepCase = false,
                AddressFormat = AddressFormat,
                StripPunctuation = candidate.ErrorCount == 0,
                IncludeRegion = ShouldIncludeRegion(candidate),
                FuzzyMatch = candidate.IsFallback,
                Reverse = candidate.IsReversed
            };
            var captures = resolver.GetSearchMatches(query,
                candidate.Distance, candidate.StartState,
                candidate.ErrorCount, kind, options,
                candidate.Level, false, false, out _, out var truncated, candidate.Rules, candidate.Part);
            // Truncation is handled only when the candidate's state has moved past position 0, and
            // the captures are returned either way.
            if (truncated && (candidate.State.Position > 0))
            {
                HandleTruncation(candidate);
            }
            return captures;
        }

        private AddressMatcher.AddressCandidate CreateMatch
            (AddressMatcher.AddressCandidate candidate, bool substituting,
                string prefix, AddressMatcher2.MatchResult2 result,
                int extraErrors, uint mask, int score, int cost,
                int substitutionCost,
                AddressMatcher2.LevelCounts counts, int levelIndex,
                int depth, int limit, bool allowSubstitution,
                EditDistance2.EditDistanceResult distance,
                Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieFlags flags)
        {
            // Substituting gives Substitution mode, or Paused when substitution is not allowed;
            // otherwise the mode is None.
            var overRunMode = substituting
                ? AddressMatcher.ParseMode.Substitution
                : AddressMatcher.ParseMode.None;
            if (substituting && !allowSubstitution)
            {
                overRunMode = AddressMatcher.ParseMode.Paused;
            }
            // result.Position and candidate.State are passed by ref, so BuildCandidate can change
            // them in place.
            return BuildCandidate(candidate, overRunMode,
                mask, extraErrors, substituting, result,
                ref result.Position, ref candidate.State,
                score, cost, substitutionCost, counts,
                levelIndex,
                depth, limit, distance, prefix,
                candidate.NodeFlags, flags);
        }

        private System.Collections.Generic.List<AddressMatcher.AddressCandidate> CollectMatches(
            AddressMatcher.AddressCandidate candidate, bool substituting,
            string prefix, AddressMatcher2.MatchResult2 result,
            int extraErrors, uint mask, int score, int cost,
            int substitutionCost,
            AddressMatcher2.LevelCounts counts, int levelIndex,
            int depth, int limit,
            Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieFlags flags,
            int matchedCount, bool approximate)
        {
            var state = candidate.State;
            var overRunMode = substituting
                ? AddressMatcher.ParseMode.SubstitutionList
                : AddressMatcher.ParseMode.Standard;
            // Local is added only outside substitution, when Index is Prefer and flags is set but
            // lacks Local. Nearby is added too unless flags already has it, so flags Nearby gives
            // Local alone.
            var nodeFlags = Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieFlags.None;
            if (!substituting && (Index == AddressMatcher.PageIndex.Prefer) &&
                (flags !=
                 Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieFlags.None) &&
                ((flags &
                  Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieFlags.Local) == 0))
            {
                nodeFlags = Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieFlags.Local;
                if (
                    (flags &
                     Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieFlags.Nearby) == 0)
                {
                    nodeFlags |= Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieFlags.Nearby;
                }
            }
            System.Collections.Generic.List<AddressMatcher2.MatchResult2> results;
            // A read-only matcher that is not substituting fetches all address matches at the
            // position. Otherwise it wraps a new MatchResult2 built from result, so the
            // MatchedCount write below goes to that new instance.
            if (!substituting && IsReadOnly)
            {
                results = resolver.GetAddressMatches(result.Position,
                    AddressMatcher2.SubstituteKind.Default2, AddressFormat,
                    result.Rules, result.Part);
            }
            else
            {
                results = new System.Collections.Generic.List<AddressMatcher2.MatchResult2>
                {
                    new AddressMatcher2.MatchResult2(result)
                };
            }
            var candidates = new System.Collections.Generic.List<AddressMatcher.AddressCandidate>();
            foreach (var match in results)
            {
                match.MatchedCount = matchedCount;
                var position = match.Position;
                if (!substituting)
                {
                    // Outside substitution, the state is moved to its last node. If that does not
                    // end the query, the original position is used if it ends the query; otherwise
                    // the match is skipped.
                    state = position;
                    resolver.MoveToLast(ref state);
                    if (!state.EndsQuery)
                    {
                        var endsQuery = position.EndsQuery;
                        if (!endsQuery)
                        {
                            continue;
                        }
                        state = position;
                    }
                }
                // With ErrorCount 1 and extraErrors 1 the level is 2, so the candidate is
                // preferred only when the match has a Part.
                var overRunLevel = candidate.ErrorCount + extraErrors;
                var preferred = ((overRunLevel < 1) && !position.IsComplete) ||
                                ((match.Part != null) && (overRunLevel < 3));
                var item = BuildCandidate(candidate,
                    overRunMode,
                    mask, extraErrors, substituting,
                    match, ref position, ref state, score,
                    cost, substitutionCost,
                    counts, levelIndex,
                    depth, limit, null, prefix,
                    nodeFlags, flags);
                // BuildCandidate can return null; such results are dropped from the list.
                if (item != null)
                {
                    item.IsPreferred = preferred;
                    item.IsApproximate = approximate;
                    item.IsFallback = false;
                    // A matched text shorter than 6 characters with a positive score is flagged
                    // partial.
                    if ((item.MatchedText.Length < 6) && (item.Score > 0))
                    {
                        item.IsPartial = true;
                    }
                    candidates.Add(item);
                }
            }
            return candidates;
        }
    }
}
