namespace App.Geocoding
{
	using System;
	using System.Collections.Generic;

	internal partial class AddressMatcher2
	{
		/// <summary> Lazily evaluated acceptance test for a node during matching </summary>
		public class LazyNodeState
		{
			public Func<AddressMatcher2, MatchState2, bool> Accepts;
			public bool IsEnabled;
		}

		/// <summary> Holds the trie nodes used to resolve one part of an address </summary>
		internal partial class AddressPart
		{
			public AddressMatcher2 Owner;
			public bool Incomplete;
			private int maxDepth;
			public Dictionary<uint, TrieNode> NodesById = new Dictionary<uint, TrieNode>();
			private List<TrieNode> nodes = new List<TrieNode>();

			public AddressPart(AddressMatcher2 owner, int maxDepth)
			{
				Owner = owner;
				this.maxDepth = maxDepth;
			}

			/// <summary> Resolves the value against the node with the given id, creating that node on first use </summary>
			public bool Resolve(uint value, AddressMatcher.AddressCandidate candidate, AddressMatcher matcher, uint nodeId, uint[] aliasIds)
			{
				if (!NodesById.ContainsKey(nodeId))
				{
					// Later nodes receive the first node created; the first receives null.
					TrieNode first = nodes.Count > 0 ? nodes[0] : null;
					TrieNode node = new TrieNode(matcher, Owner, ref candidate.State, first, maxDepth);
					nodes.Add(node);
					NodesById[nodeId] = node;
					// Aliases share this node and overwrite any earlier mapping for the same alias
					// id, so an alias never gets its own node.
					foreach (uint aliasId in aliasIds)
					{
						NodesById[aliasId] = node;
					}
				}

				TrieNode target = NodesById[nodeId];
				bool complete;
				bool result = target.Resolve(value, candidate, out complete);
				// Incomplete is never cleared here; one unfinished resolve marks the part for
				// good.
				if (!complete)
				{
					Incomplete = true;
				}
				return result;
			}

			public bool Validate(int depth)
			{
				bool valid = true;
				// Returns before validating any node while a child is pending.
				if (HasPendingChildren)
				{
					return false;
				}
				foreach (TrieNode node in nodes)
				{
					if (!node.Validate(depth))
					{
						Incomplete = true;
					}
					// A failed node validation only marks the part incomplete; the result depends
					// solely on whether any node is still dirty.
					valid = valid && !node.IsDirty;
				}
				return valid;
			}

			public bool HasPendingChildren
			{
				get
				{
					return nodes.Exists(node => node.HasPendingChildren);
				}
			}

			public bool HasCompletedChildren
			{
				get
				{
					return nodes.Exists(node => node.HasCompletedChildren);
				}
			}

			internal List<TrieNode> Children
			{
				get
				{
					return nodes;
				}
			}
		}

		internal class Suggestion
		{
			public AddressMatcher2 Owner;
			public Dictionary<int, int> IndexMap;

			/// <summary> The linked graph </summary>
			public AddressMatcher2 Target
			{
				get { return Owner; }
			}

			/// <summary> Node index here to node index in Target </summary>
			public Dictionary<int, int> NodeMap
			{
				get { return IndexMap; }
			}

			public Dictionary<int, int> Positions
			{
				get { return IndexMap; }
			}
		}
	}
}
