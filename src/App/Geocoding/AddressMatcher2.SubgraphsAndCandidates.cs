using System;
using System.Collections.Generic;
using Zennetia.GeoBase;

namespace App.Geocoding
{
	internal partial class AddressMatcher2
	{
		public AddressMatcher2 Subgraph(int start, int length)
		{
			MatchState2[] expanded;
			MatchState2 from = ExpandSpan(Cursor, start, out expanded);
			MatchState2 to = ExpandSpan(from, length, out expanded);
			QueryNode endNode;
			Set<int> reachable;
			List<QueryNode> nodes;
			AddressMatcher2 result;
			if (to.HasPrefix)
			{
				NodeGroup next = Nodes[to.NodeIndex3].Group;
				if (next != null)
				{
					to = new MatchState2 { NodeIndex3 = next.Nodes[0].NodeIndex, Position = to.Position + next.SeparatorLength, Offset = 0 };
					UpdateFlags(ref to);
				}
			}
			reachable = ExpandFromPosition(ref from, ref to, out endNode);
			nodes = BuildNodeList(reachable, endNode, to.Offset);
			result = new AddressMatcher2 { Nodes = nodes };
			result.IndexNodes();
			return result;
		}

		private List<QueryNode> BuildNodeList(Set<int> indices, QueryNode endNode, int truncateAt)
		{
			List<QueryNode> originals;
			Dictionary<int, QueryNode> nodeMap;
			List<QueryNode> copies = CopyNodes(indices, out originals, out nodeMap);
			NodeGroup group;
			if (truncateAt > 0)
			{
				QueryNode last = nodeMap[endNode.NodeIndex];
				last.Query = last.Query.Substring(0, truncateAt);
			}
			CreateMapping(originals, nodeMap);
			group = nodeMap[endNode.NodeIndex].Group;
			if (group != null)
			{
				// Iterates a copy, so the loop stays valid even if clearing Group alters
				// PendingNodes.
				foreach (QueryNode node in new List<QueryNode>(group.PendingNodes))
				{
					node.Group = null;
				}
			}
			return copies;
		}

		/// <summary>
		/// Returns the node indices lying on paths from the start node to the end, or null when the
		/// end has no group to anchor on.
		/// </summary>
		private Set<int> ExpandFromPosition(ref MatchState2 from, ref MatchState2 to, out QueryNode endNode)
		{
			ExcludedIndexHolder holder = new ExcludedIndexHolder();
			endNode = Nodes[to.NodeIndex3];
			NodeGroup group;
			bool includeEnd = false;
			// An offset of zero means the span ends exactly at the start of endNode, so the end is
			// taken from the parent group's first pending node instead.
			if (to.Offset == 0)
			{
				group = endNode.ParentNodeInfo;
				if (group == null)
				{
					return null;
				}
				endNode = group.PendingNodes[0];
			}
			else
			{
				group = endNode.Group;
				if (group == null)
				{
					// endNode has no following group, so it is kept itself and its parent group is
					// used as the boundary.
					includeEnd = true;
					group = endNode.ParentNodeInfo;
					if (group == null)
					{
						return null;
					}
				}
			}
			Set<int> ancestors = GetDescendants(group);
			if (includeEnd)
			{
				ancestors.Add(endNode.NodeIndex);
			}
			// Walks forward from the start, limited to nodes that lead to the end group. What
			// remains are the nodes on paths between the two.
			holder.ExcludedIndices = ExpandReachable(new QueryNode[] { Nodes[from.NodeIndex3] }, ancestors);
			if (to.Offset == 0 && !holder.ExcludedIndices.Contains(endNode.NodeIndex))
			{
				// The parent group's first pending node was not reached, so the first one that was
				// reached becomes the end.
				endNode = group.PendingNodes.Find(holder.ContainsNode);
				if (endNode == null)
				{
					return null;
				}
			}
			return holder.ExcludedIndices;
		}

		private Set<int> GetDescendants(NodeGroup group)
		{
			Queue<QueryNode> queue = new Queue<QueryNode>(group.PendingNodes);
			Set<int> visited = new Set<int>(group.PendingNodes.ConvertAll<int>(DelegateCache.Instance.GetNodeIndex));
			while (queue.Count > 0)
			{
				QueryNode node = queue.Dequeue();
				NodeGroup parent = node.ParentNodeInfo;
				if (parent != null)
				{
					foreach (QueryNode pending in parent.PendingNodes)
					{
						if (!visited.Contains(pending.NodeIndex))
						{
							visited.Add(pending.NodeIndex);
							queue.Enqueue(pending);
						}
					}
				}
			}
			return visited;
		}

		private Set<int> ExpandReachable(IEnumerable<QueryNode> startNodes, Set<int> allowed)
		{
			Queue<QueryNode> queue = new Queue<QueryNode>();
			Set<int> visited = new Set<int>();
			foreach (QueryNode node in startNodes)
			{
				queue.Enqueue(node);
				visited.Add(node.NodeIndex);
			}
			while (queue.Count > 0)
			{
				QueryNode node = queue.Dequeue();
				NodeGroup group = node.Group;
				if (group != null)
				{
					foreach (QueryNode next in group.Nodes)
					{
						if (!visited.Contains(next.NodeIndex))
						{
							if (allowed == null || allowed.Contains(next.NodeIndex))
							{
								visited.Add(next.NodeIndex);
								queue.Enqueue(next);
							}
						}
					}
				}
			}
			return visited;
		}

		public AddressMatcher2 ForkWithPosition(AddressMatcher2 other, ref MatchState2 position, bool markOptional, out Dictionary<int, int> indexMap)
		{
			AddressMatcher2 fork = new AddressMatcher2(this);
			// Taken before the grafted copies are added, so only this graph's nodes are attached
			// to the new group.
			List<QueryNode> ends = fork.Nodes.FindAll(DelegateCache.Instance.HasNoParent);
			NodeGroup group = other.Nodes[position.NodeIndex3].Group;
			indexMap = new Dictionary<int, int>();
			Dictionary<int, QueryNode> nodeMap = null;
			if (group != null)
			{
				List<QueryNode> originals;
				fork.CollectSubtree(other, group, out originals, out nodeMap);
				Func<QueryNode, QueryNode> mapping = CreateMapping(originals, nodeMap);
				group = MapGroup(group, false, true, mapping);
				foreach (QueryNode end in ends)
				{
					end.Group = group;
				}
			}
			if (markOptional)
			{
				if (group != null)
				{
					group.IsOptional = true;
				}
				fork.IsSorted = true;
			}
			fork.IndexNodes();
			// Built after IndexNodes, so each entry maps a node index in other to the renumbered
			// index of its copy in fork.
			if (nodeMap != null)
			{
				foreach (int key in nodeMap.Keys)
				{
					indexMap[key] = nodeMap[key].NodeIndex;
				}
			}
			return fork;
		}

		internal void AddSnapshot(AddressMatcher2 owner, Dictionary<int, int> indexMap)
		{
			Links.Add(new Suggestion { Owner = owner, IndexMap = indexMap });
		}

		private void CollectSubtree(AddressMatcher2 source, NodeGroup group, out List<QueryNode> originals, out Dictionary<int, QueryNode> nodeMap)
		{
			Set<int> indices = group != null ? ExpandReachable(group.Nodes, null) : new Set<int>();
			List<QueryNode> copies = source.CopyNodes(indices, out originals, out nodeMap);
			Nodes.AddRange(copies);
		}

		private List<QueryNode> CopyNodes(Set<int> indices, out List<QueryNode> originals, out Dictionary<int, QueryNode> nodeMap)
		{
			// Sorting keeps the copies in the source's order. originals and copies line up item by
			// item.
			List<int> sorted = new List<int>(indices);
			sorted.Sort();
			originals = new List<QueryNode>();
			nodeMap = new Dictionary<int, QueryNode>();
			List<QueryNode> copies = new List<QueryNode>();
			foreach (int index in sorted)
			{
				QueryNode original = Nodes[index];
				originals.Add(original);
				QueryNode copy = new QueryNode(original);
				copies.Add(copy);
				nodeMap[index] = copy;
			}
			return copies;
		}

		public List<AddressCandidate> ResolveMatches(List<AutocompleteQuery.PrimaryQuery2> queries, StreetNormalizationProfile profile)
		{
			List<AddressCandidate> changed = new List<AddressCandidate>();
			List<AddressCandidate> unchanged = new List<AddressCandidate>();
			List<AddressCandidate> all;
			int firstStart;
			foreach (AutocompleteQuery.PrimaryQuery2 query in queries)
			{
				List<AddressCandidate> candidates = profile.ExpandWithOffset(query.Text, true, query.Offset);
				foreach (AddressCandidate candidate in candidates)
				{
					// Start is absolute, so subtracting the query offset gives a local index. With
					// Offset 10, Start 14 and Length 3, query characters 4 to 6 are compared.
					if (candidate.Text != query.Text.Substring(candidate.Start - query.Offset, candidate.Length))
					{
						changed.Add(candidate);
					}
					else
					{
						unchanged.Add(candidate);
					}
				}
			}
			foreach (AddressCandidate candidate in changed)
			{
				Update(candidate);
			}
			all = unchanged;
			all.AddRange(changed);
			// When nothing changed, firstStart is 0, so only candidates starting at position 0 are
			// marked.
			firstStart = changed.Count > 0 ? ArrayUtils.Min<AddressCandidate, int>(all, DelegateCache.Instance.GetSegmentId) : 0;
			foreach (AddressCandidate candidate in all)
			{
				if (candidate.Start == firstStart)
				{
					ApplySubstitution(candidate.Start, candidate.Length, SubstituteKind.Denary);
				}
			}
			return changed;
		}

		public List<AddressCandidate> LookupEntries(string prefix, int offset, List<AddressCandidate> segments, NameParsing parsing, bool partialMatch)
		{
			NamePrefixFilter filter = new NamePrefixFilter();
			filter.Prefix = prefix;
			filter.Segments = segments;
			List<AddressCandidate> entries = parsing.Expand(filter.Prefix, partialMatch, false, false);
			if (partialMatch)
			{
				entries = entries.FindAll(filter.DoesNotStartWithPrefix);
			}
			if (filter.Segments != null)
			{
				entries.RemoveAll(filter.ContainsSegment);
			}
			// Shifts prefix-relative starts to absolute positions.
			if (offset != 0)
			{
				foreach (AddressCandidate entry in entries)
				{
					entry.Start += offset;
				}
			}
			return entries;
		}

		public void PrepareResults(List<AddressCandidate> candidates, List<AutocompleteQuery.PrimaryQuery2> queries)
		{
			// Deduplicates first so each distinct candidate is updated only once.
			RemoveDuplicates(candidates);
			foreach (AddressCandidate candidate in candidates)
			{
				SegmentIdFilter filter = new SegmentIdFilter();
				filter.Segment = candidate;
				filter.Segment.Options.DefaultSubstitute = SubstituteKind.Primary | SubstituteKind.Denary;
				// A null query list means no candidate gets Duodenary.
				if (queries != null && queries.Exists(filter.MatchesSegment))
				{
					filter.Segment.Options.DefaultSubstitute |= SubstituteKind.Duodenary;
				}
				Update(filter.Segment);
			}
		}

		private void RemoveDuplicates(List<AddressCandidate> candidates)
		{
			// Scanning from the end keeps the first occurrence of each equal candidate. Removing
			// index i never shifts the j < i still being compared.
			for (int i = candidates.Count - 1; i >= 0; i--)
			{
				for (int j = 0; j < i; j++)
				{
					if (candidates[i].Equals(candidates[j]))
					{
						candidates.RemoveAt(i);
						break;
					}
				}
			}
		}
	}
}
