using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;

namespace App.Geocoding
{
    internal partial class AddressMatcher
    {
        /// <summary>
        /// Idle (root), Running and Paused candidates stand on a trie node whose text has been
        /// matched: its edges and locations are expanded.
        /// </summary>
        private void ProcessNode(PriorityQueue<AddressCandidate> queue, AddressCandidate candidate, bool resumed)
        {
            if (!resumed && candidate.Cursor.Position > 0)
            {
                this.searchContext.VisitedNodes.Add(GetNodeKey(ref candidate.Cursor));
            }
            if (candidate.Priority > this.searchContext.BaseMaxOperationCost + this.searchContext.CostHandicap)
            {
                return;
            }
            this.ExploreNode(queue, candidate, resumed);
        }

        /// <summary>
        /// A Queued candidate was reached over an edge: the node's text is matched against the
        /// query, and every match becomes a candidate on that node. With no match, a partial
        /// search retries it as Failed.
        /// </summary>
        private void ProcessQueued(PriorityQueue<AddressCandidate> queue, AddressCandidate candidate, bool completed)
        {
            string text = this.trieReader.ReadTrieNode(candidate.TrieNodeIndex, true, false, this.UseCache && this.EnableCaching).Text;
            if (text.Length == 0)
            {
                this.ExploreNode(queue, candidate, completed);
                return;
            }
            List<AddressCandidate> incoming = new List<AddressCandidate>();
            List<AddressCandidate> outgoing = new List<AddressCandidate>();
            foreach (AddressMatcher2.MatchResult2 result in this.ExpandQuery(candidate, text, this.primaryIndex | this.secondaryIndex))
            {
                AddressMatcher2.MatchState2 state = result.Position;
                bool matched;
                List<AddressCandidate> items = this.FindMatches(ref state, candidate, result, (uint)candidate.IncludeMask, false, 0, text, string.Empty,
                    candidate.MatchedCount + text.Length, this.primaryIndex, candidate.Score, candidate.Score, candidate.Cost, 0, candidate.Levels,
                    candidate.Levels.StreetCount, 0, candidate.NodeFlags, candidate.IsApproximate, out matched);
                foreach (AddressCandidate item in items)
                {
                    (item.EndState.EndsQuery ? incoming : outgoing).Add(item);
                }
            }
            if (incoming.Count + outgoing.Count == 0)
            {
                if (this.AllowPartial && candidate.Mode != ParseMode.Failed)
                {
                    AddressCandidate failed = candidate.Clone();
                    failed.Mode = ParseMode.Failed;
                    failed.IsPartial = true;
                    queue.Enqueue(failed);
                }
                return;
            }
            this.EnqueueGroups(queue, candidate, completed, incoming, outgoing);
        }

        /// <summary>Cancelled candidates stand on a location tree node: its rows are reported.</summary>
        private void ProcessCancelled(PriorityQueue<AddressCandidate> queue, AddressCandidate candidate)
        {
            this.ExpandLocationTree(queue, candidate);
        }

        /// <summary>
        /// With partial matches allowed, a reachable failed candidate still reports the locations
        /// of its node, charged one error.
        /// </summary>
        private void HandleFailed(uint nodeOffset, PriorityQueue<AddressCandidate> queue, AddressCandidate candidate, bool allowPartial, out bool handled)
        {
            handled = false;
            if (!allowPartial)
            {
                return;
            }
            ReachabilityChecker checker = new ReachabilityChecker();
            checker.Owner = this;
            checker.Node = candidate;
            checker.IsReachable = candidate.Constraint.NodeIndex3 == 0 && this.IsCandidateReachable(candidate);
            checker.CheckReachability();
            if (!checker.IsReachable)
            {
                return;
            }
            LocationTrieReader.TrieNode node = this.trieReader.ReadTrieNode(nodeOffset, false, true, this.UseCache);
            foreach (LocationTrieReader.TrieLocation location in node.Locations)
            {
                this.ReadLeafNode(queue, candidate, candidate.State, location.Leaf, false, GetCost(1));
                handled = true;
            }
        }

        /// <summary>
        /// Hands one found row to the candidate selector. Returns false only when the result limit
        /// is reached; result tells the tree reader whether to go on.
        /// </summary>
        private bool ExpandCandidate(uint candidateId, PriorityQueue<AddressCandidate> queue, AddressCandidate current, bool skipRequeue, out bool result)
        {
            result = true;
            if (this.searchContext.ResultLimit > 0 && this.searchContext.MatchesFound >= this.searchContext.ResultLimit && !this.searchContext.Unbounded)
            {
                return false;
            }
            if (this.candidateFunc == null)
            {
                return true;
            }
            BTreeRowContext row = new BTreeRowContext();
            row.Offset = candidateId;
            row.Key = candidateId;
            row.RowId = candidateId;
            row.Level = current.State;
            row.Name = current.MatchedText;
            row.Round = current.LevelMask;
            row.IsPrefix = current.IsFallback || current.IsPartial;
            row.Address = current.Rules;
            if (current.Tariffs != null)
            {
                row.Tariffs.AddRange(current.Tariffs);
            }
            ResultFactory factory = new ResultFactory();
            factory.Owner = this;
            factory.CandidateId = candidateId;
            factory.Options = current.Options;
            factory.Segment = current;
            bool proceed;
            bool skipped;
            this.candidateFunc(row, out proceed, out skipped, new CandidateVerifier(factory.CreateResult));
            if (skipped)
            {
                this.HandleTruncation(current);
            }
            if (!proceed)
            {
                this.cancelled = true;
            }
            result = proceed;
            return true;
        }

        /// <summary>
        /// Scores a row: the caller's depth and priority plus what the trie path cost; with
        /// children, the best child. Dead ends and rows over the cost ceiling are not found.
        /// </summary>
        private SearchResult2 VerifyCandidate(Candidate details, uint candidateId, RouteOptions options, AddressCandidate segment)
        {
            SearchResult2 result = new SearchResult2();
            int score = this.ScoreCandidate(details, segment);
            result.Found = !details.IsDeadEnd && score <= this.searchContext.BaseMaxOperationCost + this.searchContext.CostHandicap;
            result.Score = score;
            if (result.Found)
            {
                this.searchContext.MatchesFound++;
                if (this.searchContext.Unbounded)
                {
                    this.searchContext.ResultLimit = Math.Max(this.searchContext.ResultLimit, score);
                }
            }
            return result;
        }

        private int ScoreCandidate(Candidate details, AddressCandidate segment)
        {
            if (details.Children.Count > 0)
            {
                int best = int.MaxValue;
                foreach (Candidate child in details.Children)
                {
                    best = Math.Min(best, this.ScoreCandidate(child, segment));
                }
                return best;
            }
            int score = details.Depth + details.Priority + segment.Priority;
            if (segment.IsPartial)
            {
                score += StepThree;
            }
            if (segment.IsApproximate)
            {
                score += UnitStep;
            }
            return (int)Math.Round(score * this.Scale);
        }

        private bool IsCandidateReachable(AddressCandidate node)
        {
            return node.Priority <= this.searchContext.BaseMaxOperationCost + this.searchContext.CostHandicap && (node.Part == null || !node.Part.Incomplete);
        }

        /// <summary>Reads the leaf of a location at every query position reached (or the candidate's own state).</summary>
        private bool EnqueueLocation(PriorityQueue<AddressCandidate> queue, AddressCandidate current, List<AddressMatcher2.CursorPosition> positions, LocationTrieReader.TrieLocation location, bool passThrough, int costOffset)
        {
            if (positions.Count == 0)
            {
                positions = new List<AddressMatcher2.CursorPosition> { new AddressMatcher2.CursorPosition(ref current.State, 0) };
            }
            return this.ReadLeafNode(queue, current, positions, location.Leaf, passThrough, costOffset + (location.IsWeighted ? UnitStep : 0));
        }

        private int GetCost(AddressMatcher2.MatchResult2 result)
        {
            return GetCost(result.Score.Cost) + (result.IsPrefix ? UnitStep : 0);
        }

        private int GetCost(int edits)
        {
            return edits * StepThree;
        }

        /// <summary>
        /// Scores a house number: all digits score best, a number with a suffix less; errors,
        /// captured states and substitutions cost, a local trie node earns a bonus.
        /// </summary>
        private int ScoreHouseNumber(string houseNumber, LocationTrieReader.TrieFlags flags, AddressMatcher2.MatchContext context, int offset, int errors, bool captured, bool substituting, ref bool approximate)
        {
            string text = houseNumber.Trim();
            int digits = offset;
            while (digits < text.Length && char.IsDigit(text[digits]))
            {
                digits++;
            }
            if (digits == offset)
            {
                approximate = true;
                return 0;
            }
            int score = digits == text.Length ? MidRadius : HalfRadius;
            score -= errors * MinQueueLength;
            if (captured)
            {
                score -= MinQueueLength;
            }
            if (substituting)
            {
                approximate = true;
            }
            if ((flags & LocationTrieReader.TrieFlags.Local) != 0)
            {
                score += MinQueueLength;
            }
            return Math.Max(0, score);
        }

        private void HandleTruncation(AddressCandidate candidate)
        {
            this.searchContext.CostHandicap += UnitStep;
            candidate.IsPartial = true;
            if (candidate.Part != null)
            {
                candidate.Part.Incomplete = true;
            }
        }

        /// <summary>
        /// Builds the candidate for a query match on the parent's trie node: position is where
        /// the match ends in the query graph, state the state it was checked against.
        /// </summary>
        private AddressCandidate BuildCandidate(AddressCandidate parent, ParseMode mode, uint mask, int extraErrors, bool substituting, AddressMatcher2.MatchResult2 match,
            ref AddressMatcher2.MatchState2 position, ref AddressMatcher2.MatchState2 state, int score, int cost, int substitutionCost, AddressMatcher2.LevelCounts counts,
            int levelIndex, int depth, int limit, EditDistance2.EditDistanceResult distance, string prefix, LocationTrieReader.TrieFlags nodeFlags, LocationTrieReader.TrieFlags flags)
        {
            if (limit > 0 && depth > limit)
            {
                return null;
            }
            EditDistance2.EditDistanceResult edit = distance ?? match.Score;
            LocationTrieReader.TrieMask include = mask == 0 ? parent.IncludeMask : (LocationTrieReader.TrieMask)mask;
            AddressCandidate candidate = this.CreateState(parent, mode, parent.TrieNodeIndex, prefix.Length, prefix.Length == 0, match, ref position, ref state, 0,
                state.NodeIndex3, score, counts, levelIndex, parent.End, position.Position, edit, prefix, include, parent.ExcludeMask);
            if (candidate == null)
            {
                return null;
            }
            candidate.State = position;
            candidate.Cursor = state;
            candidate.Cost = cost + (substituting ? GetCost(substitutionCost) : 0);
            candidate.BaseCost = parent.Cost;
            candidate.BaseKey = (int)parent.TrieNodeIndex;
            candidate.ErrorCount = parent.ErrorCount + extraErrors;
            candidate.Distance = edit;
            candidate.NodeFlags = nodeFlags == LocationTrieReader.TrieFlags.None ? flags : nodeFlags;
            candidate.Options = parent.Options;
            candidate.Owner = this.pageLoader ?? parent.Owner;
            candidate.Source = parent.Source;
            candidate.LevelCost = parent.LevelCost;
            candidate.EntranceCost = parent.EntranceCost;
            candidate.Penalty = parent.Penalty;
            candidate.Bounds = parent.Bounds;
            candidate.PrimaryBounds = parent.PrimaryBounds;
            candidate.AlternateBounds = parent.AlternateBounds;
            candidate.LevelMask = parent.LevelMask;
            candidate.RoutingData = parent.RoutingData;
            candidate.StartPosition = parent.Position;
            candidate.StartToken = parent.LastToken;
            candidate.Constraint = parent.Constraint;
            candidate.IsReverse = parent.IsReverse;
            candidate.Origin = parent.Origin ?? parent;
            return candidate.Priority > this.searchContext.BaseMaxOperationCost + this.searchContext.CostHandicap ? null : candidate;
        }

        /// <summary>Region names take part in matching on the region trie, or once a region level was matched.</summary>
        private bool ShouldIncludeRegion(AddressCandidate candidate)
        {
            return this.Renderer == PageRenderer.Secondary || candidate.Levels.RegionCount > 0;
        }

        private uint GetNodeKey(ref AddressMatcher2.MatchState2 state)
        {
            return GetStateKey(ref state);
        }

        /// <summary>The box of a trie range; invalid corners, or a box outside the outer one, keep the outer one.</summary>
        private BoundingBox BuildBounds(LatLon low, LatLon high, BoundingBox outer)
        {
            if (!low.IsValid || !high.IsValid)
            {
                return outer;
            }
            BoundingBox box = new BoundingBox(low, high);
            if (outer != null && outer.IsValid && !outer.Intersects(box))
            {
                return outer;
            }
            return box;
        }

        /// <summary>One key per (trie node, query state, direction).</summary>
        private ulong[] BuildKeys(ref AddressMatcher2.MatchState2 state, uint nodeIndex, bool isReverse)
        {
            ulong key = ((ulong)nodeIndex << 32) | GetStateKey(ref state);
            return new ulong[] { isReverse ? key ^ (1UL << 63) : key };
        }

        /// <summary>A node entered through few ports is more specific and costs more to enter.</summary>
        private int CalculateEntranceCost(uint[] ports)
        {
            return ports == null || ports.Length == 0 ? 0 : StepThree / ports.Length;
        }

        /// <summary>
        /// Cost of reading text over a trie edge: a change of token kind, a substitute, a required
        /// port and overlong tokens cost; the sum is scaled by Scale.
        /// </summary>
        private int ComputeMatchCost(string text, LocationTrieReader.TokenKind token, LocationTrieReader.TokenKind lastToken, int position, int startPosition,
            bool isSubstitute, bool mustHavePort, ref bool approximate)
        {
            int cost = 0;
            if (lastToken != LocationTrieReader.TokenKind.None && token != lastToken)
            {
                cost += UnitStep;
            }
            if (isSubstitute)
            {
                cost += UnitStep;
                approximate = true;
            }
            if (mustHavePort)
            {
                cost += StepThree;
            }
            if (position - startPosition + text.Length > DefaultSpan)
            {
                cost += StepFour;
            }
            return (int)Math.Round(cost * this.Scale);
        }

        private int GetKindPenalty(LocationTrieReader.TokenKind kind)
        {
            switch (kind)
            {
                case LocationTrieReader.TokenKind.Number:
                    return UnitStep;
                case LocationTrieReader.TokenKind.Region:
                    return StepThree;
                case LocationTrieReader.TokenKind.Postcode:
                    return StepFour;
                default:
                    return 0;
            }
        }

        /// <summary>Skipped levels cost more the higher they are.</summary>
        private int GetNodeCost(AddressMatcher2.LevelCounts levels)
        {
            return (levels.CityCount + levels.StreetCount) * UnitStep + levels.RegionCount * StepThree + levels.CountryCount * StepFour;
        }

        /// <summary>Values up to threshold count once, the excess twice.</summary>
        internal static ulong CalculateCost(uint value, uint threshold, bool useCache)
        {
            return value <= threshold ? value : threshold + 2UL * (value - threshold);
        }

        /// <summary>A hash of a query state (node, offset, position, captured), used to visit each state once.</summary>
        internal static uint GetStateKey(ref AddressMatcher2.MatchState2 state)
        {
            unchecked
            {
                uint key = (uint)state.NodeIndex3 * 65599u + (uint)state.Offset * 257u + (uint)state.Position;
                return state.IsCaptured ? key ^ 0x80000000u : key;
            }
        }
    }
}
