/*
 * Runs one expansion step of a priority-queue search that walks a location trie to match address
 * text. ExpandNode moves a candidate forward over one matched text fragment. ReadLeafNode turns a
 * trie leaf into candidates that start a new segment, one per cursor position, and can add a
 * parent substitute. ExpandLocationTree follows the child entries of a location tree node. Each
 * new candidate copies most fields from its parent, and is enqueued only when its Priority does
 * not exceed searchContext.BaseMaxOperationCost. ShouldSkipVisited records keys in the shared
 * searchContext.Visited set so the search does not enqueue the same segment start twice.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;

namespace App.Geocoding
{
    internal partial class AddressMatcher
    {
        private void ExpandNode(LocationTrieReader.TrieMatch match,
                                PriorityQueue<AddressCandidate> queue,
                                AddressCandidate node,
                                bool mustHavePort)
        {
            bool approximate = node.IsApproximate;
            // Holds only when the state is captured and the resolver node's SubstituteType does
            // not have the Default bit set. If the Default bit is set, the masked value is
            // non-zero and isSubstitute is false.
            bool isSubstitute = node.State.IsCaptured &&
                                (resolver.Nodes[node.State.NodeIndex3].SubstituteType & AddressMatcher2.SubstituteKind.Default) == 0;
            // The new cost adds ComputeMatchCost to the parent's cost. approximate is passed by
            // ref so that call can change it, and the result is copied onto the new candidate
            // after the initializer.
            int cost = node.Cost + ComputeMatchCost(match.Text, match.Token, node.LastToken, node.Position, node.StartPosition,
                                                    isSubstitute, mustHavePort, ref approximate);

            // mustHavePort picks AlternateBounds and Completed mode, otherwise PrimaryBounds and
            // Queued mode. Position moves forward by the matched text length, so Position 4 plus a
            // four-character match gives 8.
            AddressCandidate nextOperation = new AddressCandidate
            {
                NodeIndex = match.NodeIndex,
                State = node.State,
                Cost = cost,
                Source = node.Source,
                LevelCost = node.LevelCost,
                Levels = node.Levels,
                EntranceCost = CalculateEntranceCost(match.Ports),
                Bounds = BuildBounds(match.Low, match.High, mustHavePort ? node.AlternateBounds : node.PrimaryBounds),
                Position = node.Position + match.Text.Length,
                StartPosition = node.StartPosition,
                Penalty = node.Penalty,
                Mode = mustHavePort ? ParseMode.Completed : ParseMode.Queued,
                Options = node.Options,
                Flags = node.Flags,
                LevelMask = node.LevelMask,
                MatchedText = node.MatchedText,
                Tariffs = node.Tariffs,
                Context = node.Context,
                RoutingData = node.RoutingData,
                StartToken = node.StartToken,
                LastToken = match.Token
            };
            nextOperation.IsApproximate = approximate;

            // A candidate over the cost cap is dropped without any signal to the caller.
            if (nextOperation.Priority <= searchContext.BaseMaxOperationCost)
            {
                queue.Enqueue(nextOperation);
            }
        }

        /// <summary>
        /// Wraps the single state as one cursor position at offset 0, and discards whether any
        /// candidate was enqueued.
        /// </summary>
        private void ReadLeafNode(PriorityQueue<AddressCandidate> queue,
                                  AddressCandidate node,
                                  AddressMatcher2.MatchState2 state,
                                  LocationTrieReader.TrieLeafRef leafRef,
                                  bool mustHavePort,
                                  int costOffset)
        {
            ReadLeafNode(queue, node, new List<AddressMatcher2.CursorPosition>() { new AddressMatcher2.CursorPosition(ref state, 0) }, leafRef, mustHavePort, costOffset);
        }

        /// <summary>
        /// Returns true when at least one primary candidate was enqueued across all positions.
        /// </summary>
        private bool ReadLeafNode(PriorityQueue<AddressCandidate> queue,
                                  AddressCandidate node,
                                  List<AddressMatcher2.CursorPosition> positions,
                                  LocationTrieReader.TrieLeafRef leafRef,
                                  bool mustHavePort,
                                  int costOffset)
        {
            // The leaf is read once, before the loop, and every cursor position uses it.
            bool canHaveSubtrie = trieReader.TrieCouldHaveSubtrie(mustHavePort);
            // Get the leaf info for this node.
            LocationTrieReader.TrieLeaf leafInfo = trieReader.ReadTrieLeaf(leafRef.GlobalIndex, mustHavePort);
            bool madeOperations = false;

            foreach (AddressMatcher2.CursorPosition position in positions)
            {
                AddressMatcher2.MatchState2 state = position.Position;
                uint nodeIndex = 0;
                ParseMode mode;
                int penalty = node.Penalty;
                AddressMatcher2.QueryNode substitute = null;
                List<Tariff> tariffs;
                AddressMatcher2.LevelCounts levels;
                int levelCost;
                AddressCandidate nextOperation;

                // With no port (PortIndex 0), a captured state or a non-routing node, the search
                // carries on at NextIndex in Cancelled mode. It adds a penalty of 20 when a
                // subtrie is possible but resolver.MatchState fails for the parent's state.
                if (leafInfo.PortIndex == 0 || state.IsCaptured || searchContext.NonRoutingNodes.Contains(state.NodeIndex3))
                {
                    nodeIndex = leafInfo.NextIndex;
                    mode = ParseMode.Cancelled;
                    if (canHaveSubtrie && !resolver.MatchState(ref node.State))
                    {
                        penalty += 20;
                    }
                }
                else
                {
                    // Otherwise the candidate enters the port in Running mode. A parent substitute
                    // is looked up only when secondaryIndex has the Parent bit and the state
                    // offset is 0.
                    nodeIndex = leafInfo.PortIndex;
                    mode = ParseMode.Running;
                    if ((secondaryIndex & AddressMatcher2.SubstituteKind.Parent) > 0)
                    {
                        SubstituteFilter filter = new SubstituteFilter();
                        filter.Excluded = resolver.Nodes[state.NodeIndex3];
                        if (filter.Excluded.ParentNodeInfo != null && state.Offset == 0)
                        {
                            substitute = filter.Excluded.ParentNodeInfo.References.Find(filter.IsEligible);
                        }
                    }
                }

                tariffs = node.Tariffs;
                levels = node.Levels;
                levelCost = node.LevelCost;
                // A positive cursor offset counts the skipped elements as levels. With offset 2,
                // LevelCounts(0,0,0,2) is added to the parent's levels and its GetNodeCost is
                // added to levelCost.
                if (position.Offset > 0)
                {
                    AddressMatcher2.LevelCounts skipped = new AddressMatcher2.LevelCounts(0, 0, 0, position.Offset);
                    levels = skipped.Add(node.Levels);
                    levelCost += GetNodeCost(skipped);
                }

                // For a Queued parent, the tariff list is copied first so the parent's list is
                // never changed. A Started event is added at the parent's position when that
                // position is past 0. Pending levels are then flushed into segments and reset to
                // Empty.
                if (node.Mode == ParseMode.Queued)
                {
                    tariffs = tariffs == null ? new List<Tariff>() : new List<Tariff>(tariffs);
                    if (node.Position > 0)
                    {
                        tariffs.Add(new Tariff(LinkEventKind.Started, node.Position));
                    }
                    if (!levels.IsEmpty)
                    {
                        tariffs.AddRange(levels.ToSegments(8));
                        levels = AddressMatcher2.LevelCounts.Empty;
                    }
                }

                // The leaf's kind adds its own penalty on top of any earlier penalty.
                penalty += GetKindPenalty(leafRef.Kind);

                // The child starts a fresh segment: Position 0, StartPosition set to the parent's
                // position, both tokens None, and the parent's cost plus costOffset.
                nextOperation = new AddressCandidate
                {
                    NodeIndex = nodeIndex,
                    State = state,
                    Cost = node.Cost + costOffset,
                    Source = node.Source,
                    LevelCost = levelCost,
                    Levels = levels,
                    EntranceCost = node.EntranceCost,
                    Bounds = node.Bounds,
                    Position = 0,
                    StartPosition = node.Position,
                    Penalty = penalty,
                    Mode = mode,
                    Options = node.Options,
                    Flags = node.Flags,
                    LevelMask = node.LevelMask,
                    MatchedText = node.MatchedText,
                    Tariffs = tariffs,
                    Context = node.Context,
                    RoutingData = node.RoutingData,
                    StartToken = LocationTrieReader.TokenKind.None,
                    LastToken = LocationTrieReader.TokenKind.None
                };

                if (nextOperation.Priority <= searchContext.BaseMaxOperationCost)
                {
                    queue.Enqueue(nextOperation);
                    madeOperations = true;

                    // A substitute is tried only once the main candidate has passed the cap. Its
                    // clone moves the state to the substitute node, adds the substitute's Priority
                    // to LevelCost and counts one street level. It is then enqueued directly.
                    if (substitute != null && ShouldCheckRestrictions(node))
                    {
                        AddressCandidate substituteOperation = nextOperation.Clone();
                        substituteOperation.State = resolver.MoveTo(substituteOperation.State, substitute.NodeIndex, false);
                        substituteOperation.LevelCost += substitute.Priority;
                        substituteOperation.Levels = substituteOperation.Levels.AddStreet(1);
                        queue.Enqueue(substituteOperation);
                    }
                }
            }
            return madeOperations;
        }

        /// <summary>
        /// Restrictions are checked when partial matches are allowed or routing data is available.
        /// </summary>
        private bool ShouldCheckRestrictions(AddressCandidate node)
        {
            return AllowPartial || HasRoutingData(node);
        }

        private bool HasRoutingData(AddressCandidate node)
        {
            // A page loader counts as routing data even when the candidate itself carries none.
            return node.RoutingData != null || pageLoader != null;
        }

        /// <summary>
        /// The evaluator carries this matcher, the node and the queue. Its EvaluateCandidate is
        /// passed as the callback that ReadLocationTreeNode uses to decide which entries to return.
        /// </summary>
        private void ExpandLocationTree(PriorityQueue<AddressCandidate> queue, AddressCandidate node)
        {
            CandidateEvaluator evaluator = new CandidateEvaluator();
            evaluator.Owner = this;
            evaluator.Current = node;
            evaluator.Queue = queue;

            if (ShouldSkipVisited(evaluator.Current, searchContext.Visited))
            {
                return;
            }

            List<LocationTrieReader.TreeNodeEntry> results = trieReader.ReadLocationTreeNode(evaluator.Current.NodeIndex,
                                                                                             new Func<uint, bool, bool>(evaluator.EvaluateCandidate));

            foreach (LocationTrieReader.TreeNodeEntry result in results)
            {
                // The entrance cost only rises along a path. A parent cost of 5 and a port cost of
                // 3 give 5.
                int newEntranceCost = Math.Max(evaluator.Current.EntranceCost, CalculateEntranceCost(new uint[] { result.Port }));

                // Each tree step advances Position by one. Bounds are narrowed from
                // AlternateBounds only when the entry carries a range; otherwise the parent's
                // bounds are kept.
                AddressCandidate nextOperation = new AddressCandidate
                {
                    NodeIndex = result.ChildIndex,
                    State = evaluator.Current.State,
                    Cost = evaluator.Current.Cost,
                    Source = evaluator.Current.Source,
                    LevelCost = evaluator.Current.LevelCost,
                    Levels = evaluator.Current.Levels,
                    EntranceCost = newEntranceCost,
                    Bounds = result.HasRange
                        ? BuildBounds(result.Low, result.High, evaluator.Current.AlternateBounds)
                        : evaluator.Current.Bounds,
                    Position = evaluator.Current.Position + 1,
                    StartPosition = evaluator.Current.StartPosition,
                    Penalty = evaluator.Current.Penalty,
                    Mode = ParseMode.Cancelled,
                    Options = evaluator.Current.Options,
                    Flags = evaluator.Current.Flags,
                    LevelMask = evaluator.Current.LevelMask,
                    MatchedText = evaluator.Current.MatchedText,
                    Tariffs = evaluator.Current.Tariffs,
                    Context = evaluator.Current.Context,
                    RoutingData = evaluator.Current.RoutingData,
                    StartToken = evaluator.Current.StartToken,
                    LastToken = LocationTrieReader.TokenKind.None
                };

                if (nextOperation.Priority <= searchContext.BaseMaxOperationCost)
                {
                    evaluator.Queue.Enqueue(nextOperation);
                }
            }
        }

        /// <summary>
        /// Only candidates at a segment start (Position 0) or in Queued or Completed mode are
        /// checked; others are never skipped. Keys come from the state, node index and reverse
        /// flag. If any key is already present the candidate is skipped; otherwise all its keys are
        /// recorded, so this check changes the shared set.
        /// </summary>
        private bool ShouldSkipVisited(AddressCandidate node, Set<ulong> visited)
        {
            if (node.Position == 0 || node.Mode == ParseMode.Queued || node.Mode == ParseMode.Completed)
            {
                ulong[] keys = BuildKeys(ref node.State, node.NodeIndex, node.IsReverse);
                if (visited.Intersects(keys))
                {
                    return true;
                }
                visited.AddRange(keys);
            }
            return false;
        }
    }
}
