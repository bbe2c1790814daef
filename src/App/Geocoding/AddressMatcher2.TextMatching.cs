/*
 * Matches address text against a graph of query nodes and returns candidate results.
 * GetSearchMatches splits the text into words and feeds each word, through the MatchText
 * overloads, into CollectMatches, starting from the results left by the previous word; most other
 * public entry points also end in CollectMatches with preset options. FindBestMatch walks node
 * groups recursively to pick the cheapest next state. MatchOptions objects are changed in place as
 * they pass through these methods, so a caller's options can carry flags set here.
 */
using System;
using System.Collections.Generic;

using Zennetia.GeoBase;
using Zennetia.GeoBase.Normalization;

namespace App.Geocoding {
    internal partial class AddressMatcher2 {

        public bool MatchState(ref AddressMatcher2.MatchState2 state) {
            // The filter delegate is built on first use and kept in DelegateCache.AcceptAllFilter,
            // so later calls reuse it.
            return this.MatchWithFallback(ref state, AddressMatcher2.DelegateCache.AcceptAllFilter ?? (AddressMatcher2.DelegateCache.AcceptAllFilter = new AddressMatcher2.MatchFilter<AddressMatcher2.MatchState2>(AddressMatcher2.DelegateCache.Predicates.AlwaysTrue)));
        }

        /// <summary>
        /// Tries the filter on the given state first; only when that fails and the state has a
        /// prefix does it try again on a copy moved by MoveToFirst, and that second result is
        /// returned.
        /// </summary>
        private bool MatchWithFallback(ref AddressMatcher2.MatchState2 state, AddressMatcher2.MatchFilter<AddressMatcher2.MatchState2> filter) {
            if (filter(ref state)) {
                return true;
            }
            if (state.HasPrefix) {
                AddressMatcher2.MatchState2 firstState = state;
                this.MoveToFirst(ref firstState);
                return filter(ref firstState);
            }
            return false;
        }

        /// <summary>
        /// Recursive: a captured state ends the search with cost 0. Otherwise each blank-query node
        /// in the current node's group is tried one separator past the current position, and its
        /// cost is the recursive cost plus that node's Priority.
        /// </summary>
        internal bool FindBestMatch(ref AddressMatcher2.MatchState2 state, out int cost) {
            cost = 0;
            AddressMatcher2.QueryNode node = this.Nodes[state.NodeIndex3];
            if (state.IsCaptured) {
                return true;
            }
            if (node.Group != null) {
                List<Pair<int, AddressMatcher2.MatchState2>> candidates = new List<Pair<int, AddressMatcher2.MatchState2>>();
                foreach (AddressMatcher2.QueryNode neighbor in node.Group.Nodes) {
                    if (neighbor.IsBlankQuery) {
                        int num;
                        AddressMatcher2.MatchState2 nextState = new AddressMatcher2.MatchState2 {
                            NodeIndex3 = neighbor.NodeIndex,
                            Position = (state.Position + node.Group.SeparatorLength),
                            Offset = 0
                        };
                        this.UpdateFlags(ref nextState);
                        if (this.FindBestMatch(ref nextState, out num)) {
                            candidates.Add(new Pair<int, AddressMatcher2.MatchState2>(num + neighbor.Priority, nextState));
                        }
                    }
                }
                // Picks the lowest cost with a strict comparison, so on ties the earliest
                // candidate wins; for example costs 3, 1, 1 select the second at cost 1 if
                // NoNodeIndex is above 3. On success the state is replaced in place, and if no
                // candidate beats NoNodeIndex, true is still returned with cost equal to
                // NoNodeIndex.
                if (candidates.Count > 0) {
                    int bestCost = AddressMatcher2.NoNodeIndex;
                    foreach (Pair<int, AddressMatcher2.MatchState2> pair2 in candidates) {
                        if (pair2.first < bestCost) {
                            bestCost = pair2.first;
                            state = pair2.second;
                        }
                    }
                    cost = bestCost;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches one character exactly with default options, with the path range extended at its
        /// front by the state's node index.
        /// </summary>
        private List<AddressMatcher2.MatchResult2> MatchCharacter(char character, AddressMatcher2.MatchState2 state, AddressMatcher2.AddressRange range) {
            bool flag = false;
            AddressMatcher2.MatchOptions options = new AddressMatcher2.MatchOptions();
            bool flag2;
            return this.CollectMatches(character.ToString(), null, state, AddressMatcher2.SubstituteKind.Default3, AddressMatcher2.AddressRange.Prepend(state.NodeIndex3, range), options, AddressMatcher2.MatchFlags.Exact, ref flag, out flag2, null, null);
        }

        /// <summary>
        /// Empty text with no score and no path range, so the result depends on the state,
        /// substitution kind, rules and part, under options that keep case, include postcodes and
        /// use spaces.
        /// </summary>
        public List<AddressMatcher2.MatchResult2> GetAddressMatches(AddressMatcher2.MatchState2 state, AddressMatcher2.SubstituteKind kind, AddressFormatFlags formatFlags, global::App.Geocoding.AddressRange rules, AddressMatcher2.AddressPart part) {
            bool flag = false;
            AddressMatcher2.MatchOptions options = new AddressMatcher2.MatchOptions {
                KeepCase = true,
                IncludePostcode = true,
                UseSpaces = true,
                AddressFormat = formatFlags,
                StripPunctuation = false
            };
            bool flag2;
            return this.CollectMatches(string.Empty, null, state, kind, null, options, AddressMatcher2.MatchFlags.Exact, ref flag, out flag2, rules, part);
        }

        /// <summary>
        /// Keeps a running list of results, seeded with one result at the given state and score,
        /// and advances every result without matches by one word at a time. When a word leaves no
        /// result, the function stops; rules and part travel with each result.
        /// </summary>
        public List<AddressMatcher2.MatchResult2> GetSearchMatches(string text, EditDistance2.EditDistanceResult score, AddressMatcher2.MatchState2 state, int offset, AddressMatcher2.SubstituteKind kind, AddressMatcher2.MatchOptions options, AddressMatcher2.MatchFlags flags, bool trackPath, bool completeOnly, out bool matched, out bool incomplete, global::App.Geocoding.AddressRange rules = null, AddressMatcher2.AddressPart part = null) {
            incomplete = false;
            string str = string.Empty;
            matched = false;
            List<AddressMatcher2.MatchResult2> list = new List<AddressMatcher2.MatchResult2> {
                new AddressMatcher2.MatchResult2(state, AddressMatcher2.LevelCounts.Empty, score, null, 0, false, options.FuzzyMatch, rules, part, options.Reverse, flags)
            };
            List<AddressMatcher2.MatchResult2> list2 = new List<AddressMatcher2.MatchResult2>();
            bool flag;
            bool flag2;
            string[] strArray = AddressMatcher2.SplitWords(text);
            for (int i = 0; i < strArray.Length; i++) {
                string word = strArray[i];
                // Continuation is set only for the first word when offset is positive; for every
                // later word it is cleared, even if the caller's kind had it.
                AddressMatcher2.SubstituteKind wordKind = ((i > 0) || (offset > 0)) ? (kind | AddressMatcher2.SubstituteKind.Continuation) : kind;
                if (i > 0) {
                    wordKind &= ~AddressMatcher2.SubstituteKind.Continuation;
                }
                List<AddressMatcher2.MatchResult2> list3 = new List<AddressMatcher2.MatchResult2>();
                foreach (AddressMatcher2.MatchResult2 candidate in list) {
                    AddressMatcher2.CandidateHolder holder = new AddressMatcher2.CandidateHolder {
                        Candidate = candidate
                    };
                    if (!holder.Candidate.HasMatches) {
                        // The options object is shared across candidates, so fuzzy and reverse
                        // flags are reset from each candidate before its own match.
                        options.FuzzyMatch = holder.Candidate.IsPrefix;
                        options.Reverse = holder.Candidate.IsReversed;
                        // For later words with path tracking, matching continues from the
                        // candidate's StartNode rather than starting a new range at its position.
                        List<AddressMatcher2.MatchResult2> list4 = (i == 0) || !trackPath ? this.MatchText(word, holder.Candidate.Score, holder.Candidate.Position, wordKind, options, holder.Candidate.Level, trackPath, out flag, out flag2, holder.Candidate.Rules, holder.Candidate.Part) : this.MatchText(word, holder.Candidate.Score, holder.Candidate.Position, wordKind, options, holder.Candidate.Level, holder.Candidate.StartNode, out flag, out flag2, holder.Candidate.Rules, holder.Candidate.Part);
                        incomplete = incomplete || flag2;
                        matched = matched || flag;
                        if (!holder.Candidate.Levels.IsEmpty) {
                            foreach (AddressMatcher2.MatchResult2 result in list4) {
                                result.Levels = result.Levels.Add(holder.Candidate.Levels);
                            }
                        }
                        list3.AddRange(list4);
                    }
                    // After the first word, str holds the text consumed so far. For "12 Main St"
                    // after "12", text.Length - str.Length is 8, which is added to this
                    // candidate's count; the candidate is kept as a partial result unless an equal
                    // match was produced this round.
                    if ((str.Length > 0) && !completeOnly) {
                        holder.Candidate.MatchedCount += text.Length - str.Length;
                        if (!ArrayUtils.Exists<AddressMatcher2.MatchResult2>(list3, new Predicate<AddressMatcher2.MatchResult2>(holder.IsSameMatch))) {
                            list2.Add(holder.Candidate);
                        }
                    }
                }
                // If no result survives this word, the previous results are kept with their counts
                // set to the unconsumed length only when some text was consumed and no partial
                // result was stored; otherwise the list is emptied.
                if (list3.Count > 0) {
                    list = list3;
                } else {
                    if ((str.Length > 0) && (list2.Count == 0)) {
                        foreach (AddressMatcher2.MatchResult2 result in list) {
                            result.MatchedCount = text.Length - str.Length;
                        }
                    } else {
                        list = new List<AddressMatcher2.MatchResult2>();
                    }
                    break;
                }
                // Later words keep their leading space, so str stays an exact prefix of text.
                str = str + word;
            }
            if (completeOnly) {
                // With completeOnly, partial results were never collected and the results are
                // narrowed by the cached IsFinalPredicate filter.
                list = list.FindAll((AddressMatcher2.DelegateCache.IsFinalPredicate ?? (AddressMatcher2.DelegateCache.IsFinalPredicate = new Predicate<AddressMatcher2.MatchResult2>(AddressMatcher2.DelegateCache.Predicates.IsTerminal))));
            } else {
                list.AddRange(list2);
            }
            return list;
        }

        /// <summary>
        /// Splits before each space after the first character, keeping the space on the following
        /// piece, so the pieces join back into the text: "12 Main St" gives "12", " Main", " St",
        /// and "a  b" gives "a", " ", " b". An empty string makes IndexOf throw, because start
        /// index 1 is past its end.
        /// </summary>
        public static string[] SplitWords(string text) {
            List<string> list = new List<string>();
            int startIndex = 0;
            for (int index = text.IndexOf(' ', 1); index > 0; index = text.IndexOf(' ', index + 1)) {
                list.Add(text.Substring(startIndex, index - startIndex));
                startIndex = index;
            }
            list.Add(text.Substring(startIndex));
            return list.ToArray();
        }

        public List<AddressMatcher2.MatchResult2> MatchText(string text, EditDistance2.EditDistanceResult score, AddressMatcher2.MatchState2 state, AddressMatcher2.SubstituteKind kind, AddressMatcher2.MatchOptions options, AddressMatcher2.MatchFlags flags, bool trackPath, global::App.Geocoding.AddressRange rules = null, AddressMatcher2.AddressPart part = null) {
            // Forces region checking on the passed options before delegating and discards the
            // matched and incomplete flags.
            options.IncludeRegion = true;
            bool flag;
            bool flag2;
            return this.MatchText(text, score, state, kind, options, flags, trackPath, out flag, out flag2, rules, part);
        }

        public List<AddressMatcher2.MatchResult2> MatchText(string text, EditDistance2.EditDistanceResult score, AddressMatcher2.MatchState2 state, AddressMatcher2.SubstituteKind kind, AddressMatcher2.MatchOptions options, AddressMatcher2.MatchFlags flags, bool trackPath, out bool matched, out bool incomplete, global::App.Geocoding.AddressRange rules, AddressMatcher2.AddressPart part) {
            matched = false;
            AddressMatcher2.AddressRange range = null;
            // With path tracking, the range starts as a one-node chain at the state's node;
            // otherwise no range is recorded.
            if (trackPath) {
                range = new AddressMatcher2.AddressRange(state.NodeIndex3, null);
            }
            return this.MatchText(text, score, state, kind, options, flags, range, out matched, out incomplete, rules, part);
        }

        private List<AddressMatcher2.MatchResult2> MatchText(string text, EditDistance2.EditDistanceResult score, AddressMatcher2.MatchState2 state, AddressMatcher2.SubstituteKind kind, AddressMatcher2.MatchOptions options, AddressMatcher2.MatchFlags flags, AddressMatcher2.AddressRange range, out bool matched, out bool incomplete, global::App.Geocoding.AddressRange rules, AddressMatcher2.AddressPart part) {
            matched = false;
            // Region checking in validation applies only for a continuation word with
            // IncludeRegion set; a node that fails validation yields an empty list.
            if (!this.TryValidateNode(ref state, (options.IncludeRegion && ((kind & AddressMatcher2.SubstituteKind.Continuation) > 0)), ref matched, out incomplete)) {
                return new List<AddressMatcher2.MatchResult2>();
            }
            options.AllowAbbreviations = true;
            options.IncludePostcode = true;
            List<AddressMatcher2.MatchResult2> list = this.CollectMatches(text, score, state, kind, range, options, flags, ref matched, out incomplete, rules, part);
            // Caps each count at the word length, so a count of 7 for "Main" becomes 4.
            foreach (AddressMatcher2.MatchResult2 result in list) {
                result.MatchedCount = Math.Min(result.MatchedCount, text.Length);
            }
            return list;
        }
    }
}
