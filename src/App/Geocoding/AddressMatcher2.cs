/*
 * Builds a trie of normalized query strings and walks it with cursor states that carry the current
 * node index (NodeIndex3), a character offset inside that node's Query and a running position
 * across separators. Cursor starts a walk at node 0. MoveToNext, FindPositions and ExpandMatches
 * advance across node groups. CollectMatches extends an edit-distance score down to the end of the
 * query and returns the results. ExpandCursors lists the cursors reachable through children with
 * blank queries. Child nodes are looked up by their NodeIndex, so each node's NodeIndex must equal
 * its place in Nodes.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;

namespace App.Geocoding
{
	internal partial class AddressMatcher2
	{
		private const MathUtil.EditDistanceOptions DefaultOptions =
			  MathUtil.EditDistanceOptions.AllowTranspositions
			| MathUtil.EditDistanceOptions.RequireFirstCharacterMatch
			| MathUtil.EditDistanceOptions.RequireDigitMatches
		;

		/// <summary>
		/// Same flags as DefaultOptions except RequireDigitMatches, so a prefix comparison does not
		/// insist that digits agree.
		/// </summary>
		internal const MathUtil.EditDistanceOptions PrefixOptions =
			  MathUtil.EditDistanceOptions.AllowTranspositions
			| MathUtil.EditDistanceOptions.RequireFirstCharacterMatch
			;

		internal bool IsSorted;

		internal const int MinimumQueryLength = 3;
		internal const int MaxCandidateCost = 200;
		internal const int PenaltyThreshold = 150;
		internal const int MaxTotalCost = 250;
		internal const int WordCostLimit = 180;
		private const int NoNodeIndex = Int32.MaxValue;

		/// <summary>
		/// Indexed by MatchState2.NodeIndex3 and by QueryNode.NodeIndex throughout this class.
		/// </summary>
		internal List<AddressMatcher2.QueryNode> Nodes = new List<AddressMatcher2.QueryNode>();
		internal List<AddressMatcher2.QueryNode> RootNodes = new List<AddressMatcher2.QueryNode>();

		internal readonly List<AddressMatcher2.Suggestion> Links = new List<AddressMatcher2.Suggestion>();

		#region Constructors
		/// <summary>
		/// Puts the primary query first, followed by the first variant's parts, and normalizes each
		/// one at the ACGCLocationTrie level before building the trie.
		/// </summary>
		public AddressMatcher2(AutocompleteQuery query)
		{
			List<string> queries = new List<string>();
			queries.Add(query.PrimaryQuery);
			queries.AddRange(query.FirstVariant.Parts);
			queries = queries.ConvertAll(item => Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.NormalizeQueryString(item, Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie));
			BuildTrie(queries, AddressMatcher2.SubstituteKind.Default3);
		}

		public AddressMatcher2(List<string> queries)
		{
			BuildTrie(queries, AddressMatcher2.SubstituteKind.Default3);
		}

		/// <summary>
		/// Nodes are copied before ApplyMapping is called, so GetNode can already find entries in
		/// this instance's list.
		/// </summary>
		public AddressMatcher2(AddressMatcher2 other)
		{
			Nodes = other.Nodes.ConvertAll(item => item.Copy);
			ApplyMapping(other.Nodes, GetNode);
		}

		/// <summary>
		/// Leaves Nodes empty, so Cursor and every walk need nodes added before use, because they
		/// index Nodes[0] and onward.
		/// </summary>
		internal AddressMatcher2()
		{
			Nodes = new List<AddressMatcher2.QueryNode>();
		}
		#endregion

		/// <summary>
		/// Each read returns a fresh state on node 0 at offset 0 and position 0, with its flags
		/// recomputed for that spot.
		/// </summary>
		public AddressMatcher2.MatchState2 Cursor
		{
			get
			{
				AddressMatcher2.MatchState2 state = new AddressMatcher2.MatchState2();
				state.NodeIndex3 = 0;
				state.Offset = 0;
				state.Position = 0;
				UpdateFlags(ref state);
				return state;
			}
		}

		/// <summary>
		/// With a group, the result is the first position reached through the group's forward
		/// nodes. Without a group, the cursor jumps to the end of the current node.
		/// </summary>
		public AddressMatcher2.MatchState2 MoveToNext(AddressMatcher2.MatchState2 state)
		{
			AddressMatcher2.QueryNode node = Nodes[state.NodeIndex3];
			AddressMatcher2.NodeGroup group = node.Group;
			if (group != null)
			{
				return ExpandMatches(state, 0, nextGroup => nextGroup.Nodes)[0].Position;
			}
			return CompleteMatch(state);
		}

		/// <summary>
		/// If expansion finds nothing, the caller still gets exactly one position: the current node
		/// completed, at depth 0.
		/// </summary>
		public List<AddressMatcher2.CursorPosition> FindPositions(AddressMatcher2.MatchState2 state, AddressMatcher2.SubstituteKind kind)
		{
			AddressMatcher2.SearchRequest request = new AddressMatcher2.SearchRequest();
			request.Kind = kind;
			List<AddressMatcher2.CursorPosition> positions = ExpandMatches(state, 0, request.SelectNodes);
			if (positions.Count > 0)
			{
				return positions;
			}
			AddressMatcher2.MatchState2 completed = CompleteMatch(state);
			positions.Add(new AddressMatcher2.CursorPosition(ref completed, 0));
			return positions;
		}

		internal AddressMatcher2.MatchState2 CompleteMatch(AddressMatcher2.MatchState2 state)
		{
			AddressMatcher2.QueryNode node = Nodes[state.NodeIndex3];
			state.Offset = node.Query.Length;
			UpdateFlags(ref state);
			return state;
		}

		/// <summary>
		/// Position first moves past the rest of the current node, then past the group separator.
		/// For example, a Query of length 5 at Offset 2 with Position 10 becomes 13, then 14 with a
		/// separator of length 1. A group with HasSpace stops at its direct children. Other groups
		/// are recursed through until a node without a group is reached. Depth grows by one for
		/// each child with HasPostcode on the path.
		/// </summary>
		private List<AddressMatcher2.CursorPosition> ExpandMatches(AddressMatcher2.MatchState2 state, int depth, Func<AddressMatcher2.NodeGroup, List<AddressMatcher2.QueryNode>> selector)
		{
			AddressMatcher2.QueryNode node = Nodes[state.NodeIndex3];
			state.Position += node.Query.Length - state.Offset;
			AddressMatcher2.NodeGroup group = node.Group;
			if (group != null)
			{
				state.Offset = 0;
				state.Position += group.SeparatorLength;
				List<AddressMatcher2.QueryNode> list = selector(group);
				List<AddressMatcher2.CursorPosition> positions = new List<AddressMatcher2.CursorPosition>();
				if (group.HasSpace)
				{
					foreach (AddressMatcher2.QueryNode child in list)
					{
						state.NodeIndex3 = child.NodeIndex;
						UpdateFlags(ref state);
						positions.Add(new AddressMatcher2.CursorPosition(ref state, depth + (child.HasPostcode? 1 : 0)));
					}
					return positions;
				}
				else
				{
					foreach (AddressMatcher2.QueryNode child in list)
					{
						state.NodeIndex3 = child.NodeIndex;
						positions.AddRange(ExpandMatches(state, depth + (child.HasPostcode? 1 : 0), selector));
					}
					return positions;
				}
			}
			state.Offset = node.Query.Length;
			UpdateFlags(ref state);
			return new List<AddressMatcher2.CursorPosition>()
			{
				new AddressMatcher2.CursorPosition(ref state, depth)
			};
		}

		/// <summary>
		/// Returns an empty list when the distance goes negative. A node without a group is treated
		/// as the end of the query and yields one Exact result.
		/// </summary>
		public List<AddressMatcher2.MatchResult2> CollectMatches(AddressMatcher2.MatchState2 state, EditDistance2.EditDistanceResult score, AddressMatcher2.LevelCounts counts, AddressMatcher2.SubstituteKind kind, App.Geocoding.AddressRange range, AddressMatcher2.AddressPart part, bool originalOnly)
		{
			AddressMatcher2.QueryNode node = Nodes[state.NodeIndex3];
			string text = node.Query.Substring(state.Offset);
			// Only the unmatched tail after Offset is scored, and only when the current score says
			// it can still be extended.
			if (text.Length > 0 && score.CanExtend)
			{
				score = EditDistance2.Compute(string.Empty, text, MathUtil.EditDistanceOptions.AllowTranspositions | MathUtil.EditDistanceOptions.RequireFirstCharacterMatch | MathUtil.EditDistanceOptions.RequireDigitMatches, GetMatchMode(node), score);
			}
			if (score.Distance >= 0)
			{
				state.Offset = node.Query.Length;
				state.Position += text.Length;
				UpdateFlags(ref state);
				// When this branch is not taken, node.Group is used without a null check, so a
				// node that does not end the query must have a group.
				if (state.EndsQuery)
				{
					return new List<AddressMatcher2.MatchResult2>()
					{
						new AddressMatcher2.MatchResult2(
							state,
							counts,
							score,
							null,
							0,
							false,
							false,
							range,
							part,
							originalOnly,
							AddressMatcher2.MatchFlags.Exact
						)
					};
				}
				AddressMatcher2.NodeGroup group = node.Group;
				List<AddressMatcher2.MatchResult2> results = new List<AddressMatcher2.MatchResult2>();
				foreach (AddressMatcher2.QueryNode child in group.Nodes)
				{
					// When originalOnly is set, children off the original path are dropped,
					// together with everything below them.
					bool skip = !child.IsOriginalPath & originalOnly;
					if (!skip)
					{
						AddressMatcher2.MatchState2 childState = state;
						childState.NodeIndex3 = child.NodeIndex;
						childState.Offset = 0;
						UpdateFlags(ref childState);
						// Each child branch gets its own counts, so sibling branches do not add to
						// each other's totals.
						AddressMatcher2.LevelCounts childCounts = counts.Add(child);
						results.AddRange(CollectMatches(childState, score, childCounts, kind, range, part, originalOnly));
					}
				}
				return results;
			}
			return new List<AddressMatcher2.MatchResult2>();
		}

		public void MoveToFirst(ref AddressMatcher2.MatchState2 state)
		{
			// State is left unchanged when no cursor can be expanded from it.
			List<AddressMatcher2.MatchState2> list = ExpandCursors(state, group => group.Nodes);
			if (list.Count > 0)
			{
				state = list[0];
			}
		}

		public void MoveToLast(ref AddressMatcher2.MatchState2 state)
		{
			// Same as MoveToFirst, but children are taken from the group's BackwardNodes.
			List<AddressMatcher2.MatchState2> list = ExpandCursors(state, group => group.BackwardNodes);
			if (list.Count > 0)
			{
				state = list[0];
			}
		}

		public List<AddressMatcher2.MatchState2> GetAllCursors(ref AddressMatcher2.MatchState2 state)
		{
			return ExpandCursors(state, group => group.AllNodes);
		}

		private List<AddressMatcher2.MatchState2> ExpandCursors(AddressMatcher2.MatchState2 state, Func<AddressMatcher2.NodeGroup, List<AddressMatcher2.QueryNode>> selector)
		{
			List<AddressMatcher2.MatchState2> list = new List<AddressMatcher2.MatchState2>();
			// A state without a prefix yields no cursors, and the recursion stops there.
			if (!state.HasPrefix)
			{
				return list;
			}
			AddressMatcher2.QueryNode node = Nodes[state.NodeIndex3];
			AddressMatcher2.NodeGroup group = node.Group;
			if (group != null)
			{
				List<AddressMatcher2.QueryNode> children = selector(group);
				AddressMatcher2.MatchState2 parentState = state;
				foreach (AddressMatcher2.QueryNode child in children)
				{
					// Only children with blank queries are followed. Other children add nothing to
					// the list.
					if (child.IsBlankQuery)
					{
						state = parentState;
						state.NodeIndex3 = child.NodeIndex;
						// state is reset to the parent state for each sibling, so Position grows
						// by one separator length only.
						state.Position += node.Group.SeparatorLength;
						state.Offset = 0;
						UpdateFlags(ref state);
						List<AddressMatcher2.MatchState2> expanded = ExpandCursors(state, selector);
						// A blank child that cannot be expanded further is returned as a cursor
						// itself, so each path followed contributes at least one state.
						if (expanded.Count == 0)
						{
							expanded.Add(state);
						}
						list.AddRange(expanded);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// The strict flag reaches MatchWithFallback only through the filter's Accept callback,
		/// which also holds a reference back to this matcher.
		/// </summary>
		public bool TryMatch(ref AddressMatcher2.MatchState2 state, bool strict)
		{
			AddressMatcher2.FilterState filter = new AddressMatcher2.FilterState();
			filter.Matcher = this;
			filter.Strict = strict;
			return MatchWithFallback(ref state, filter.Accept);
		}
	}
}
