/*
 * Matches query text against query nodes using edit distances and collects the candidate address
 * matches. CollectMatches either starts a new distance calculation or finishes a partial one, then
 * hands off to the overload that walks the current node. That walk uses AdvanceState to consume
 * the node's text a piece at a time, with ShrinkToMatch trimming pieces that overshoot the
 * tolerance and GetMatchMode and IsSubstitutedNode choosing how each piece is compared.
 * FindMatches separately turns the postcode siblings in a prefixed node's group into follow-on
 * states.
 */
namespace App.Geocoding
{
    using System;
    using System.Collections.Generic;

    using Zennetia.GeoBase;
    using static Zennetia.GeoBase.MathUtil;

    internal partial class AddressMatcher2
    {
        #region Public Methods

        /// <summary>
        /// Gives one entry per sibling in the current node's group that is an expanded address
        /// carrying postcode data; without a prefix or a group the list is empty.
        /// </summary>
        public List<Pair<AutocompleteQuery.PostcodeInfo, AddressMatcher2.MatchState2>> FindMatches(AddressMatcher2.MatchState2 state)
        {
            var matches = new List<Pair<AutocompleteQuery.PostcodeInfo, AddressMatcher2.MatchState2>>();

            if (state.HasPrefix)
            {
                var group = this.Nodes[state.NodeIndex3].Group;

                if (group != null)
                {
                    foreach (QueryNode node in group.Nodes)
                    {
                        if ((node.SubstituteType & SubstituteKind.ExpandedAddress) > 0)
                        {
                            var postcode = node.ExtraData as AutocompleteQuery.PostcodeInfo;

                            if (postcode != null)
                            {
                                var nextState = state;

                                // The next state jumps past the separator and the whole sibling
                                // query, e.g. Position 10, separator 1, query "2000" gives 15 with
                                // Offset 4, so the sibling counts as fully consumed.
                                nextState.Position = nextState.Position + group.SeparatorLength + node.Query.Length;
                                nextState.NodeIndex3 = node.NodeIndex;
                                nextState.Offset = node.Query.Length;
                                this.UpdateFlags(ref nextState);

                                matches.Add(new Pair<AutocompleteQuery.PostcodeInfo, MatchState2>(postcode, nextState));
                            }
                        }                        
                    }
                }
            }

            return matches;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Entry point: prepares the edit distance result and then delegates with empty level
        /// counts and advanced set to false.
        /// </summary>
        private List<MatchResult2> CollectMatches(
            string query,
            EditDistance2.EditDistanceResult result,
            MatchState2 state,
            SubstituteKind substituteKind,
            AddressRange range,
            MatchOptions options,
            MatchFlags flags,
            ref bool matched,
            out bool aborted,
            App.Geocoding.AddressRange addressRange = null,
            AddressPart part = null)
        {
            if (result != null)
            {
                // A partial result is finished against empty text in Normal mode, carrying on from
                // the earlier result.
                if (result.IsPartial)
                {
                    result = EditDistance2.Calculate(
                        query, string.Empty, EditDistanceOptions.AllowTranspositions | EditDistanceOptions.RequireFirstCharacterMatch | EditDistanceOptions.RequireDigitMatches, 
                        EditDistanceMode.Normal, result);
                }
            }
            else
            {
                // Without a result a fresh calculation starts, using the requested precision.
                result = EditDistance2.Calculate(
                    query, string.Empty, EditDistanceOptions.AllowTranspositions | EditDistanceOptions.RequireFirstCharacterMatch | EditDistanceOptions.RequireDigitMatches, 
                    options.Precision);
            }

            return this.CollectMatches(
                result,
                state,
                AddressMatcher2.LevelCounts.Empty,
                substituteKind,
                range,
                options,
                flags,
                false,
                ref matched,
                out aborted,
                addressRange,
                part);
        }

        /// <summary>
        /// Consumes the current node's text and then either recurses into the node-level overload
        /// while query text remains, or gathers final matches when nothing remains or postcodes are
        /// wanted.
        /// </summary>
        private List<MatchResult2> CollectMatches(
            EditDistance2.EditDistanceResult result, 
            MatchState2 state,
            LevelCounts levelCounts, 
			SubstituteKind substituteKind,
			AddressRange range, 
			MatchOptions options, 
			MatchFlags flags, 
			bool advanced, 
			ref bool matched,
			out bool aborted, 
			App.Geocoding.AddressRange addressRange, 
			AddressPart part)
		{
            var fuzzy = options.FuzzyMatch;

            aborted = false;

            var node = this.Nodes[state.NodeIndex3];
            // && binds tighter than ||, so numbered street and ordinal nodes allow partial matches
            // regardless of KeepCase or EndsQuery.
            var allowPartial = options.KeepCase && state.EndsQuery || (node.SubstituteType & (SubstituteKind.NumberedStreet | SubstituteKind.Ordinal)) > 0;
            var startPosition = state.Position;

            // The fuzzy flag goes in as AdvanceState's exactSplit, so a fuzzy match also stops
            // ShrinkToMatch trimming, and an exact locality split can turn fuzzy on.
            state = this.AdvanceState(node, state, ref result, ref fuzzy);

            // A negative distance means the tolerance is exceeded; only fuzzy matching lets such a
            // path continue.
            if (result.Distance < 0 && !fuzzy)
            {
                return new List<MatchResult2>();
            }

            var inOriginalGroup = node.Group != null && node.Group.ContainsOriginalPath;

            if (state.EndsQuery && inOriginalGroup && (flags & MatchFlags.MarkOriginal) > 0)
            {
                flags = flags | MatchFlags.OriginalPathReached;
            }

            if (startPosition < state.Position)
            {
                flags = flags | MatchFlags.Advanced;
            }

            // Recursion is skipped when StopAtOriginal is set and the query ends inside a group
            // holding the original path, so the search halts there.
            if (result.RemainingLength > 0 && (allowPartial && !state.IsCaptured || !state.IsComplete) && !((flags & MatchFlags.StopAtOriginal) > 0 && state.EndsQuery && inOriginalGroup))
            {
                var childOptions = options.Copy();

                // The child search allows partial matches only when this node did.
                childOptions.KeepCase = allowPartial;

                // Punctuation is kept when the node was left part-way, so the remaining offset
                // still lines up with the node text.
                if (state.Offset > 0)
                {
                    childOptions.StripPunctuation = false;
                }

                advanced = advanced || state.Position > startPosition;

                return this.CollectMatches(
                    state,
                    node,
                    result,
                    levelCounts,
                    substituteKind,
                    childOptions,
                    flags,
                    advanced,
                    range,
                    ref matched,
                    out aborted,
                    addressRange,
                    part,
                    fuzzy);
            }

            var remaining = result.RemainingLength;

            // With query text still left, matches are gathered only when postcodes are requested;
            // otherwise the path gives nothing.
            if (options.IncludePostcode || remaining == 0)
            {
                return new List<MatchResult2>(this.FindMatches(
                    state,
                    levelCounts,
                    result,
                    range,
                    substituteKind,
                    options,
                    flags,
                    remaining,
                    false,
                    fuzzy,
                    addressRange,
					part));
			}

			return new List<MatchResult2>();
		}

		/// <summary>
		/// Feeds the node text from the current offset into the distance calculation, limited each
		/// pass to the query characters still remaining, and moves Position and Offset by the
		/// amount consumed.
		/// </summary>
		private MatchState2 AdvanceState(
            QueryNode node, 
            MatchState2 state, 
            ref EditDistance2.EditDistanceResult result, 
            ref bool exactSplit)
        {
            if (state.Offset < node.Query.Length)
            {
                while (result.RemainingLength > 0 && state.Offset < node.Query.Length)
                {
                    string text = node.Query.Substring(state.Offset);

                    if (text.Length > result.RemainingLength)
                    {
                        text = text.Substring(0, result.RemainingLength);
                    }

                    var substituted = IsSubstitutedNode(node);
                    var distanceOptions = substituted ? EditDistanceOptions.AllowTranspositions | EditDistanceOptions.RequireFirstCharacterMatch : EditDistanceOptions.AllowTranspositions | EditDistanceOptions.RequireFirstCharacterMatch | EditDistanceOptions.RequireDigitMatches;
                    var halfLength = 0;
                    var splitPoint = 0;

                    // With tolerance left, a substituted node's text is split at the locality
                    // midpoint: length 7 gives halfLength 3 and splitPoint 4, so from Offset 2 a
                    // 5-character piece is first compared for 2 characters, up to the split.
                    if (substituted && result.Tolerance > 0)
                    {
                        var postcode = node.ExtraData as AutocompleteQuery.PostcodeInfo;

                        if (!string.IsNullOrEmpty(postcode.Locality))
                        {
                            halfLength = postcode.Locality.Length / 2;
                            splitPoint = postcode.Locality.Length - halfLength;
                        }

                        if (halfLength > 0 && state.Offset < splitPoint && state.Offset + text.Length > splitPoint)
                        {
                            var headLength = splitPoint - state.Offset;

                            result = EditDistance2.Calculate(string.Empty, text.Substring(0, headLength), distanceOptions, this.GetMatchMode(node), result);
                            state.Position = state.Position + headLength;
                            state.Offset = state.Offset + headLength;
                            text = text.Substring(headLength);
                        }

                        // Reaching the split with zero distance marks an exact split, which later
                        // stops ShrinkToMatch from trimming.
                        if (halfLength > 0 && state.Offset == splitPoint && result.Distance == 0)
                        {
                            exactSplit = true;
                        }
                    }

                    if (result.IsPartial)
                    {
                        result = this.ShrinkToMatch(result, ref text, distanceOptions, this.GetMatchMode(node), exactSplit);
                    }

                    state.Position = state.Position + text.Length;
                    state.Offset = state.Offset + text.Length;
                }
            }

            this.UpdateFlags(ref state);

            return state;
        }
        
        /// <summary>
        /// Measures the whole text and, while it exceeds the tolerance but a best distance exists,
        /// drops trailing characters one at a time, at most min(tolerance, length - 1), e.g.
        /// tolerance 2 on "abcde" tries "abcd" then "abc".
        /// </summary>
        private EditDistance2.EditDistanceResult ShrinkToMatch(EditDistance2.EditDistanceResult result, ref string text, EditDistanceOptions options, EditDistanceMode mode, bool exactSplit)
        {
            var fullResult = EditDistance2.Calculate(string.Empty, text, options, mode, result);
            var current = fullResult;
            var maxTrim = Math.Min(fullResult.Tolerance, text.Length - 1);
            var trimmed = 0;

            while (current.Distance < 0 && current.BestDistance >= 0 && !exactSplit)
            {
                // Used up all of the mismatches,  Start using the real string
                if (trimmed == maxTrim)
                {
                    // If every allowed trim still fails, the full-length result and untrimmed text
                    // are used.
                    current = fullResult;
                    trimmed = 0;
                    break;
                }

                trimmed++;
                current = EditDistance2.Calculate(string.Empty, text.Substring(0, text.Length - trimmed), options, mode, result);
            }

            if (trimmed > 0)
            {
                // The caller's text is shortened so the position only advances by the characters
                // actually matched.
                text = text.Substring(0, text.Length - trimmed);
            }

            return current;
        }

        /// <summary>
        /// Nodes neither on the original path nor substituted are compared in Overwrite mode; all
        /// others use Normal mode.
        /// </summary>
        private EditDistanceMode GetMatchMode(QueryNode node)
        {
            if (!node.IsOriginalPath && !this.IsSubstitutedNode(node))
            {
                return EditDistanceMode.Overwrite;
            }

            return EditDistanceMode.Normal;
        }

        private bool IsSubstitutedNode(QueryNode node)
        {
            // Postcodes with a leading zero are not treated as substituted. They get the normal
            // match mode and keep RequireDigitMatches. A node without postcode data counts as
            // substituted.
            return (node.SubstituteType & SubstituteKind.ExpandedAddress) > 0 && !(node.ExtraData is AutocompleteQuery.PostcodeInfo postcode && postcode.HasLeadingZero);
        }

        #endregion
    }
}
