using System.Collections.Generic;

namespace App.Geocoding
{
	internal partial class AddressMatcher2
	{
		internal partial class AddressPart
		{
			/// <summary> Runs the pending searches of the part's nodes up to limit; true when any ran </summary>
			public bool Advance(int limit)
			{
				bool advanced = false;
				foreach (TrieNode node in nodes)
				{
					advanced = node.Advance(limit) || advanced;
				}
				return advanced;
			}
		}

		/// <summary>
		/// Matches one part's query graph below a location trie node: a read-only clone of the outer
		/// matcher, resolving against the part's graph, searches from each trie node value given to it.
		/// </summary>
		internal class TrieNode
		{
			private readonly AddressMatcher search;
			private readonly AddressMatcher2 graph;
			private readonly TrieNode first;
			private readonly int maxDepth;
			private MatchState2 start;
			private int resolved;
			private bool pending;
			private bool completed;

			public bool IsDirty;

			public TrieNode(AddressMatcher matcher, AddressMatcher2 graph, ref MatchState2 state, TrieNode first, int maxDepth)
			{
				this.graph = graph;
				this.first = first;
				this.maxDepth = maxDepth;
				start = graph.Cursor;
				// Later nodes clone the first node's search, so all nodes of a part share its settings.
				search = new AddressMatcher(first != null ? first.search : matcher, graph, new Dictionary<int, int>(), null, true, false);
			}

			/// <summary> Searches the part's graph from the trie node at value; false once the depth is used up </summary>
			public bool Resolve(uint value, AddressMatcher.AddressCandidate candidate, out bool complete)
			{
				if (resolved >= maxDepth)
				{
					complete = !pending;
					return false;
				}
				resolved++;
				search.Enqueue(new AddressMatcher.AddressCandidate
				{
					NodeOffset = value,
					State = start,
					Mode = AddressMatcher.ParseMode.Idle,
					Cursor = graph.Cursor,
				});
				IsDirty = true;
				pending = search.Search();
				complete = !pending;
				if (complete)
				{
					completed = true;
				}
				return true;
			}

			internal bool Advance(int limit)
			{
				if (!pending)
				{
					return false;
				}
				pending = search.Search(limit);
				completed = completed || !pending;
				return true;
			}

			/// <summary> Finishes the search when depth allows; the node stays dirty while work remains </summary>
			public bool Validate(int depth)
			{
				if (pending && depth <= maxDepth)
				{
					pending = search.Search();
				}
				foreach (AddressPart part in search.Candidates)
				{
					if (part.HasPendingChildren)
					{
						pending = true;
					}
				}
				if (!pending)
				{
					IsDirty = false;
					completed = true;
				}
				return !pending;
			}

			public bool HasPendingChildren
			{
				get { return pending; }
			}

			public bool HasCompletedChildren
			{
				get { return completed; }
			}
		}
	}
}
