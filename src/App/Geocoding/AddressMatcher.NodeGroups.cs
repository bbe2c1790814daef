using System;

namespace App.Geocoding
{
    internal partial class AddressMatcher
    {
        /// <summary>
        ///     Creates a child candidate from a parent candidate and a match result.
        /// </summary>
        /// <param name="parent"> The parent candidate. </param>
        /// <param name="mode"> The parse mode of the child. </param>
        /// <param name="trieNodeIndex"> The index of the trie node. </param>
        /// <param name="matchedIncrement"> The number of matched items added when the mode is unchanged. </param>
        /// <param name="passThrough"> Whether the candidate is passed through without adding text. </param>
        /// <param name="match"> The match result. </param>
        /// <param name="startState"> The start state. </param>
        /// <param name="endState"> The end state. </param>
        /// <param name="position"> The position. </param>
        /// <param name="nodeId"> The node identifier. </param>
        /// <param name="score"> The score. </param>
        /// <param name="levels"> The level counts. </param>
        /// <param name="keyOffset"> The key offset. </param>
        /// <param name="start"> The start. </param>
        /// <param name="end"> The end. </param>
        /// <param name="editScore"> The edit distance result. </param>
        /// <param name="text"> The text to append. </param>
        /// <param name="includeMask"> The include mask. </param>
        /// <param name="excludeMask"> The exclude mask. </param>
        /// <returns> The new child candidate, or null if its cost is too high. </returns>
        private AddressMatcher.AddressCandidate CreateState(
            AddressMatcher.AddressCandidate parent,
            AddressMatcher.ParseMode mode,
            uint trieNodeIndex,
            int matchedIncrement,
            bool passThrough,
            AddressMatcher2.MatchResult2 match,
            ref AddressMatcher2.MatchState2 startState,
            ref AddressMatcher2.MatchState2 endState,
            int position, int nodeId,
            int score,
            AddressMatcher2.LevelCounts levels,
            int keyOffset,
            int start, int end,
            EditDistance2.EditDistanceResult editScore,
            string text,
            Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieMask includeMask,
            Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieMask excludeMask)
        {
            // A pass-through child keeps the parent's text unchanged, so only candidates that
            // consume input grow MatchedText.
            var matchedText = passThrough ? parent.MatchedText : parent.MatchedText + text;
            // Counts add up only while the mode stays the same. A mode change restarts the count
            // from the match's own MatchedCount.
            var matchedCount = mode == parent.Mode
                                   ? parent.MatchedCount + matchedIncrement
                                   : match.MatchedCount;
            // The parent's list may be shared with sibling candidates. It is copied before any Add
            // so that siblings never see this child's tariffs.
            var tariffs = parent.Tariffs;
            if (mode == AddressMatcher.ParseMode.Queued && score > 0)
            {
                // A Queued child with a positive score records that score once as a Paused tariff.
                tariffs = tariffs == null ? new System.Collections.Generic.List<Tariff>() : new System.Collections.Generic.List<Tariff>(tariffs);
                tariffs.Add(new Tariff(LinkEventKind.Paused, score));
            }

            // Once the match's levels become tariff segments, every level count except the city
            // count is reset. This stops the same levels from being turned into segments again
            // further down the chain.
            if (!passThrough && !match.Levels.IsEmpty)
            {
                tariffs = tariffs == null ? new System.Collections.Generic.List<Tariff>() : new System.Collections.Generic.List<Tariff>(tariffs);
                tariffs.AddRange(match.Levels.ToSegments(8));
                var cityCount = levels.CityCount;
                levels = new AddressMatcher2.LevelCounts(cityCount, 0x00, 0x00, 0x00);
            }

            // ModeMatchedCount keeps the count at which the current mode began. On a mode change
            // it becomes the parent's count plus the increment. Flags are the AND of the parent's
            // flags and the start node's flags, so a bit can only be cleared along a chain, never
            // set again.
            var state = new AddressMatcher.AddressCandidate
                                               {
                                                   TrieNodeIndex = trieNodeIndex,
                                                   StartState = startState,
                                                   Position = position,
                                                   NodeId = nodeId,
                                                   KeyOffset = keyOffset,
                                                   Levels = levels,
                                                   Start = start,
                                                   End = end,
                                                   MatchedCount = matchedCount,
                                                   ModeMatchedCount =
                                                       mode
                                                       ==
                                                       parent.Mode
                                                           ? parent.ModeMatchedCount
                                                           : parent.MatchedCount + matchedIncrement,
                                                   Origin = parent.Origin,
                                                   Mode = mode,
                                                   EndState = endState,
                                                   Context =
                                                       parent.Context,
                                                   EditScore = editScore,
                                                   IsReversed =
                                                       match.IsReversed,
                                                   Flags =
                                                       (ushort)(parent.Flags &
                                                                resolver.Nodes[startState.NodeIndex3].Flags),
                                                   Level =
                                                       match.Level,
                                                   MatchedText = matchedText,
                                                   Score = score,
                                                   Tariffs = tariffs,
                                                   Rules =
                                                       match.Rules,
                                                   Part =
                                                       match.Part,
                                                   IncludeMask = includeMask,
                                                   ExcludeMask = excludeMask
                                               };

            // Cost can only be read once the candidate is built. Over the limit, null is returned
            // and callers must skip it. This happens before its Part is registered, so dropped
            // candidates add nothing to Candidates.
            if (state.Cost > searchContext.BaseMaxOperationCost)
            {
                return null;
            }

            // A Part is collected only when it differs from the parent's Part and is not already
            // listed, so each part appears once.
            if (state.Part != null &&
                state.Part
                != parent.Part &&
                !searchContext.Candidates.Contains(
                    state.Part))
            {
                searchContext.Candidates.Add(
                    state.Part);
            }

            // IsFallback follows the match: a prefix match marks the child as a fallback
            // candidate.
            state.IsFallback =
                match.IsPrefix;
            return state;
        }

        /// <summary>
        ///     Enqueues the incoming and outgoing candidates of a node.
        /// </summary>
        /// <param name="queue"> The queue to which child candidates get added. </param>
        /// <param name="current"> The current candidate. </param>
        /// <param name="passThrough"> Whether all candidates are enqueued directly. </param>
        /// <param name="incoming"> The incoming candidates. </param>
        /// <param name="outgoing"> The outgoing candidates. </param>
        private void EnqueueGroups(
            PriorityQueue<AddressMatcher.AddressCandidate>
                queue,
            AddressMatcher.AddressCandidate current,
            bool passThrough,
            System.Collections.Generic.List<AddressMatcher.AddressCandidate> incoming,
            System.Collections.Generic.List<AddressMatcher.AddressCandidate> outgoing)
        {
            // On this path nothing is grouped, and the shared group of the current candidate is
            // not released.
            if (passThrough)
            {
                foreach (
                    AddressMatcher.AddressCandidate incomingCandidate in
                        incoming)
                {
                    queue.Enqueue(incomingCandidate);
                }

                foreach (
                    AddressMatcher.AddressCandidate
                        outgoingCandidate in outgoing)
                {
                    queue.Enqueue(outgoingCandidate);
                }
            }
            else
            {
                // Group the incoming and outgoing candidates by their node key.
                var groups = new System.Collections.Generic.Dictionary
                    <int,
                        Zennetia.GeoBase.Pair
                        <System.Collections.Generic.List<AddressMatcher.AddressCandidate
                        >,
                        System.Collections.Generic.List
                        <AddressMatcher.AddressCandidate>>>();
                // Both calls fill the same dictionary. Each key ends up with a pair of lists:
                // incoming ones in the first, outgoing ones in the second.
                this.GroupByKey(incoming, groups,
                                         true);
                this.GroupByKey(outgoing, groups,
                                         false);

                foreach (int nodeKey in groups.Keys)
                {
                    var pair = groups[nodeKey];
                    this.ProcessGroup(queue, current, passThrough,
                                              pair.first, pair.second, nodeKey);
                }

                // Release comes only after every group has been processed. ProcessGroup may first
                // add references to the current shared group. Releasing earlier could drop the
                // count to zero and flush the parked nodes while new holders are still pending.
                this.ReleaseGroup(queue, current);
            }
        }

        /// <summary>
        ///     Groups candidates by their node key.
        /// </summary>
        /// <param name="candidates"> The candidates. </param>
        /// <param name="groups"> The output dictionary. </param>
        /// <param name="isIncoming"> Whether the candidates are incoming ones. </param>
        private void GroupByKey(
            System.Collections.Generic.List<AddressMatcher.AddressCandidate> candidates,
            System.Collections.Generic.Dictionary
                <int,
                    Zennetia.GeoBase.Pair
                    <System.Collections.Generic.List<AddressMatcher.AddressCandidate
                    >,
                    System.Collections.Generic.List
                    <AddressMatcher.AddressCandidate>>> groups,
            bool isIncoming)
        {
            foreach (
                AddressMatcher.AddressCandidate candidate in
                    candidates)
            {
                // Candidates are grouped by the sum, not by either field. For example, BaseKey 100
                // with KeyOffset 3 and BaseKey 101 with KeyOffset 2 both land under key 103.
                var key = candidate.BaseKey +
                                                        candidate.KeyOffset;

                Zennetia.GeoBase.Pair
                    <System.Collections.Generic.List
                        <AddressMatcher.AddressCandidate>,
                    System.Collections.Generic.List
                    <AddressMatcher.AddressCandidate>> group;

                // Both lists are created together, so each group always has two non-null lists,
                // even when one side stays empty.
                if (!groups.ContainsKey(key))
                {
                    group =
                        new Zennetia.GeoBase.Pair
                            <System.Collections.Generic.List
                                <AddressMatcher.AddressCandidate>,
                            System.Collections.Generic.List
                            <AddressMatcher.AddressCandidate>>(
                            new System.Collections.Generic.
                                List<AddressMatcher.AddressCandidate>(),
                            new System.Collections.Generic.
                                List<AddressMatcher.AddressCandidate>());
                    groups[key] = group;
                }
                else
                {
                    group = groups[key];
                }

                if (isIncoming)
                {
                    group.first.Add(candidate);
                }
                else
                {
                    group.second.Add(candidate);
                }
            }
        }

        /// <summary>
        ///     Processes the incoming and outgoing candidates of one node group, sharing a group between them where needed.
        /// </summary>
        /// <param name="queue"> The queue to which child candidates get added. </param>
        /// <param name="current"> The current candidate. </param>
        /// <param name="passThrough"> Whether all candidates are enqueued directly. </param>
        /// <param name="incoming"> The incoming candidates. </param>
        /// <param name="outgoing"> The outgoing candidates. </param>
        /// <param name="nodeId"> The node identifier. </param>
        private void ProcessGroup(
            PriorityQueue<AddressMatcher.AddressCandidate>
                queue,
            AddressMatcher.AddressCandidate current,
            bool passThrough,
            System.Collections.Generic.List<AddressMatcher.AddressCandidate> incoming,
            System.Collections.Generic.List<AddressMatcher.AddressCandidate> outgoing,
            int nodeId)
        {
            var sharedGroup = current.SharedGroup;
            // The inherited shared group is reused only for the node it belongs to. Any other node
            // starts without one.
            if (sharedGroup != null && sharedGroup.NodeId != nodeId)
            {
                sharedGroup = null;
            }

            if (incoming.Count > 0)
            {
                if (sharedGroup != null)
                {
                    // An existing member of the group is marked preferred when some incoming
                    // candidate's name starts with its name. A preferred candidate is later
                    // explored with includeAll off. The matcher is created per member because the
                    // predicate reads its Target.
                    foreach (var existing in sharedGroup.Nodes)
                    {
                        var matcher = new AddressMatcher.NamePrefixMatcher();
                        matcher.Target = existing;
                        if (Zennetia.GeoBase.ArrayUtils.Exists(incoming, new Predicate<AddressMatcher.AddressCandidate>(matcher.StartsWithTargetName)))
                        {
                            matcher.Target.IsPreferred = true;
                        }
                    }
                }

                // When outgoing candidates exist, incoming ones are parked in the shared group
                // rather than queued. They wait until every outgoing holder has released it. With
                // no outgoing candidates they are queued at once.
                if (outgoing.Count > 0)
                {
                    sharedGroup = sharedGroup ?? new AddressMatcher.SharedNodeGroup();
                    sharedGroup.AddAll(incoming);
                }
                else
                {
                    foreach (AddressMatcher.AddressCandidate incomingCandidate in incoming)
                    {
                        queue.Enqueue(incomingCandidate);
                    }
                }
            }

            foreach (AddressMatcher.AddressCandidate outgoingCandidate in outgoing)
            {
                // Each outgoing candidate holds one reference on the group. The count returns to
                // zero only after each of them has called ReleaseGroup.
                if (sharedGroup != null)
                {
                    outgoingCandidate.SharedGroup = sharedGroup;
                    sharedGroup.RefCount++;
                }

                queue.Enqueue(outgoingCandidate);
            }
        }

        /// <summary>
        ///     Decrements the reference count of the shared group and enqueues all of its candidates once it reaches zero.
        /// </summary>
        /// <param name="queue"> The queue. </param>
        /// <param name="current"> The current candidate. </param>
        private void ReleaseGroup(
            PriorityQueue<AddressMatcher.AddressCandidate>
                queue,
            AddressMatcher.AddressCandidate current)
        {
            var sharedGroup = current.SharedGroup;

            if (sharedGroup != null)
            {
                sharedGroup.RefCount--;

                // Parked nodes are flushed only when the count hits exactly zero. This happens
                // once; further decrements go below zero and flush nothing.
                if (sharedGroup.RefCount == 0)
                {
                    foreach (AddressMatcher.AddressCandidate child in sharedGroup.Nodes)
                    {
                        queue.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>
        ///     Reads the trie node of a candidate, expands its edges and enqueues its fallback locations.
        /// </summary>
        /// <param name="queue"> The queue to append the child candidates to. </param>
        /// <param name="current"> The candidate to process. </param>
        /// <param name="passThrough"> Whether child candidates are enqueued directly. </param>
        private void ExploreNode(
            PriorityQueue<AddressMatcher.AddressCandidate>
                queue,
            AddressMatcher.AddressCandidate current,
            bool passThrough)
        {
            // Preferred candidates read the node with includeAll off; all others read it in full.
            bool includeAll =
                !current.IsPreferred;

            // Partial candidates always bypass the reader's cache.
            bool useCache =
                !current.IsPartial && this.UseCache;

            Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieNode node =
                this.trieReader.ReadTrieNode(current.TrieNodeIndex, includeAll, true,
                                                useCache);

            foreach (
                Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieEdge edge in
                    node.Edges)
            {
                // An edge is expanded only if its mask shares at least one bit with the include
                // mask. ExcludeMask is not checked here.
                if (
                    (edge.Mask &
                     current.IncludeMask) > 0)
                {
                    this.ExpandNode(edge, queue, current,
                                              passThrough);
                }
            }

            if (node.Locations.Count > 0)
            {
                var kinds =
                    AddressMatcher2.SubstituteKind.Quaternary |
                    AddressMatcher2.SubstituteKind.Quinary |
                    AddressMatcher2.SubstituteKind.Septenary;

                // Positions depend only on the start state, so they are found once per node and
                // shared by all of its locations.
                var positions = this.resolver.FindPositions
                    (current.StartState, kinds);

                bool enqueued = false;

                foreach (
                    Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieLocation location in
                        node.Locations)
                {
                    if (
                        !this.ShouldPrune(location,
                                                  node))
                    {
                        // EnqueueLocation is called before the OR so it runs for every location.
                        // Written the other way, short-circuiting would skip every location after
                        // the first success.
                        enqueued =  this.EnqueueLocation(queue, current,
                                                        positions, location,
                                                        passThrough, 0) || enqueued;
                    }
                }

                // The page loader records the candidate at most once per node. This happens only
                // in Queued mode and only if at least one location was enqueued.
                if (enqueued && this.pageLoader != null && current.Mode == AddressMatcher.ParseMode.Queued)
                {
                    this.pageLoader.Record(current);
                }
            }
        }

        /// <summary>
        ///     Determines whether a weighted location should be skipped because the node holds too many locations.
        /// </summary>
        /// <param name="location"> The location. </param>
        /// <param name="node"> The trie node the location came from. </param>
        /// <returns>
        ///     <c>true</c> if the location should be skipped; otherwise, <c>false</c>.
        /// </returns>
        private bool ShouldPrune(
            Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieLocation location,
            Zennetia.GeoBase.Geocoding.LocationTrieReader.TrieNode node)
        {
            // Pruning applies only while frozen, only to weighted locations, and only when the
            // node holds more than HalfRadius locations. Unweighted locations are always kept.
            return this.IsFrozen && location.IsWeighted &&
                   node.Locations.Count > HalfRadius;
        }
    }
}
