/*
 * Runs an autocomplete street search and turns cached street matches into scored candidates.
 * Geocode puts its arguments into a SearchRequestFactory, wraps that factory's enumerator in a
 * verifier and passes both to RunSearch. RunSearch builds and configures an AddressMatcher on
 * first use and keeps it in candidateSearch; later calls only swap its selector. When the match
 * flags or the query ask for it, cross streets are resolved before that matcher is built.
 * TryAddCandidate turns one street into a candidate, splitting cost between the two names of an
 * intersection, and keeps the best verified score on the street. Dispose releases the shared
 * dataStream.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Alternative = global::Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches;
using SearchDepth = global::Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.SearchDepth;
using ExcludedResults = global::Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.ExcludedResults;
#pragma warning disable 1591

namespace App.Geocoding
{
	internal partial class AutocompleteIndex : AutocompleteGeocoderBase
	{
		internal partial class CandidateEnumerator : AutocompleteGeocoderBase.ISearchSession, IDisposable
		{
			/// <summary>
			/// The street limit is the current street count plus limit, so 3 individual streets and
			/// a limit of 10 give 13. Predicate gets the collected candidate list after every
			/// search, including a cancelled one.
			/// </summary>
			public SearchResult Geocode(AutocompleteQuery query, LatLon origin, SearchDepth depth, Alternative matches, ICountedItem item, CancelSource.CancellationFlag cancel, ExcludedResults excluded, CachedStreetData current, int limit, int tolerance, int maxResults, Func<AutocompleteGeocoderBase.IStreetIndexSearch> graphFactory, Func<List<CachedStreetData>, bool> predicate)
			{
				var request = new SearchRequestFactory
				{
					Searcher = this,
					Graph = query,
					Matches = matches,
					Cancel = cancel,
					Excluded = excluded,
					Current = current,
					Predicate = predicate,
					Candidates = new List<CachedStreetData>()
				};
				var verifier = new CandidateVerifier(request.CreateEnumerator);
				
				var streetLimit =
					request.Current.NumberOfIndividualStreets + limit;
				var result = RunSearch(request.Graph, origin, depth, request.Matches, item, request.Cancel, streetLimit, tolerance, maxResults, graphFactory, verifier);
				request.Predicate(request.Candidates);
				return result;
			}
			
			/// <summary>
			/// Returns false when the combined intersection link is Valid or the verifier rejects
			/// the candidate. Otherwise it lowers street.bestRank to the verified score.
			/// </summary>
			private bool TryAddCandidate(CachedStreetData street, uint featureId, bool visited, int depth, AddressMatcher.CandidateVerifier verify)
			{
				ushort priority;
				var location = GetStreetLocation(street, featureId, out priority);
				var placeholders = new List<PlaceholderState>();
				if (street.CrossStreet != null)
				{
					// An empty tariff list is passed so that each cost comes from the match weight
					// alone.
					var mainCost = CombineCandidates(new List<Tariff>(), street.Match).Weight;
					var crossCost =
						CombineCandidates(new List<Tariff>(), street.CrossStreet.CrossStreetName.Match).
							Weight;
					// Each placeholder cost is measured above the cheaper name. With a main cost
					// of 5 and a cross cost of 3, the main placeholder gets 2 and the cross
					// placeholder gets 0.
					placeholders.Add(new PlaceholderState
					{
						Cost = mainCost - Math.Min(mainCost, crossCost),
						Rank = street.Match.Link
					});
					placeholders.Add(new PlaceholderState
					{
						Cost = crossCost - Math.Min(mainCost, crossCost),
						Rank = street.CrossStreet.CrossStreetName.Match.Link
					});
					var link = CombineLinks(street.Match.Link, street.CrossStreet.CrossStreetName.Match.Link);
					// CombineLinks yields Valid when both links are Unset, or when Valid is the
					// smaller of two set values. Such an intersection is dropped.
					if (link == PostCodeMatchKind.Valid)
					{
						return false;
					}
					// A cheaper cross street replaces the street's own data, and a tie adds its
					// first street. ZIPs are then counted for each side whose cost is not above
					// the other's, so a tie counts both.
					if (crossCost < mainCost)
					{
						street.CopyFrom(street.CrossStreet.CrossStreetName);
					}
					else if (crossCost == mainCost)
					{
						street.AddStreet(street.CrossStreet.CrossStreetName.Streets[0]);
					}
					if (crossCost >= mainCost)
					{
						street.CountZips(street.Streets[0]);
					}
					if (mainCost >= crossCost)
					{
						street.CountZips(
							street.CrossStreet.CrossStreetName.Streets[0]);
					}
					street.Match.Link = link;
				}
				// The candidate depth is the caller's depth plus the weight that the street's tags
				// add to its match.
				var levels =
					CombineCandidates(street.Tags, street.Match);
				var candidate = new AddressMatcher.Candidate
				{
					Priority = priority,
					Depth = depth + levels.Weight,
					Link = street.Match.Link,
					Bounds = new BoundingBox(new[] { location }),
					IsVisited = visited
				};
				// Each placeholder becomes a child clone whose depth adds that name's extra cost
				// and whose link is that name's own match link.
				foreach (var placeholder in placeholders)
				{
					var child = candidate.Clone();
					child.Depth += placeholder.Cost;
					child.Link = placeholder.Rank;
					candidate.Children.Add(child);
				}
				var found = verify(candidate);
				if (!found.Found)
				{
					return false;
				}
				street.bestRank = Math.Min(street.bestRank,
					found.Score);
				return true;
			}
			
			/// <summary>
			/// Unset counts as absent. When both links are set, the lower numeric enum value wins.
			/// </summary>
			private PostCodeMatchKind CombineLinks(PostCodeMatchKind first, PostCodeMatchKind second)
			{
				if (first == PostCodeMatchKind.Unset &&
					second == PostCodeMatchKind.Unset)
				{
					return PostCodeMatchKind.Valid;
				}
				if (first == PostCodeMatchKind.Unset)
				{
					return second;
				}
				if (second == PostCodeMatchKind.Unset)
				{
					return first;
				}
				return (PostCodeMatchKind) Math.Min((int) first,
					(int) second);
			}
			/// <summary>
			/// An intersection's first crossing point comes first. Otherwise a valid house-number
			/// location is used, with the number clamped to ushort.MaxValue. The code falls back to
			/// the geometry midpoint whenever the number stays 0, which includes a street number of
			/// 0.
			/// </summary>
			private LatLon GetStreetLocation(CachedStreetData street, uint featureId, out ushort number)
			{
				number = 0;
				if (street.CrossStreet != null)
				{
					return street.CrossStreet.Intersections[0].Location;
				}
				var location = LatLon.Empty;
				if (street.StreetNumber >= 0)
				{
					location = street.GetLocation(street.StreetNumber);
					if (location.IsValid)
					{
						number = (ushort) Math.Min(street.StreetNumber,
							ushort.MaxValue);
					}
				}
				if (number == 0)
				{
					location = GetMidpoint(featureId);
				}
				return location;
			}
			
			private LatLon GetMidpoint(uint featureId)
			{
				int pointCount;
				bool reversed;
				var points = QueryGeometry(featureId, false, out pointCount, out reversed);
				// Integer division picks the middle point, so both 4 points and 5 points give
				// index 2.
				return points[points.Length / 2];
			}
			
			/// <summary>
			/// pointCount and reversed are filled only on the street-point path. The link-ends path
			/// leaves them at 0 and false.
			/// </summary>
			public LatLon[] QueryGeometry(uint feature, bool linkEnds, out int
				pointCount, out bool reversed)
			{
				var info = new FeatureInfo
				{
					file = owner.RepositoryId,
					offset = feature
				};
				pointCount = 0;
				reversed = false;
				if (!linkEnds)
				{
					return GBMarshalHelper.QueryStreetPoints(info, out pointCount, out reversed);
				}
				return GBMarshalHelper.QueryLinkEnds(info);
			}
			internal virtual SearchResult RunSearch(
				AutocompleteQuery query,
				LatLon origin,
				SearchDepth depth,
				Alternative matches,
				ICountedItem item,
				CancelSource.CancellationFlag cancel,
				int limit,
				int tolerance,
				int maxResults,
				Func<AutocompleteGeocoderBase.IStreetIndexSearch> graphFactory,
				CandidateVerifier verify
			)
			{
				var checker = new ResultChecker
				{
					Verify = verify,
					Limit = limit,
					Tolerance = tolerance
				};
				var comparers = item as AddressMatcher.RouteNodeComparers;
				var selector = new AddressMatcher.CandidateSelector(checker.CheckResult);
				// The matcher is built only once. Flags, depth and format from that first call
				// stay in effect, and later calls replace only CandidateFunc.
				if (candidateSearch == null)
				{
					// The BlockSize bits, or a query with cross streets, trigger cross-street
					// resolution before the matcher exists.
					if (((int)matches & BlockSize) > 0 || query.CrossStreets != null)
					{
						ResolveCrossStreets(query, origin, matches, cancel,
							graphFactory);
					}
					candidateSearch = new AddressMatcher(dataStream, query.QueryGraph, comparers, origin, cancel, AddressMatcher2.SubstituteKind.Primary, AddressMatcher2.SubstituteKind.Zone
						, owner.BuildCountryList(), query.QueryGraph.Cursor, selector);
					candidateSearch.AllowPartial = ((int)matches & BlockSize) > 0;
					// Flag bit 512 limits the matcher to a depth of 1.
					if (((int)matches & 512) > 0)
					{
						candidateSearch.MaxDepth = 1;
					}
					// Only High depth turns caching and freezing off.
					candidateSearch.EnableCaching = depth != SearchDepth.High;
					candidateSearch.IsFrozen = depth != SearchDepth.High;
					candidateSearch.IsReadOnly = true;
					candidateSearch.AddressFormat = query.FormatFlags;
					candidateSearch.CandidateGeometryFunc = new AddressMatcher.GeometryCandidateSelector(QueryGeometry);
				}
				else
				{
					candidateSearch.CandidateFunc = selector;
				}
				// A true return from Search with maxResults is reported as TooManyResults, but
				// only when the search was not cancelled.
				if (candidateSearch.Search(maxResults) && !cancel.IsCancelled)
				{
					return SearchResult.TooManyResults;
				}
				return !cancel.IsCancelled ? SearchResult.SearchCompleted : SearchResult.SearchCancelled;
			}
			
			/// <summary>
			/// Walks the match states breadth-first from the graph cursor, skipping any state key
			/// already seen. It does nothing when the factory does not return a GraphHandle.
			/// </summary>
			private void ResolveCrossStreets(AutocompleteQuery query, LatLon origin, Alternative matches, CancelSource.CancellationFlag cancel, Func<AutocompleteGeocoderBase.IStreetIndexSearch> graphFactory)
			{
				var graph = query.QueryGraph;
				GraphHandle handle = graphFactory() as GraphHandle;
				bool hasNoSubstitute = false;
				if (handle != null)
				{
					var pending = new Queue<AddressMatcher2.MatchState2>();
					pending.Enqueue(graph.Cursor);
					var seen = new Set<uint>();
					while (pending.Count > 0)
					{
						var state = pending.Dequeue();
						var key = AddressMatcher.GetStateKey(
							ref state);
						if (!seen.Contains(key))
						{
							seen.Add(key);
							// A node is processed only if it has a Placeholder substitute and
							// parent node info.
							hasNoSubstitute =
								(graph.Nodes[state.NodeIndex3].SubstituteType & AddressMatcher2.SubstituteKind.Placeholder) ==
								0;
							if (graph.Nodes[state.NodeIndex3].ParentNodeInfo != null && !hasNoSubstitute)
							{
								ProcessNode(query, state, origin, matches, cancel,
									handle);
							}
							var positions = graph.FindPositions(state, AddressMatcher2.SubstituteKind.All);
							foreach (var position in positions)
							{
								// Only uncaptured positions are queued for the walk.
								if (!position.Position.IsCaptured)
								{
									pending.Enqueue(position.Position);
								}
							}
						}
					}
				}
			}
			/// <summary>
			/// Filters the query graph from the source state, using the resolver's ResolveNode as
			/// the filter callback.
			/// </summary>
			private void ProcessNode(AutocompleteQuery query, AddressMatcher2.MatchState2 sourceNode, LatLon origin, Alternative matches, CancelSource.CancellationFlag cancel, GraphHandle handle)
			{
				var resolver = new CandidateResolver
				{
					Searcher = handle,
					Graph = query,
					SourceNode = sourceNode,
					Origin = origin,
					Matches = matches,
					Cancel = cancel
				};
				resolver.Graph.QueryGraph.FilterNodes(resolver.SourceNode, new Func<AddressMatcher2, AddressMatcher2.MatchState2, bool>(resolver.ResolveNode));
			}
			internal AddressMatcher ActiveSearch => candidateSearch;
			
			/// <summary>
			/// Calls Dispose3(true) to release dataStream, then suppresses finalization.
			/// </summary>
			public void Dispose()
			{
				Dispose3(true);
				GC.SuppressFinalize(this);
			}
			
			/// <summary>
			/// With disposing false nothing is released.
			/// </summary>
			public void Dispose3(bool disposing)
			{
				if (disposing && dataStream != null)
				{
					dataStream.Dispose();
				}
			}
			
			private partial class PlaceholderState
			{
				/// <summary>
				/// Cost is this name's weight above the cheaper of the two names, and Rank is this
				/// name's match link.
				/// </summary>
				public int Cost;
				public PostCodeMatchKind Rank;
			}
		}
	}
}
