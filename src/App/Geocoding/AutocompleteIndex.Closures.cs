/*
 * Holds the state and callback methods used while searching the street index and matching
 * postcodes. Row callbacks resolve a B-tree row's key to a code, build a region match through the
 * owning handle, wrap it as a candidate and hand it to a verifier. One callback accepts each
 * verified match as it is found, and the other gathers up to twenty of them. Further helpers
 * filter gathered candidates by score and zone, and wrap postcode, street-name and route lookups
 * so their out results persist in fields between calls. Small classes supply comparison and
 * equality predicates over charges and text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zennetia.GeoBase;
#pragma warning disable 1574, 1587


namespace App.Geocoding {
    internal partial class AutocompleteIndex : AutocompleteGeocoderBase {

        internal partial class GraphHandle : AutocompleteGeocoderBase.IStreetIndexSearch, IDisposable {

            private sealed partial class SearchClosure {
                /// <summary>
                /// Leaves proceed true when CreateMatch returns null or the verifier finds nothing,
                /// so the search moves on to the next row. Only a verified match lets Accept decide
                /// whether to continue. abort is always false here.
                /// </summary>
                internal void TryResolve(BTreeRowContext row, out bool proceed, out bool abort, AddressMatcher.CandidateVerifier verify) {
                    abort = false;

                    var code = Owner.codeTable.Resolve(row.Key);
                    // row.Level is passed by ref, so CreateMatch may change the row's level before
                    // it is read again.
                    var region = Owner.CreateMatch(code, Query, Matches, ref row.Level, row.Name, row.Tariffs, out var extraDepth, row.Round);
                    proceed = true;
                    if (region != null) {
                        var counts = AutocompleteIndex.CombineCandidates(region.Tariffs, region.Match);
                        var candidate = new AddressMatcher.Candidate() {
                            Priority = (ushort) (region.Tier + 1),
                            Depth = extraDepth + counts.Weight,
                            Link = region.Match.Link,
                            Bounds = region.Bounds
                        };
                        var result = verify(candidate);

                        if (result.Found) {
                            // The verifier's score is copied onto the region before Accept sees
                            // it.
                            region.Score = result.Score;
                            proceed = Accept(region);
                        }
                    }
                }
            }

            [Serializable]
            internal sealed class NodeComparers {
                public static readonly AutocompleteIndex.GraphHandle.NodeComparers Instance = new AutocompleteIndex.GraphHandle.NodeComparers();

                public static Func<int, int> Mapping;

                internal int Identity(int value) {
                    return value;
                }

                /// <summary>
                /// Totals the charges of each candidate's flags, passing false to SumCharges, and
                /// orders the results ascending. A candidate whose charges total 4 therefore sorts
                /// before one whose charges total 7.
                /// </summary>
                internal int CompareDistances(AutocompleteIndex.GraphHandle.Candidate left, AutocompleteIndex.GraphHandle.Candidate right) {
                    var leftDistance = RegionMatchSet.SumCharges(left.Flags, false);
                    var rightDistance = RegionMatchSet.SumCharges(right.Flags, false);
                    return leftDistance.CompareTo(rightDistance);
                }

                /// <summary>
                /// Returns false for every node, so no node is skipped by this predicate.
                /// </summary>
                internal bool ShouldSkip(AutocompleteQuery query, AutocompleteIndex.SearchState node, PriorityQueue<AutocompleteIndex.SearchState> frontierNodes) {
                    return false;
                }
            }

            private sealed class NumberLookup {
                public AddressMatcher2.Suggestion Lookup;
                /// <summary>
                /// Returns -1 when the value has no entry in Positions; otherwise it returns the
                /// stored position.
                /// </summary>
                internal int FindIndex(int value) {
                    if (!Lookup.Positions.ContainsKey(value)) {
                        return -1;
                    }

                    return Lookup.Positions[value];
                }
            }

            private sealed class MultiMatchState {
                public AutocompleteQuery Query;
                public Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches Matches;
                public List<AutocompleteIndex.GraphHandle.Candidate> Candidates;
                public AutocompleteIndex.GraphHandle Owner;
                /// <summary>
                /// Works like TryResolve with three differences. It resolves the key with
                /// ResolveAny. It stamps the region's threshold onto the row's tariffs. It appends
                /// every verified match to Candidates instead of accepting it.
                /// </summary>
                internal void Collect(BTreeRowContext row, out bool proceed, out bool abort, AddressMatcher.CandidateVerifier verify) {
                    abort = false;

                    var code = Owner.codeTable.ResolveAny(row.Key);
                    var region = Owner.CreateMatch(code, Query, Matches, ref row.Level, row.Name, row.Tariffs, out var extraDepth, row.Round);
                    proceed = true;
                    if (region != null) {
                        AddressMatcher2.LevelCounts counts;
                        AddressMatcher.Candidate candidate;
                        AddressMatcher.SearchResult2 result;
                        // Because of this loop, the tariffs stored below as the candidate's Flags
                        // carry the region's threshold.
                        foreach (var tariff in row.Tariffs) {
                            tariff.Threshold = region.Threshold;
                        }

                        counts = AutocompleteIndex.CombineCandidates(region.Tariffs, region.Match);
                        candidate = new AddressMatcher.Candidate() {
                            Priority = (ushort) (region.Tier +
                                1),
                            Depth = extraDepth + counts.Weight,
                            Link = region.Match.
                            Link,
                            Bounds = region.Bounds
                        };
                        result = verify(candidate);

                        if (result.Found) {
                            Candidates.Add(new AutocompleteIndex.GraphHandle.Candidate() {
                                Address = region,
                                Zone = code,
                                Level = row.Level,
                                Flags = row.Tariffs,
                                Score = result.Score
                            });

                            // Stops the search once 20 candidates are held; adding the 20th makes
                            // Count 20 and proceed false. Rows that fail verification leave
                            // proceed true.
                            proceed = Candidates.Count < 20;
                        }
                    }
                }
            }

            private sealed class DuplicateCheck {
                public int Limit;
                public System.Collections.Generic.List<AutocompleteIndex.GraphHandle.Candidate> Candidates;
                public AutocompleteIndex.GraphHandle Owner;
                /// <summary>
                /// A candidate is new only if its score is within Limit and no held candidate has
                /// the same zone according to codeTable.AreSame. With a Limit of 5, a score of 5
                /// passes and a score of 6 fails. The &amp;&amp; skips the Exists scan when the
                /// score is already over the limit.
                /// </summary>
                internal bool IsNewCandidate(AutocompleteIndex.GraphHandle.Candidate candidate) {
                    // A fresh matcher carries this candidate into the predicate passed to
                    // Candidates.Exists.
                    var matcher = new AutocompleteIndex.GraphHandle.DuplicateMatcher();
                    matcher.Owner = this;
                    matcher.Candidate = candidate;
                    return matcher.Candidate.Score <= Limit && !Candidates.Exists(matcher.SameKey);
                }
            }

            private sealed class DuplicateMatcher {
                public AutocompleteIndex.GraphHandle.Candidate Candidate;
                public AutocompleteIndex.GraphHandle.DuplicateCheck Owner;
                internal bool SameKey(AutocompleteIndex.GraphHandle.Candidate other) {
                    return Owner.Owner.codeTable.AreSame(Candidate.Zone, other.Zone);
                }
            }

            private sealed class PostcodeResolver {
                public RegionHierarchy Query;
                public AutocompleteIndex.GraphHandle Session;
                /// <summary>
                /// Always sets the location number to -1 and takes the match kind from the
                /// session's GetMatchStatus.
                /// </summary>
                internal PostCodeMatchKind ResolvePostcode(AutocompleteQuery.PostcodeInfo postCodeData, bool allowPrefixMatch, out int numberToUseForLocation) {
                    numberToUseForLocation = -1;
                    return Session.GetMatchStatus(postCodeData, Query, allowPrefixMatch);
                }
            }
        }

        private sealed class GeocodeContext {
            public Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.MatchFlags Flags;
            public CachedStreetData Index;
            public AutocompleteQuery Query;
            public AddressMatcher2.MatchState2 Cursor;
            public AutocompleteIndex.StreetNumberFilter Selector;
            public AutocompleteIndex.PostcodeMatchFilter Filter;
            public int MaxCount;
            public bool AllowPrefix;
            public RegionMatchSet Outcome;
            public AutocompleteQuery.PostcodeInfo Data;
            public bool FlagA;
            public bool FlagB;
            public int Count;
            public AutocompleteIndex Owner;
            /// <summary>
            /// StrictLength is set when allowPrefixMatch is true and cleared when it is false. The
            /// change is written to the Flags field, so it stays in effect for later calls that use
            /// this context.
            /// </summary>
            internal PostCodeMatchKind ResolveLocation(AutocompleteQuery.PostcodeInfo postCodeData, bool allowPrefixMatch, out int numberToUseForLocation) {
                if (allowPrefixMatch) {
                    this.Flags |= Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.MatchFlags.StrictLength;
                } else {
                    this.Flags &= ~Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.MatchFlags.StrictLength;
                }

                PostCodeMatchKind matchKind;
                Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.MatchStreetName(postCodeData, this.Index, this.Flags, Query.CurrentPostcoder, out matchKind, out numberToUseForLocation);
                return matchKind;
            }

            /// <summary>
            /// Has the same shape as PostcodeMatchFilter, so it can serve as that filter for node
            /// matching against this context's index.
            /// </summary>
            internal bool MatchesNode(AutocompleteQuery query, AutocompleteIndex.SearchState node, PriorityQueue<AutocompleteIndex.SearchState> frontierNodes) {
                return this.Owner.MatchSearchTerms(query, node, Index, frontierNodes);
            }

            /// <summary>
            /// Only the first searched name is used, so Index.SearchedNames needs at least one
            /// entry. Cursor is passed by ref and may advance between calls. The outcome, postcode
            /// data and both flags are written into fields, and Count falls to 0 when no result is
            /// returned.
            /// </summary>
            internal AutocompleteIndex.MatchResult FindNext(MatchCandidate candidate) {
                var result = this.Owner.FindRoute(candidate, this.Query, ref this.Cursor, this.Index.SearchedNames[0], this.Selector, this.Filter, this.MaxCount, this.AllowPrefix, out this.Outcome, out this.Data, out this.FlagA, out this.FlagB);
                this.Count = result != null ? result.ResultCount : 0;
                return result;
            }
        }

        /// <summary>
        /// ResolveLocation and ResolvePostcode both match this signature.
        /// </summary>
        private delegate PostCodeMatchKind StreetNumberFilter(AutocompleteQuery.PostcodeInfo postCodeData, bool allowPrefixMatch, out int numberToUseForLocation);

        /// <summary>
        /// MatchesNode and ShouldSkip both match this signature.
        /// </summary>
        private delegate bool PostcodeMatchFilter(AutocompleteQuery query, AutocompleteIndex.SearchState node, PriorityQueue<AutocompleteIndex.SearchState> frontierNodes);

        [Serializable]
        private sealed class NodeOrderComparer {
            public static readonly AutocompleteIndex.NodeOrderComparer Instance = new AutocompleteIndex.NodeOrderComparer();
            public static Transform<int, AutocompleteIndex.SearchState, AutocompleteIndex.SearchState> Compare;
            /// <summary>
            /// Returns 1 only when left's charge exceeds right's; otherwise it returns 0, never -1.
            /// Charges of 3 and 2 give 1, while 2 and 3 or equal charges give 0.
            /// </summary>
            internal int CompareCharge(AutocompleteIndex.SearchState left, AutocompleteIndex.SearchState right) {
                if (!(right.Charge < left.Charge)) {
                    return 0;
                }

                return 1;
            }
        }

        private sealed class NameFilter {
            public string Name;
            internal bool IsMatch(MatchCandidate.Token token) {
                // The == comparison on strings is ordinal and case-sensitive.
                return token.Text == this.Name;
            }
        }

        private sealed class StopMatcher {
            public string Word;
            internal bool Matches(MatchCandidate.RoutePoint point) {
                return point.Text == this.Word;
            }
        }

        private sealed class NameQuery {
            public string Name;
            public AutocompleteIndex.ContextHolder Owner;
        }

        private sealed class PostcodeQuery {
            public AutocompleteQuery.PostcodeInfo Postcode;
            public int Number;
            public AutocompleteIndex.NameQuery Parent;
            /// <summary>
            /// The region name is looked up from the parent's name, this postcode and the owner's
            /// index. The number produced alongside it is stored in Number.
            /// </summary>
            internal string LookupName() {
                return Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.LookupRegionName(this.Parent.Name, this.Postcode, this.Parent.Owner.Index, out this.Number);
            }
        }

        private sealed class ContextHolder {
            public CachedStreetData Index;
        }
    }
}
