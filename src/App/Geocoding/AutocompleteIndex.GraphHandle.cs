/*
 * Nested helpers carry the per-candidate state of an autocomplete street search into delegate
 * callbacks, and GraphHandle runs a region search over two opened index streams and copies its
 * matches into the query's match graph and the graphs linked to it.
 * SearchRequestFactory.CreateEnumerator binds a MatchProcessor's two methods as the validator and
 * callback handed to BuildOutcome. The processor's Matched flag, set during those callbacks,
 * becomes the outcome's truncation flag. ResultChecker turns an outcome from a CandidateVerifier
 * into a continue-or-stop decision. GraphHandle.Prepare must run before SearchIndex, because it
 * picks the route comparers and opens the streams; SearchIndex then builds its AddressMatcher once
 * and reuses it, while CandidateResolver forwards node resolution to GraphHandle.MergeMatches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    internal partial class AutocompleteIndex : AutocompleteGeocoderBase
    {
        internal partial class CandidateEnumerator : AutocompleteGeocoderBase.ISearchSession, IDisposable
        {
            private partial class PlaceholderState
            {
            }

            /// <summary>
            /// CreateEnumerator has the CandidateVerifier shape and takes only the row and the
            /// report callback, so every other input comes from these fields, which must be set
            /// before it is called.
            /// </summary>
            private sealed class SearchRequestFactory
            {
                public AutocompleteQuery Graph;

                public Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches Matches;

                public CancelSource.CancellationFlag Cancel;

                public Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.ExcludedResults Excluded;

                public CachedStreetData Current;

                public List<CachedStreetData> Candidates;

                public Func<List<CachedStreetData>, bool> Predicate;

                /// <summary>
                /// Its owner index builds the outcome, and its TryAddCandidate records the rows
                /// that MatchProcessor accepts.
                /// </summary>
                public AutocompleteIndex.CandidateEnumerator Searcher;

                /// <summary>
                /// A new MatchProcessor per call keeps Matched from carrying over between
                /// candidates. BuildOutcome invokes EvaluateMatch and MergeFlag, and the truncation
                /// they recorded is copied to IsTruncated only after BuildOutcome returns, so it
                /// covers every callback made during the search.
                /// </summary>
                internal AutocompleteGeocoderBase.SearchOutcome CreateEnumerator(BTreeRowContext candidate, AddressMatcher.CandidateVerifier report)
                {
                    AutocompleteIndex.CandidateEnumerator.MatchProcessor processor = new AutocompleteIndex.CandidateEnumerator.MatchProcessor();
                    processor.Owner = this;
                    processor.Candidate = candidate;
                    processor.Report = report;
                    processor.Matched = false;
                    CachedStreetData.RegionValidator validator = new CachedStreetData.RegionValidator(processor.EvaluateMatch);
                    CachedStreetData.ValidationCallback callback = new CachedStreetData.ValidationCallback(processor.MergeFlag);
                    AutocompleteGeocoderBase.SearchOutcome outcome = this.Searcher.owner.BuildOutcome(processor.Candidate, this.Graph, this.Cancel, null, this.Excluded, this.Current, this.Candidates, validator, callback, this.Predicate);
                    outcome.IsTruncated = processor.Matched;
                    return outcome;
                }
            }

            /// <summary>
            /// Its two methods are bound as BuildOutcome's validator and callback; Candidate and
            /// Matched are mutable state shared by those calls for one row.
            /// </summary>
            private sealed class MatchProcessor
            {
                public BTreeRowContext Candidate;

                public bool Matched;

                public AddressMatcher.CandidateVerifier Report;

                public AutocompleteIndex.CandidateEnumerator.SearchRequestFactory Owner;

                /// <summary>
                /// TryAutocompleteMatch may change Candidate.Level through the ref argument and
                /// assigns Matched through the out argument, so each match attempt replaces the
                /// flag that earlier callbacks left; truncated reports that same value.
                /// </summary>
                internal bool EvaluateMatch(CachedStreetData data, string text, bool exact, bool allowPrefix, out bool isPartial, out bool truncated, out CachedStreetData.CachedMatch cached)
                {
                    bool isDeadEnd;
                    int cost;
                    bool result = this.Owner.Searcher.owner.TryAutocompleteMatch(this.Owner.Graph, data, ref this.Candidate.Level, text, data.Locality, exact, allowPrefix, this.Owner.Matches, out isPartial, out this.Matched, out isDeadEnd, out cost);
                    truncated = this.Matched;
                    // The cached copy carries only the match and region of the data just tested.
                    cached = new CachedStreetData.CachedMatch
                    {
                        Match = data.Match,
                        Region = data.Region
                    };
                    // A failed match that is also a dead end is still reported, as visited, so the
                    // report sees rows that led nowhere; a failure that is not a dead end reports
                    // nothing.
                    if (!result && isDeadEnd)
                    {
                        this.Report(new AddressMatcher.Candidate
                        {
                            IsVisited = true, IsDeadEnd = true
                        });
                    }
                    // Cross-street matches count as accepted without being added as candidates.
                    // Other matches pass only if TryAddCandidate accepts them, and TryAddCandidate
                    // is never reached when the match failed.
                    return result && (data.IsCrossStreetMatch || this.Owner.Searcher.TryAddCandidate(data, this.Candidate.RowId, isDeadEnd, cost, this.Report));
                }

                /// <summary>
                /// The OR keeps the flag set once any callback reports truncation, until the next
                /// EvaluateMatch assigns it again.
                /// </summary>
                internal void MergeFlag(CachedStreetData data, bool truncated)
                {
                    this.Matched |= truncated;
                }
            }

            /// <summary>
            /// Wraps a CandidateVerifier with a limit and a tolerance to decide whether the search
            /// may go on to further rows.
            /// </summary>
            private sealed class ResultChecker
            {
                public AutocompleteIndex.CandidateEnumerator.CandidateVerifier Verify;

                public int Limit;

                public int Tolerance;

                internal void CheckResult(BTreeRowContext candidate, out bool canContinue, out bool truncated, AddressMatcher.CandidateVerifier report)
                {
                    AutocompleteGeocoderBase.SearchOutcome outcome = this.Verify(candidate, report);
                    // All three conditions must hold to continue, and the street count gets the
                    // tighter bound. With Limit 10 and Tolerance 2, up to 9 individual streets are
                    // allowed, but the search stops once StreetCount reaches 8. Any result other
                    // than Searching stops it at once.
                    canContinue = (outcome.NumberOfIndividualStreets < this.Limit && outcome.StreetCount < this.Limit - this.Tolerance && outcome.Result == SearchResult.Searching);
                    truncated = outcome.IsTruncated;
                }
            }

            /// <summary>
            /// Holds the query, source node, origin, filters and cancel flag, so that resolving a
            /// node needs only the graph and the node.
            /// </summary>
            private sealed class CandidateResolver
            {
                public AutocompleteIndex.GraphHandle Searcher;

                public AutocompleteQuery Graph;

                public AddressMatcher2.MatchState2 SourceNode;

                public LatLon Origin;

                public Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches Matches;

                public CancelSource.CancellationFlag Cancel;

                internal bool ResolveNode(AddressMatcher2 graph, AddressMatcher2.MatchState2 node)
                {
                    return this.Searcher.MergeMatches(this.Graph, this.SourceNode, graph, node, this.Origin, this.Matches, this.Cancel);
                }
            }

            /// <summary>
            /// SearchRequestFactory.CreateEnumerator has this signature and can be bound to it.
            /// </summary>
            internal delegate AutocompleteGeocoderBase.SearchOutcome CandidateVerifier(BTreeRowContext candidate, AddressMatcher.CandidateVerifier verificationFunc);
        }

        /// <summary>
        /// Each alias property reads the same field as its partner: Prefix shares storage with
        /// Words, and Suffix with Substitutions.
        /// </summary>
        internal class MatchResult
        {
            internal string[] Words;

            internal string[] Substitutions;

            internal int Position;

            internal string[] Prefix
            {
                get { return Words; }
                set { Words = value; }
            }

            internal string[] Suffix
            {
                get { return Substitutions; }
                set { Substitutions = value; }
            }

            /// <summary>The cost of the match; Index, Score and ResultCount are names for Position.</summary>
            internal int Index
            {
                get { return Position; }
                set { Position = value; }
            }

            /// <summary>
            /// This alias is read-only; a new value has to be set through Index or Position.
            /// </summary>
            internal int Score
            {
                get { return Position; }
            }

            internal int ResultCount
            {
                get { return Position; }
            }
        }

        internal partial class GraphHandle : AutocompleteGeocoderBase.IStreetIndexSearch, IDisposable
        {
            /// <summary>
            /// Passed to the matcher as its Scale when the matcher is created.
            /// </summary>
            private const double DefaultScale = 0.6;

            private AutocompleteIndex index;

            /// <summary>
            /// Chosen in Prepare according to search depth; HasMoreResults, MatchCount and
            /// ResultLimit all read from it.
            /// </summary>
            private AddressMatcher.RouteNodeComparers routeComparers;

            /// <summary>
            /// Region stream opened in Prepare; the code table is built from it.
            /// </summary>
            private Stream primaryStream;

            private CodeTable codeTable;

            /// <summary>
            /// Trie stream opened in Prepare and handed to the AddressMatcher.
            /// </summary>
            private Stream secondaryStream;

            /// <summary>
            /// Created by the first SearchIndex call that finds both streams open, then reused by
            /// later calls.
            /// </summary>
            private AddressMatcher matcher;

            public GraphHandle(AutocompleteIndex index)
            {
                this.index = index;
            }

            /// <summary>
            /// Must run before SearchIndex and the count properties. High depth gives the comparers
            /// a second argument of 1800, and other depths pass only 0. The query and origin
            /// arguments are not used here.
            /// </summary>
            public void Prepare(ref AutocompleteQuery query, LatLon origin, Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.SearchDepth depth)
            {
                if (depth == Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.SearchDepth.High)
                {
                    this.routeComparers = new AddressMatcher.RouteNodeComparers(0, 1800);
                }
                else
                {
                    this.routeComparers = new AddressMatcher.RouteNodeComparers(0);
                }
                this.primaryStream = this.index.OpenRegionStream();
                this.codeTable = new CodeTable(this.primaryStream);
                this.secondaryStream = this.index.OpenRegionTrieStream();
            }

            public bool HasMoreResults
            {
                get
                {
                    return this.routeComparers.HasMoreResults;
                }
            }

            public int MatchCount
            {
                get
                {
                    return this.routeComparers.MatchCount;
                }
            }

            public int ResultLimit
            {
                get
                {
                    return this.routeComparers.ResultLimit;
                }
                set
                {
                    this.routeComparers.ResultLimit = value;
                }
            }

            /// <summary>
            /// Returns SearchCompleted without searching if either stream is missing. The call that
            /// builds the matcher binds the selector to its own closure, origin, cancel flag and
            /// depth. Later calls pass only their new limit to Search, although their own cancel
            /// flag is the one checked afterwards.
            /// </summary>
            public SearchResult SearchIndex(AutocompleteQuery query, LatLon origin, Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.SearchDepth depth, Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches matches, CancelSource.CancellationFlag cancel, int limit, Func<RegionHierarchy, bool> accept)
            {
                // The closure captures this call's query, filters and accept test for the
                // TryResolve selector callback.
                AutocompleteIndex.GraphHandle.SearchClosure closure = new AutocompleteIndex.GraphHandle.SearchClosure();
                closure.Owner = this;
                closure.Query = query;
                closure.Matches = matches;
                closure.Accept = accept;
                if (this.secondaryStream == null || this.primaryStream == null)
                {
                    return SearchResult.SearchCompleted;
                }
                if (this.matcher == null)
                {
                    AddressMatcher.CandidateSelector selector = new AddressMatcher.CandidateSelector(closure.TryResolve);
                    this.matcher = new AddressMatcher(this.secondaryStream, closure.Query.QueryGraph, this.routeComparers, origin, cancel, AddressMatcher2.SubstituteKind.None, AddressMatcher2.SubstituteKind.None, this.index.BuildCountryList(), closure.Query.QueryGraph.Cursor, selector);
                    this.matcher.Renderer = AddressMatcher.PageRenderer.Secondary;
                    this.matcher.MaxResults = 8;
                    this.matcher.Scale = DefaultScale;
                    // Caching and freezing are both switched off only for High depth.
                    this.matcher.EnableCaching = (depth != Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.SearchDepth.High);
                    this.matcher.IsFrozen = (depth != Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.SearchDepth.High);
                    // When bit 512 of the allowed-match flags is set, the matcher depth is capped
                    // at 1.
                    if (((int)closure.Matches & 512) > 0)
                    {
                        this.matcher.MaxDepth = 1;
                    }
                }
                // Cancellation is checked after Search returns and outranks both other outcomes. A
                // true result from Search means TooManyResults only if the search was not
                // cancelled.
                if (this.matcher.Search(limit) && !cancel.IsCancelled)
                {
                    return SearchResult.TooManyResults;
                }
                if (!cancel.IsCancelled)
                {
                    return SearchResult.SearchCompleted;
                }
                return SearchResult.SearchCancelled;
            }

            /// <summary>
            /// When graph is a linked graph, node's index is translated first. Only the first link
            /// whose Target is graph is scanned, for a NodeMap entry whose value equals the index,
            /// and the index becomes that entry's key. For example, with NodeMap {4: 9}, index 9
            /// becomes 4. If no entry matches, nothing is merged, but Search has already run and
            /// its flag is returned.
            /// </summary>
            public bool MergeMatches(AutocompleteQuery query, AddressMatcher2.MatchState2 source, AddressMatcher2 graph, AddressMatcher2.MatchState2 node, LatLon origin, Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches matches, CancelSource.CancellationFlag cancel)
            {
                bool searched;
                List<AutocompleteIndex.GraphHandle.MatchResult> results = this.Search(query, source, origin, matches, cancel, out searched);
                if (graph != query.QueryGraph)
                {
                    bool found = false;
                    foreach (AddressMatcher2.Suggestion link in query.QueryGraph.Links)
                    {
                        if (link.Target == graph)
                        {
                            foreach (int key in link.NodeMap.Keys)
                            {
                                if (link.NodeMap[key] == node.NodeIndex3)
                                {
                                    node.NodeIndex3 = key;
                                    found = true;
                                    break;
                                }
                            }
                            break;
                        }
                    }
                    if (!found)
                    {
                        return searched;
                    }
                }
                // Identity mapping, since the node index is now in the query graph's numbering;
                // the delegate is created once and cached in NodeComparers.Mapping.
                this.MergeMatches(query.QueryGraph, results, node, AutocompleteIndex.GraphHandle.NodeComparers.Mapping ?? (AutocompleteIndex.GraphHandle.NodeComparers.Mapping = new Func<int, int>(AutocompleteIndex.GraphHandle.NodeComparers.Instance.Identity)));
                return searched;
            }

            /// <summary>
            /// Adds names into graph and then, recursively, into each graph it links to, mapping
            /// indices with map at each step. A negative mapped node index means the node has no
            /// counterpart, and both that graph and its links are skipped.
            /// </summary>
            private void MergeMatches(AddressMatcher2 graph, List<AutocompleteIndex.GraphHandle.MatchResult> results, AddressMatcher2.MatchState2 node, Func<int, int> map)
            {
                node.NodeIndex3 = map(node.NodeIndex3);
                if (node.NodeIndex3 < 0)
                {
                    return;
                }
                foreach (AutocompleteIndex.GraphHandle.MatchResult result in results)
                {
                    // A result whose level maps to a negative index is left out of this graph
                    // only.
                    AddressMatcher2.MatchState2 level = result.MatchLevel;
                    level.NodeIndex3 = map(result.MatchLevel.NodeIndex3);
                    if (level.NodeIndex3 >= 0)
                    {
                        graph.AddNames(node, level, result.Text, result.Flags, result.Tokens);
                    }
                }
                // With no results, the node in this graph is marked Substitute2 instead of
                // receiving names.
                if (results.Count == 0)
                {
                    graph.Nodes[node.NodeIndex3].SubstituteType = AddressMatcher2.SubstituteKind.Substitute2;
                }
                foreach (AddressMatcher2.Suggestion link in graph.Links)
                {
                    // Each link gets its own lookup, so FindIndex maps indices through that link
                    // while descending into its target.
                    AutocompleteIndex.GraphHandle.NumberLookup lookup = new AutocompleteIndex.GraphHandle.NumberLookup();
                    lookup.Lookup = link;
                    this.MergeMatches(lookup.Lookup.Target, results, node, new Func<int, int>(lookup.FindIndex));
                }
            }
        }
    }
}
