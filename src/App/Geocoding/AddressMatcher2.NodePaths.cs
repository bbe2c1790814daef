/*
 * Builds and walks a linked structure of query nodes, each holding one text token and an optional
 * group of following nodes, and tracks a match position inside it. BuildTrie lays words out as a
 * chain of such nodes. MoveTo and UpdateFlags place a position on a node and derive its boundary
 * flags, which FindMatches and CollectMatches use to extend a match across nodes with empty
 * queries. FindNodeIndices works in the other direction: it finds which nodes a path string can
 * end on by matching node text backward through parent groups. CreateMapping, ApplyMapping and
 * MapGroup copy groups onto a mapped node set, and FullPath renders the first branch as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Zennetia.GeoBase;
using Zennetia.GeoBase.Util;

namespace App.Geocoding
{
    internal partial class AddressMatcher2
    {
        private IEnumerable<MatchResult2> FindMatches(MatchState2 state, LevelCounts levels, EditDistance2.EditDistanceResult score, AddressRange range, SubstituteKind kind, MatchOptions options, MatchFlags flags, int depth, bool firstFlag, bool secondFlag, global::App.Geocoding.AddressRange numberRange, AddressPart part)
        {
            // Expansion happens only when postcodes are included and the position sits at the end
            // of its node's query. Otherwise, or when the position ends a query and spaces are not
            // in use, the state itself becomes the single result.
            if (options.IncludePostcode && state.HasPrefix)
            {
                if (!state.EndsQuery || options.UseSpaces)
                {
                    // Each position reached through empty-query nodes keeps its own level counts
                    // and number range, while this call's score, range, depth and flags are copied
                    // onto every one of them.
                    return ArrayUtils.ConvertAll<MatchResult, MatchResult2>(CollectMatches(state, kind, options, numberRange, levels), delegate(MatchResult match)
                        {
                            return new MatchResult2(match.Position, match.Levels, score, range, depth, firstFlag, secondFlag, match.Options, part, options.Reverse, flags);
                        });
                }
            }
            return new List<MatchResult2>()
                {
                    new MatchResult2(state, levels, score, range, depth, firstFlag, secondFlag, numberRange, part, options.Reverse, flags)
                };
        }

        private IEnumerable<MatchResult> CollectMatches(MatchState2 source, SubstituteKind charSubstituteType, MatchOptions options, global::App.Geocoding.AddressRange numberRange, LevelCounts levels)
        {
            // The starting position is always the first entry, so the result is never empty and
            // each recursive call contributes the node it was entered at.
            var collectedNodes = new List<MatchResult>()
                {
                    new MatchResult
                        {
                            Position = source,
                            Options = numberRange,
                            Levels = levels,
                        }
                };
            // A captured position is on a node without a group, so there is nothing further to
            // follow.
            if (source.IsCaptured != true)
            {
                var nodesToCheck = Nodes[source.NodeIndex3].Group;
                foreach (var nextPath in nodesToCheck.Nodes)
                {
                    // Only nodes with an empty query are followed, since they can be crossed
                    // without consuming input. BuildTrie produces such nodes when a word holds
                    // consecutive spaces, because Split returns empty tokens for them.
                    if (nextPath.Query.Length > 0)
                    {
                        continue;
                    }
                    // The node must share at least one substitute bit with the requested kind.
                    if ((nextPath.SubstituteType & charSubstituteType) <= 0)
                    {
                        continue;
                    }
                    if (options.Reverse && nextPath.IsOriginalPath == false)
                    {
                        continue;
                    }

                    // The position moves onto the empty node with offset 0, which equals its query
                    // length, so UpdateFlags always reports HasPrefix here.
                    source.NodeIndex3 = nextPath.NodeIndex;
                    source.Offset = 0;
                    var nextLevels = levels.Add(nextPath);

                    UpdateFlags(ref source);
                    // If the moved position does not end a query, or spaces are in use, the walk
                    // continues from it. Otherwise it is recorded as a final result with the range
                    // it arrived with. The recursion ends only if the empty-query nodes form no
                    // cycle.
                    if (!source.EndsQuery || options.UseSpaces)
                    {
                        var nextRange = numberRange;

                        if ((nextPath.SubstituteType & (SubstituteKind.HasSplitChars | SubstituteKind.Continuation)) > 0)
                        {
                            // Nodes carrying split characters or a continuation narrow the number
                            // range, and a null range rejects this branch entirely.
                            nextRange = CreateNumberRange(nextRange, nextPath, options);
                            if (nextRange == null)
                            {
                                continue;
                            }
                        }

                        collectedNodes.AddRange(CollectMatches(source, charSubstituteType, options, nextRange, nextLevels));
                        continue;
                    }
                    collectedNodes.Add(new MatchResult
                        {
                            Position = source,
                            Options = numberRange,
                            Levels = nextLevels,
                        });
                }
            }
            return collectedNodes;
        }

        internal MatchState2 MoveTo(MatchState2 source, int nodeIndex, bool deparented)
        {
            source.NodeIndex3 = nodeIndex;
            // A deparented move lands at the end of the node's query, so HasPrefix is set.
            // Otherwise the position starts at the node's first character, and for a non-empty
            // query all four flags come out false.
            source.Offset = deparented ? Nodes[nodeIndex].Query.Length : 0;
            UpdateFlags(ref source);
            return source;
        }

        private void UpdateFlags(ref MatchState2 source)
        {
            var node = Nodes[source.NodeIndex3];
            // All four flags require the offset to reach the end of the query. For example, query
            // "Main" with offset 4 sets HasPrefix, while offset 2 clears every flag. The HasPrefix
            // and IsCaptured checks also keep node.Group from being read when it is null.
            source.HasPrefix = source.Offset == node.Query.Length;
            source.IsCaptured = source.HasPrefix && node.Group == null;
            source.EndsQuery = source.HasPrefix && (source.IsCaptured || node.Group.HasSpace);
            source.IsComplete = source.HasPrefix && (source.IsCaptured || node.Group.HasComma);
        }

        /// <summary>
        /// Collects the indices of nodes whose text, read back through their parent groups,
        /// accounts for the whole path. Direct hits come from FindSuffixMatches and the rest from
        /// ResolveSuffixes.
        /// </summary>
        public Set<int> FindNodeIndices(string path)
        {
            var depaths = FlattenNodes();
            var foundNodes = new Set<int>();
            var hasPaths = FindSuffixMatches(depaths, path, foundNodes);
            ResolveSuffixes(hasPaths, foundNodes);
            return foundNodes;
        }

        private List<QueryNode> FlattenNodes()
        {
            // Starts from every empty-query node. The backward loop replaces each one with the
            // PendingNodes of its parent group, and moving i past the inserted entries lets later
            // iterations re-examine them, so empty nodes reached this way are expanded too. Empty
            // nodes without a parent group are dropped, so only nodes with non-empty queries
            // remain.
            var depaths = Nodes.FindAll(i => i.Query.Length == 0);

            for (var i = depaths.Count - 1; i >= 0; i--)
            {
                var depath = depaths[i];

                if (depath.Query.Length == 0)
                {
                    depaths.RemoveAt(i);

                    if (depath.ParentNodeInfo != null)
                    {
                        depaths.InsertRange(i, depath.ParentNodeInfo.PendingNodes);
                        i += depath.ParentNodeInfo.PendingNodes.Count;
                    }
                }
            }

            return depaths;
        }

        private List<Pair<QueryNode, string>> FindSuffixMatches(List<QueryNode> depaths, string path, Set<int> foundNodes)
        {
            var hasPath = new List<Pair<QueryNode, string>>();

            foreach (var depath in depaths)
            {
                // Every occurrence of the node's query is checked, overlapping ones included,
                // because the search restarts one character later. For example, query "ab" in
                // "abcab" gives index 0, a direct hit, and index 3, which queues the node with the
                // remaining prefix "abc".
                var index = path.IndexOf(depath.Query, StringComparison.Ordinal);
                while (index >= 0)
                {
                    if (index > 0)
                    {
                        hasPath.Add(new Pair<QueryNode, string>(depath, path.Substring(0, index)));
                    }
                    else
                    {
                        foundNodes.Add(depath.NodeIndex);
                    }
                    index = path.IndexOf(depath.Query, index + 1, StringComparison.Ordinal);
                }
            }
            return hasPath;
        }

        private void ResolveSuffixes(List<Pair<QueryNode, string>> hasPaths, Set<int> foundNodes)
        {
            // Pending pairs are processed last-in first-out until none remain.
            while (hasPaths.Count > 0)
            {
                var lastIndex = hasPaths.Count - 1;
                var pair = hasPaths[lastIndex];
                hasPaths.RemoveAt(lastIndex);
                var parent = pair.first.ParentNodeInfo;
                // A node with no parent group cannot be matched further back, so its pair is
                // discarded.
                if (parent == null)
                {
                    continue;
                }
                var className = pair.second;
                foreach (var child in parent.PendingNodes)
                {
                    // The text before a node is the query of an entry in its parent group's
                    // PendingNodes followed by the group's string form, the same form FullPath
                    // appends.
                    var check = child.Query + parent;
                    if (className.EndsWith(check, StringComparison.Ordinal) == false)
                    {
                        continue;
                    }
                    // If that text covers the whole remaining prefix, the entry is a match.
                    // Otherwise the shorter prefix is queued with the entry and matched further
                    // back.
                    if (className.Length == check.Length)
                    {
                        foundNodes.Add(child.NodeIndex);
                    }
                    else
                    {
                        var childClassName = className.Substring(0, className.Length - check.Length);
                        hasPaths.Add(new Pair<QueryNode, string>(child, childClassName));
                    }
                }

            }
        }

        /// <summary>
        /// Looks nodes up in nodeMap by NodeIndex, returning null for nodes without an entry. It
        /// applies that lookup to nodeList and then returns it for later use.
        /// </summary>
        private Func<QueryNode, QueryNode> CreateMapping(List<QueryNode> nodeList, Dictionary<int, QueryNode> nodeMap)
        {
            Func<QueryNode, QueryNode> changeThisLinkToNewParent = delegate(QueryNode node)
            {
                QueryNode newNode;
                return nodeMap.TryGetValue(node.NodeIndex, out newNode) ? newNode : null;
            };

            ApplyMapping(nodeList, changeThisLinkToNewParent);

            return changeThisLinkToNewParent;
        }

        private void ApplyMapping(List<QueryNode> nodeList, Func<QueryNode, QueryNode> changeThisLinkToNewParent)
        {
            foreach (var node in nodeList)
            {
                var newNode = changeThisLinkToNewParent(node);
                // Every node in nodeList needs an entry in nodeMap, since the mapped node is
                // dereferenced here. Checking for a missing group means a group shared by several
                // nodes is copied once, because MapGroup assigns the copy to all mapped pending
                // nodes.
                if (node.Group != null && newNode.Group == null)
                {
                    var oldParent = node.Group;
                    MapGroup(oldParent, true, false, changeThisLinkToNewParent);
                }
            }
        }

        private NodeGroup MapGroup(NodeGroup nodeInfo, bool setNodesOnThisNodeLevel, bool forceFlags, Func<QueryNode, QueryNode> transform)
        {
            // The copy keeps the source flags, or sets both when forceFlags is true. Nodes without
            // a mapping are dropped from Nodes, and FirstNode becomes null if it has no mapping.
            var newGroup = new NodeGroup
                {
                    HasComma = nodeInfo.HasComma | forceFlags,
                    HasSpace = nodeInfo.HasSpace | forceFlags,
                    Nodes = nodeInfo.Nodes.ConvertAll(node => transform(node)).FindAll(node => node != null),
                    FirstNode = nodeInfo.FirstNode != null ? transform(nodeInfo.FirstNode) : null
                };
            if (setNodesOnThisNodeLevel)
            {
                foreach (var node in nodeInfo.PendingNodes)
                {
                    var newNode = transform(node);
                    if (newNode != null)
                    {
                        newNode.Group = newGroup;
                    }
                }
            }
            // Members of the copied group point back to it, which ResolveSuffixes relies on when
            // walking from a node to its parent group.
            foreach (var node in newGroup.Nodes)
            {
                node.ParentNodeInfo = newGroup;
            }
            return newGroup;
        }

        public string FullPath
        {
            get
            {
                var build = new System.Text.StringBuilder();
                // Only the first branch is followed. Starting at node 0, each node's query and its
                // group's text are appended and FirstNode is taken next, until a node has no group
                // or its group has no first node.
                var node = Nodes[0];
                while (node != null)
                {
                    build.Append(node.Query);
                    var childNode = node.Group;
                    if (childNode != null)
                    {
                        build.Append(childNode.ToString());
                        node = childNode.FirstNode;
                    }
                    else
                    {
                        node = null;
                    }
                }
                return build.ToString();
            }
        }

        private void BuildTrie(List<string> words, SubstituteKind sType)
        {
            NodeGroup lastNode = null;
            for (int i = 0; i < words.Count; i++)
            {
                var thisLevel = words[i].Split(' ');
                for (int j = 0; j < thisLevel.Length; j++)
                {
                    var w = thisLevel[j];
                    NodeGroup branch = null;
                    bool isLast = j == thisLevel.Length - 1;
                    // Every token except the last token of the last word gets a group leading
                    // onward. The group always marks a space, and it marks a comma when the token
                    // ends its word. For example, words "12 Main" and "Springfield" give groups
                    // after "12" (space) and "Main" (space and comma), while "Springfield" ends
                    // the chain without one.
                    if (isLast == false || i < words.Count - 1)
                    {
                        branch = new NodeGroup
                            {
                                HasSpace = true,
                                HasComma = isLast
                            };
                    }
                    var pathSpace = new QueryNode(w, branch, lastNode, sType)
                        {
                            IsOriginalPath = true
                        };

                    Nodes.Add(pathSpace);
                    if (lastNode != null)
                    {
                        // Each node joins the group created for the previous token, so all words
                        // form one linked chain.
                        lastNode.AddNode(pathSpace);
                    }
                    lastNode = branch;
                }
            }
            IndexNodes();
        }
    }
}
