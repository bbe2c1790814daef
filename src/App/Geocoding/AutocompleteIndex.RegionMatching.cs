/*
 * Matches regions and zones from the code table against an autocomplete query, and judges how well
 * a postcode agrees with a matched region. Search runs an AddressMatcher over the secondary
 * stream, whose selector fills a shared candidate list, and BuildResults turns those candidates
 * into de-duplicated, distance-sorted rows. CreateMatch, TryResolve and TryMatchAddress form one
 * chain: they build a RegionHierarchy from an entry, run the index's FindRoute on it for a score,
 * and attach the resulting match set and postcode to the region. GetMatchStatus compares a
 * postcode with a region, either by its location against the region bounds or by name suffixes,
 * through a lookup cache held on the index.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Normalization;

namespace App.Geocoding
{
    internal partial class AutocompleteIndex : AutocompleteGeocoderBase
    {
        internal partial class GraphHandle : AutocompleteGeocoderBase.IStreetIndexSearch, IDisposable
        {
            /// <summary>
            /// One output row of Search: the text of a code-table entry, carrying the level, flags
            /// and hierarchy tokens of the candidate it came from.
            /// </summary>
            internal class MatchResult
            {
                public string Text;
                public AddressMatcher2.MatchState2 MatchLevel;
                public List<Tariff> Flags;
                public string[] Tokens;
            }

            /// <summary>
            /// Filled in while the matcher runs; Zone supplies the ids that BuildResults expands
            /// into rows, and Address supplies the token prefix used for de-duplication.
            /// </summary>
            internal class Candidate
            {
                public RegionHierarchy Address;
                public CodeTable.Entry Zone;
                public AddressMatcher2.MatchState2 Level;
                public List<Tariff> Flags;
                public int Score;
            }

            private sealed partial class SearchClosure
            {
                public AutocompleteQuery Query;
                public AutocompleteGeocoder.AllowedMatches Matches;
                public Func<RegionHierarchy, bool> Accept;
                public GraphHandle Owner;
            }

            /// <summary>
            /// Collects candidates through state.Collect while the matcher walks the query graph,
            /// then hands them to BuildResults capped at the comparers' ResultLimit.
            /// </summary>
            internal virtual List<MatchResult> Search(
              AutocompleteQuery query, AddressMatcher2.MatchState2 sourceNode,
              LatLon origin, AutocompleteGeocoder.AllowedMatches allowedMatches, CancelSource.CancellationFlag cancel, out bool found)
            {
                MultiMatchState state = new MultiMatchState();
                state.Owner = this;
                state.Query = query;
                state.Matches = allowedMatches;
                state.Candidates = new List<Candidate>();
                AddressMatcher.CandidateSelector selector = new AddressMatcher.CandidateSelector(state.Collect);
                AddressMatcher.RouteNodeComparers comparers = new AddressMatcher.RouteNodeComparers(0);
                AddressMatcher matcher = new AddressMatcher(this.secondaryStream, state.Query.QueryGraph, comparers, origin, cancel,
                    AddressMatcher2.SubstituteKind.Zone, AddressMatcher2.SubstituteKind.Zone,
                    this.index.BuildCountryList(), sourceNode, selector);
                // The default depth is 500; when Possibility is allowed, the depth grows to 700
                // but MaxDepth drops to 1.
                int depth = 500;
                if ((state.Matches & AutocompleteGeocoder.AllowedMatches.Possibility) > 0)
                {
                    depth = 700;
                    matcher.MaxDepth = 1;
                }
                matcher.IsFrozen = true;
                matcher.Search(depth);
                // found counts the raw candidates before duplicate and parent filtering, so it can
                // be true while the returned list is empty.
                found = state.Candidates.Count > 0;
                return this.BuildResults(state.Candidates, comparers.ResultLimit);
            }

            /// <summary>
            /// Drops repeated candidates, sorts the rest by distance, then emits one row per zone
            /// id whose entry shares the zone's parent.
            /// </summary>
            private List<MatchResult> BuildResults(List<Candidate> candidates, int limit)
            {
                DuplicateCheck check = new DuplicateCheck();
                check.Owner = this;
                check.Limit = limit;
                check.Candidates = candidates;
                // FindAll returns a new list, so the caller's candidate list is left unchanged.
                check.Candidates = check.Candidates.FindAll(new Predicate<Candidate>(check.IsNewCandidate));
                check.Candidates.Sort(new Comparison<Candidate>(NodeComparers.Instance.CompareDistances));
                Set<string> seen = new Set<string>();
                List<MatchResult> results = new List<MatchResult>();
                foreach (Candidate candidate in check.Candidates)
                {
                    string prefix = string.Join(",", candidate.Address.Tokens);
                    foreach (uint id in candidate.Zone.Ids)
                    {
                        // The key is the comma-joined tokens with the id appended, e.g. tokens
                        // ["X","Y"] and id 7 give "X,Y7", so the same id under the same token path
                        // yields only one row even across several candidates.
                        string key = prefix + id;
                        if (!seen.Contains(key))
                        {
                            seen.Add(key);
                            CodeTable.Entry entry = this.codeTable.GetEntry(id);
                            // Keeps only ids whose entry has the same parent as the candidate's
                            // zone; ids under other parents are marked seen but produce no row.
                            if (entry.ParentId == candidate.Zone.ParentId)
                            {
                                results.Add(new MatchResult
                                {
                                    Text = entry.Text,
                                    MatchLevel = candidate.Level,
                                    Flags = candidate.Flags,
                                    Tokens = candidate.Address.Tokens
                                });
                            }
                        }
                    }
                }
                return results;
            }

            /// <summary>
            /// Returns null with score 0 when the entry's level is outside levelMask or address
            /// matching fails; otherwise returns the region with Match and Postcode filled in.
            /// </summary>
            private RegionHierarchy CreateMatch(CodeTable.Entry entry, AutocompleteQuery query, AutocompleteGeocoder.AllowedMatches allowedMatches, ref AddressMatcher2.MatchState2 state, string exhaustedTokens, List<Tariff> tariffs, out int score, ushort levelMask)
            {
                if ((levelMask & NormalizationProfile.GetRegionLevelMask(entry.Level)) == 0)
                {
                    score = 0;
                    return null;
                }
                // Tokens come from the entry's parent, so they describe the hierarchy above this
                // entry and not the entry itself.
                RegionHierarchy region = new RegionHierarchy()
                {
                    Text = entry.Text,
                    Bounds = entry.Bounds,
                    Weight = entry.Weight,
                    Rank = entry.Rank,
                    Level = entry.Level,
                    SearchCountry = query.SearchCountry,
                    Priority = (int)entry.Priority,
                    RepositoryId = this.index.RepositoryId,
                    ExhaustedTokens = exhaustedTokens,
                    Tokens = codeTable.GetTokens(entry.ParentId),
                    Tariffs = tariffs
                };
                if (!this.TryResolve(query, region, allowedMatches, ref state, exhaustedTokens, out score))
                {
                    return null;
                }
                return region;
            }

            /// <summary>
            /// Match and Postcode are written to the region even when matching fails.
            /// </summary>
            private bool TryResolve(AutocompleteQuery matchingEngine, RegionHierarchy newResult, AutocompleteGeocoder.AllowedMatches allowedMatches, ref AddressMatcher2.MatchState2 specificAddress, string exhaustedTokens, out int score)
            {
                RegionMatchSet additionalInfo;
                AutocompleteQuery.PostcodeInfo districtInfo;
                var newResultArg = newResult;
                var success = TryMatchAddress(matchingEngine, specificAddress, newResultArg, allowedMatches, out additionalInfo, out districtInfo, out score);
                newResultArg.Match = additionalInfo;
                newResultArg.Postcode = districtInfo;
                return success;
            }

            /// <summary>
            /// Builds a MatchCandidate covering the levels below the region and asks the index's
            /// FindRoute for a route; the route's Score becomes the result score.
            /// </summary>
            private bool TryMatchAddress(AutocompleteQuery query, AddressMatcher2.MatchState2 state, RegionHierarchy region, AutocompleteGeocoder.AllowedMatches allowedMatches, out RegionMatchSet match, out AutocompleteQuery.PostcodeInfo postcode, out int score)
            {
                PostcodeResolver resolver = new PostcodeResolver();
                resolver.Session = this;
                resolver.Query = region;
                score = 0;
                // A captured state counts as success straight away, with an empty match set, an
                // empty postcode and score 0.
                if (state.IsCaptured)
                {
                    match = new RegionMatchSet();
                    postcode = new AutocompleteQuery.PostcodeInfo();
                    return true;
                }
                // For a region at level 2 with LevelCount 6, the offset is 3 and the candidate
                // spans 3 levels; for level -3, the offset is 0 and the first argument is 2.
                int levelOffset = resolver.Query.Level >= 0 ? resolver.Query.Level + 1 : 0;
                MatchCandidate candidate = new MatchCandidate(Math.Max(0, -1 - resolver.Query.Level), this.codeTable.LevelCount - levelOffset, query.SearchCountry, levelOffset);
                candidate.SetTokens(new string[0], resolver.Query.Tokens);
                candidate.Prepare();
                StreetNumberFilter numberFilter = new StreetNumberFilter(resolver.ResolvePostcode);
                PostcodeMatchFilter postcodeFilter = new PostcodeMatchFilter(NodeComparers.Instance.ShouldSkip);
                // Allowing Possibility lets FindRoute run with a tolerance of 1 instead of 0.
                int tolerance = (allowedMatches & AutocompleteGeocoder.AllowedMatches.Possibility) > 0 ? 1 : 0;
                bool ambiguous, exhausted;
                AutocompleteIndex.MatchResult result = this.index.FindRoute(candidate, query, ref state, null, numberFilter, postcodeFilter, tolerance, true, out match, out postcode, out ambiguous, out exhausted);
                bool resolved = result != null;
                if (resolved)
                {
                    score = result.Score;
                }
                return resolved;
            }

            /// <summary>
            /// A valid postcode under Possibility is skipped; otherwise the locality's postcode
            /// hashes decide, and a location is used only when no hashes are found.
            /// </summary>
            public PostCodeMatchKind GetMatchStatus(AutocompleteQuery.PostcodeInfo postcode, RegionHierarchy region,
              bool possibility)
            {
                if (postcode.IsValidPostcode & possibility)
                {
                    return PostCodeMatchKind.Skipped;
                }
                string key = postcode.Locality;
                int[] list;
                // Lookups are cached per locality on the index, so handles sharing the index reuse
                // earlier trie searches; an empty result is cached too.
                if (!this.index.LookupCache.TryGetValue(key, out list))
                {
                    list = this.index.Trie.FindPostcodes(key, this.index.SearchCountry);
                    lock (this)
                    {
                        this.index.LookupCache[key] = list;
                    }
                }
                if ((list.Length == 0)
                    && postcode.Location.IsValid)
                {
                    return this.ClassifyUnmatched(postcode, region);
                }
                if (list.Length == 0)
                {
                    return PostCodeMatchKind.Unknown;
                }
                return this.ClassifyHashes(region, list);
            }

            /// <summary>
            /// Exact when the location lies inside the region bounds, Near when its distance to the
            /// box is below the fixed threshold, otherwise Mismatch.
            /// </summary>
            private PostCodeMatchKind ClassifyUnmatched(AutocompleteQuery.PostcodeInfo postcode, RegionHierarchy region)
            {
                var myItem = postcode.Location;
                var myMap = region.Bounds;

                if (myMap.Contains(myItem))
                {
                    return PostCodeMatchKind.Exact;
                }
                if (AutocompleteGeocoder.GetDistanceToBoundingBox(myMap, myItem) < 1600000000L)
                {
                    return PostCodeMatchKind.Near;
                }
                return PostCodeMatchKind.Mismatch;
            }

            /// <summary>
            /// Keeps the longest name suffix shared with any cached zip record and stops early on a
            /// full match. For a region with 2 tokens, length is 3: a best suffix of 3 gives Exact,
            /// 2 gives Near, and 0 or 1 gives Mismatch.
            /// </summary>
            private PostCodeMatchKind ClassifyHashes(RegionHierarchy region, int[] hashes)
            {
                int num = 0;
                int length = region.Tokens.Length + 1;
                for (int i = 0; i < hashes.Length; i++)
                {
                    GBMarshalHelper.FakeZip zip = GBMarshalHelper.ReadFakeZipCached(this.index.Repository.Id, hashes[i]);
                    int num3 = this.CommonSuffixLength(region, zip.Regions, zip.Names);
                    if (num3 > num)
                    {
                        num = num3;
                        if (num == length)
                        {
                            break;
                        }
                    }
                }
                // The num > 0 test means a region with no tokens is never Near: a suffix of 0 is a
                // Mismatch and 1 is Exact.
                if ((num == (length - 1)) && (num > 0))
                {
                    return PostCodeMatchKind.Near;
                }
                if (num != length)
                {
                    return PostCodeMatchKind.Mismatch;
                }
                return PostCodeMatchKind.Exact;
            }

            /// <summary>
            /// Compares the sequence [Text, Tokens...] with second followed by first, walking from
            /// their ends, and counts how many trailing items match by ordinal string equality.
            /// E.g. Text "A", Tokens ["B","C"], first ["C"], second ["A","B"] gives 3.
            /// </summary>
            public int CommonSuffixLength(RegionHierarchy region, string[] first, string[] second)
            {
                int num = region.Tokens.Length;
                int num2 = 0;
                // The loop stops after num + 1 steps, or earlier once first and second together
                // run out of entries.
                while ((num2 < (num + 1)) && (num2 < (first.Length + second.Length)))
                {
                    // Steps 0 to num-1 walk Tokens from the last item backwards; step num uses the
                    // region's own Text.
                    string str = (num2 != num) ? region.Tokens[(region.Tokens.Length - num2) - 1] : region.Text;
                    // first is read backwards before second, so the last item of first is compared
                    // first.
                    string str2 = (num2 >= first.Length) ? second[(second.Length - (num2 - first.Length)) - 1] : first[(first.Length - num2) - 1];
                    if (str != str2)
                    {
                        break;
                    }
                    num2++;
                }
                return num2;
            }

            #region IDisposable Members


            /// <summary>
            /// Releases both streams and suppresses finalization for this handle.
            /// </summary>
            public void Dispose()
            {
                this.DisposeResources(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The streams are disposed only when disposing is true; either stream may be null and
            /// is then skipped.
            /// </summary>
            public void DisposeResources(bool disposing)
            {
                if (disposing)
                {
                    if (this.primaryStream != null)
                    {
                        this.primaryStream.Dispose();
                    }
                    if (this.secondaryStream != null)
                    {
                        this.secondaryStream.Dispose();
                    }
                }
            }
            #endregion
        }
    }
}
