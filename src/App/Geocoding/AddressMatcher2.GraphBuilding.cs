/*
 * Builds and rewires the graph of QueryNode objects and the NodeGroup sets that link them, used
 * when an address candidate is matched against query text. Nodes live in the shared Nodes list,
 * and MatchState2.NodeIndex3 and AddressRange.Index point into it, so new nodes are appended
 * rather than inserted; InsertNode is the one place that rewrites Nodes[0]. FindMatchingNode first
 * checks whether the candidate's end is already reachable from the previous state and, if so, only
 * merges flags; otherwise BuildNodePath splits nodes at match offsets and joins states into the
 * resulting group. SplitQueryIntoNodes turns replacement text into a chain of word nodes, and the
 * remaining helpers splice such chains into the graph.
 */
using System;
using System.Collections.Generic;

using Zennetia.GeoBase;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Util;

namespace App.Geocoding
{
    internal partial class AddressMatcher2
    {
        // Substitute kinds whose query text is kept whole instead of being split into words
        private const SubstituteKind UnsplitKinds = (SubstituteKind)16860;

        // Substitute kind whose nodes take new nodes into their own downstream group
        private const SubstituteKind DownstreamKind = (SubstituteKind)64;

        private MatchState2 MatchQuery(
            AddressCandidate                                      candidate,
            MatchState2                                           start,
            MatchState2                                           current,
            MatchState2[]                                         states,
            out int                                               position,
            out AddressRange                                      range,
            out bool                                              isMatched)
        {
            // When the candidate's default substitute has any bit of UnsplitKinds, no text is
            // walked: the candidate counts as matched at the start state with position 0 and no
            // range, so callers must accept a null range here.
            if ((candidate.Options.DefaultSubstitute & UnsplitKinds) > 0)
            {
                isMatched = true;
                position = 0;
                range = null;
                return start;
            }

            // Otherwise the overload that walks candidate.Text from start and current reports the
            // consumed position, the matched range and whether the match succeeded.
            return MatchQuery(
                start,
                current,
                candidate.Text,
                states,
                candidate.Options,
                out position,
                out range,
                out isMatched);
        }

        private NodeGroup FindMatchingNode(
            MatchState2                                           previous,
            MatchState2                                           current,
            MatchState2[]                                         states,
            int                                                   position,
            AddressCandidate                                      candidate,
            AddressRange                                          range,
            out bool                                              isResolved)
        {
            // A negative NodeIndex3 means the state sits on no node; the method then returns a
            // null group with isResolved false.
            QueryNode node =
                current.NodeIndex3 >= 0 ?
                Nodes[current.NodeIndex3] :
                null;
            NodeGroup group = null;
            isResolved = false;

            if (node != null)
            {
                group = node.Group;

                // The shortcut below only applies once the whole candidate text is consumed and
                // the previous state had a prefix; it also reads Nodes[previous.NodeIndex3], so
                // that index must be valid here.
                if (position >= candidate.Text.Length &&
                    previous.HasPrefix)
                {
                    int targetIndex = Int32.MinValue;

                    // With a prefix and no group, or a group whose first node is on the original
                    // path, the target is the first non-empty node down the FirstNode chain, or
                    // NoNodeIndex when that chain runs out.
                    if (current.HasPrefix && (group == null || group.FirstNode.IsOriginalPath))
                    {
                        // Output nodes should only replace nodes that have downstream relationships that
                        // do not have Query strings, otherwise substitutions like 1-prime could get replaced
                        QueryNode leafNode = FindLeafNode(node);
                        targetIndex = leafNode != null ?
                            leafNode.NodeIndex :
                            NoNodeIndex;
                    }
                    else if (current.Offset == 0)
                    {
                        targetIndex = node.NodeIndex;
                    }

                    // Example: if the previous node's group holds an empty-query node with no
                    // group plus a node "st", CollectNodeIndices gives {NoNodeIndex, index of
                    // "st"}; a target of either means the path already exists.
                    if (targetIndex != Int32.MinValue &&
                        CollectNodeIndices(Nodes[previous.NodeIndex3]).Contains(targetIndex))
                    {
                        // The output node pointers have already been set
                        //
                        MergeSubstituteFlags(range, candidate.Options);
                        isResolved = true;
                        return group;
                    }
                }

                group = BuildNodePath(
                    current,
                    states,
                    node,
                    group,
                    candidate.IsFlagged,
                    candidate.Options.DefaultSubstitute);
            }

            return group;
        }

        private NodeGroup BuildNodePath(
            MatchState2 current,
            MatchState2[] states,
            QueryNode node,
            NodeGroup group,
            bool isFlagged,
            SubstituteKind kind)
        {
            // Splitting is skipped only when the state already has a prefix and no other states
            // need joining; otherwise the node is cut at current.Offset and each state's node
            // becomes an alternative in the tail group.
            if (!current.HasPrefix || states.Length != 0)
            {
                group = SplitNodeAt(node, current);

                foreach (MatchState2 c in states)
                {
                    group.AddNode(Nodes[c.NodeIndex3]);
                }
            }

            if (isFlagged)
            {
                // If it's a standalone boundary segment, create the terminating node on it to flag it this way.
                //
                if (group == null || !group.HasSpace)
                {
                    // GetOrCreateGroup is reached here only for a null or space-less group, so it
                    // always creates a new terminal node and group.
                    group = GetOrCreateGroup(group, kind);
                }
            }

            return group;
        }

        /// <summary>
        /// Returns the indices a node leads to, looking through empty connector nodes, so
        /// FindMatchingNode can test whether a target is already linked.
        /// </summary>
        private Set<int> CollectNodeIndices(QueryNode node)
        {
            Set<int> indices = new Set<int>();
            CollectLeafIndices(node, indices);
            return indices;
        }

        private void CollectLeafIndices(QueryNode node, Set<int> indices)
        {
            // A node with no downstream group ends a path, recorded as NoNodeIndex.
            if (node.Group == null)
            {
                indices.Add(NoNodeIndex);
            }
            else
            {
                foreach (QueryNode destination in node.Group.Nodes)
                {
                    // Empty-query nodes are looked through unless they carry the Boundary bit;
                    // nodes with text, and boundary nodes, are recorded by their own index.
                    if (destination.Query.Length == 0 && (destination.SubstituteType & SubstituteKind.Boundary) == 0)
                    {
                        CollectLeafIndices(destination, indices);
                    }
                    else
                    {
                        indices.Add(destination.NodeIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Follows only the first node of each group, skipping empty-query nodes, and returns the
        /// first node with text; null if the chain reaches a node with no group or a group with no
        /// first node.
        /// </summary>
        private QueryNode FindLeafNode(QueryNode node)
        {
            if (node.Group == null)
            {
                return null;
            }

            QueryNode current = node.Group.FirstNode;
            while (current != null && current.Query.Length == 0)
            {
                NodeGroup group = current.Group;
                if (group == null)
                {
                    return null;
                }
                current = group.FirstNode;
            }

            return current;
        }

        private NodeGroup GetOrCreateGroup(
            NodeGroup group,
            SubstituteKind kind)
        {
            // A group that already has a space is reused as it is.
            if (group != null && group.HasSpace)
            {
                return group;
            }

            NodeGroup newGroup = new NodeGroup
            {
                HasSpace = true
            };

            // The terminal node has an empty query and receives the old group and the new group in
            // the same argument positions as SplitNodeAt uses for a node's downstream group and
            // the group that holds it.
            QueryNode terminalNode = new QueryNode(String.Empty, group, newGroup, kind);
            newGroup.AddNode(terminalNode);

            Nodes.Add(terminalNode);

            return newGroup;
        }

        private void AttachNode(
            QueryNode source,
            MatchState2 state,
            QueryNode target,
            bool wrap)
        {
            // The source is cut at the state's offset, so the target becomes an alternative beside
            // the source's tail inside the new tail group.
            NodeGroup newGroup = SplitNodeAt(
                source,
                state);

            if (wrap)
            {
                // Wrapping puts an empty node between the tail group and the target, so the target
                // sits behind its own HasSpace group.
                target = WrapNode(target);
            }

            newGroup.AddNode(target);
            target.ParentNodeInfo = newGroup;
        }

        private NodeGroup SplitNodeAt(
            QueryNode node,
            MatchState2 state)
        {
            // Example: query "mainst" with Offset 4 leaves this node as "main" and creates a tail
            // "st"; Offset 0 leaves this node empty and moves the whole text to the tail. An
            // offset beyond the query length makes Substring throw.
            string query = node.Query;
            NodeGroup tailGroup = new NodeGroup();

            // The tail takes over the node's old downstream group and copies its level mask,
            // profile and original-path flag, so paths beyond the split behave as before.
            QueryNode tailNode = new QueryNode(query.Substring(state.Offset),
                node.Group,
                tailGroup,
                node.SubstituteType)
            {
                LevelMask = node.LevelMask,
                Profile = node.Profile,
                IsOriginalPath = node.IsOriginalPath
            };

            Nodes.Add(tailNode);

            tailGroup.AddNode(tailNode);

            node.Query = query.Substring(0, state.Offset);
            // Re-pointing the node to the tail group only after the tail copied node.Group keeps
            // the old downstream links intact.
            node.Group = tailGroup;

            return tailGroup;
        }

        private QueryNode CreateRootGroup(
            NodeGroup group,
            bool moveFlags)
        {
            // Creates an empty root node placed in a new group in front of group; pending nodes of
            // group are moved to the new group and the root leads into group.
            QueryNode rootNode = new QueryNode(String.Empty);
            Nodes.Add(rootNode);

            // With moveFlags the space and comma flags move to the new group and are cleared on
            // the old one; without it the new group starts with both false and the old group keeps
            // its own.
            NodeGroup newGroup = new NodeGroup
            {
                HasSpace = moveFlags ? group.HasSpace : false,
                HasComma = moveFlags ? group.HasComma : false
            };

            group.HasSpace = !moveFlags ? group.HasSpace : false;
            group.HasComma = !moveFlags ? group.HasComma : false;

            newGroup.AddNode(rootNode);
            rootNode.ParentNodeInfo = newGroup;

            // We have to make a copy because we're going to iterate and remove stuff and can't do that
            // otherwise.
            //
            List<QueryNode> pendingNodes =
                new List<QueryNode>(group.PendingNodes);
            
            foreach (QueryNode pendingNode in pendingNodes)
            {
                pendingNode.Group = newGroup;
            }

            rootNode.Group = group;

            return rootNode;
        }

        private QueryNode WrapNode(QueryNode target)
        {
            // The wrapper copies the target's substitute type so anything that checks the wrapper
            // sees the same kind as the target.
            QueryNode wrapperNode = new QueryNode(String.Empty);
            wrapperNode.SubstituteType = target.SubstituteType;
            Nodes.Add(wrapperNode);

            NodeGroup wrapperGroup = new NodeGroup
            {
                HasSpace = true
            };
            wrapperNode.Group = wrapperGroup;

            wrapperGroup.AddNode(target);
            target.ParentNodeInfo = wrapperGroup;

            return wrapperNode;
        }

        private void InsertNode(QueryNode source,
            QueryNode target)
        {
            // A source with the DownstreamKind bit takes the target as a child in its own group,
            // created on demand; any other source gets the target as a sibling in the group that
            // holds it.
            if ((source.SubstituteType & DownstreamKind) > 0)
            {
                if (source.Group == null)
                {
                    source.Group = new NodeGroup();
                }

                source.Group.AddNode(target);
                target.ParentNodeInfo = source.Group;
            }
            else
            {
                // A source with no parent group first gets one, flagged as holding the original
                // path, headed by a new empty boundary node, so the sibling insertion below has a
                // group to join.
                if (source.ParentNodeInfo == null)
                {
                    // This is a boundary path
                    //
                    NodeGroup boundaryGroup = new NodeGroup
                    {
                        ContainsOriginalPath = true
                    };
                    boundaryGroup.AddNode(source);
                    source.ParentNodeInfo = boundaryGroup;

                    QueryNode boundaryNode = new QueryNode(
                        String.Empty,
                        boundaryGroup,
                        null, // Cannot set this to the real parent, that would create a cycle
                        SubstituteKind.Default3)
                    {
                        IsOriginalPath = true
                    };

                    // The boundary node takes the front of Nodes, where the cursor starts, and the
                    // node it displaces moves to the end, so every other node keeps its index.
                    Nodes.Add(Nodes[0]);
                    Nodes[0] = boundaryNode;
                }

                target.ParentNodeInfo = source.ParentNodeInfo;
                target.ParentNodeInfo.AddNode(target);
            }
        }

        private QueryNode[] SplitQueryIntoNodes(
            string query,
            NodeGroup group,
            object extraData,
            out bool startsWithSpace,
            bool isMatched,
            MatchContext context,
            SubstituteKind kind,
            bool hasPostcode)
        {
            // The split context carries the kind and match context used by CreateNode for every
            // part.
            SplitContext splitContext = new SplitContext(); 
            splitContext.SubstituteKind = kind;
            splitContext.Context = context;

            startsWithSpace = false;
            string[] parts;
            // For UnsplitKinds the whole query becomes one node and startsWithSpace stays false
            // even if the text begins with a space.
            if ((splitContext.SubstituteKind & UnsplitKinds) > 0)
            {
                parts = new string[] { query };
            }
            else
            {
                if (query.StartsWith(" ", StringComparison.Ordinal))
                {
                    startsWithSpace = true;
                }

                // An empty separator array makes Split break on whitespace, and empty entries are
                // dropped, so runs of spaces yield no empty parts.
                parts = query.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);
            }

            // A query that is empty or all whitespace still yields one empty node, so nodes[0]
            // below always exists.
            if (parts.Length == 0)
            {
                parts = new string[] { String.Empty };
            }

            QueryNode[] nodes = ArrayUtils.ConvertAll(parts, splitContext.CreateNode);
            // Only the head node carries the extra data, match state and postcode flag.
            nodes[0].ExtraData = extraData;
            nodes[0].IsMatched = isMatched;
            nodes[0].HasPostcode = hasPostcode;

            // Example: " 12 main st" gives startsWithSpace true and nodes "12", "main", "st", each
            // leading to the next through its own HasSpace group, with "st" leading into the given
            // group.
            for (int i = 0; i < nodes.Length - 1; i++)
            {
                nodes[i].Group = new NodeGroup
                {
                    HasSpace = true
                };

                nodes[i].Group.AddNode(nodes[i + 1]);
                nodes[i + 1].ParentNodeInfo = nodes[i].Group;
            }

            nodes[nodes.Length - 1].Group = group;

            return nodes;
        }

        private void MergeSubstituteFlags(
            AddressRange range,
            MatchContext context)
        {
            // A context with substitute Default3 and every level-mask bit set leaves the nodes
            // unchanged.
            if (context.DefaultSubstitute == SubstituteKind.Default3 &&
                context.LevelMask == UInt16.MaxValue)
            {
                return;
            }

            // Walks the range backwards through Previous, applying the context to each node it
            // covers.
            while (range != null)
            {
                QueryNode node = Nodes[range.Index];
                node.SubstituteType |= context.DefaultSubstitute;
                node.LevelMask |= context.LevelMask;
                // The postcode flag survives only if the node had it and the context is case
                // sensitive.
                node.HasPostcode = node.HasPostcode &&
                    context.IsCaseSensitive;

                // Nodes are loosened to Anywhere only when they are not Exact and the context sets
                // no profile of its own.
                if (node.Profile != NormalizationProfile.ComponentPosition.Exact &&
                    context.Profile == 0)
                {
                    node.Profile = NormalizationProfile.ComponentPosition.Anywhere;
                }

                range = range.Previous;
            }
        }
    }
}
