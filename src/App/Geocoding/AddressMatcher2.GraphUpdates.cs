/*
 * Builds and extends a graph of QueryNode entries held in the shared Nodes list, each tied to a
 * span of the query measured from Cursor. The public Add methods and FilterNodes wrap their
 * payload, such as a postcode, address range, address unit, child matcher, token sequence or
 * filter predicate, in a MatchContext that carries a SubstituteKind and a tag. They then feed it
 * into the Update overloads. Update resolves start and end states with ExpandSpan, reuses any node
 * that already matches, masks the allowed kinds along the covered nodes, and splits the remaining
 * text into new nodes spliced in at the start state. InsertNode adds an empty node whose space and
 * comma flags decide how NodeGroups are split or wrapped around it. Every change ends with
 * IndexNodes.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Geocoding;

namespace App.Geocoding
{
	internal partial class AddressMatcher2
	{
		public void AddSearchQuery(int start, AutocompleteQuery.PostcodeInfo postcode)
		{
			// Both strings are normalized at the same level, but only the normalized Query sets
			// the span length; the stored text is the normalized OriginalText.
			string text = AutocompleteGeocoder.NormalizeQueryString(postcode.OriginalText, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
			string query = AutocompleteGeocoder.NormalizeQueryString(postcode.Query, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
			Update(start, query.Length, text, SubstituteKind.Tertiary, postcode);
		}

		public void AddEntry(int start, int length, global::App.Geocoding.AddressRange range)
		{
			Update(start, length, string.Empty, SubstituteKind.Quaternary, range);
		}

		public void AddAddress(int start, int length, AddressUnit unit)
		{
			Update(start, length, string.Empty, SubstituteKind.Quinary, unit);
		}

		/// <summary>
		/// A null child adds nothing.
		/// </summary>
		public void AddChild(int start, int length, AddressMatcher2 child, int level)
		{
			if (child != null)
			{
				Update(start, length, string.Empty, SubstituteKind.Octonary, new AddressPart(child, level));
			}
		}

		public void InsertNode(int start, int length, bool hasSpace, bool hasComma)
		{
			InsertNode(start, length, hasSpace, hasComma, null);
		}

		/// <summary>
		/// The start state is resolved from Cursor and the end state from that start state, so
		/// length counts from start. The node is spliced in before the end flags are applied, which
		/// means the end expansion runs over a graph that already contains it.
		/// </summary>
		public void InsertNode(int start, int length, bool hasSpace, bool hasComma, object extraData)
		{
			MatchState2[] startSpans;
			MatchState2 startState = ExpandSpan(Cursor, start, out startSpans);
			QueryNode node = new QueryNode(string.Empty);
			node.ExtraData = extraData;
			// hasSpace and hasComma are passed by ref so that flags inherited from the parent
			// group carry over into ApplyNodeFlags.
			ApplyParentFlags(ref startState, node, ref hasSpace, ref hasComma);
			MatchState2[] endSpans;
			MatchState2 endState = ExpandSpan(startState, length, out endSpans);
			// A node placed at position 0 never gets separator flags; ApplyNodeFlags clears them
			// when atStart is true.
			ApplyNodeFlags(ref endState, node, hasSpace, hasComma, startState.Position == 0);
		}

		private void ApplyParentFlags(ref MatchState2 state, QueryNode node, ref bool hasSpace, ref bool hasComma)
		{
			QueryNode target = Nodes[state.NodeIndex3];
			NodeGroup parent = target.ParentNodeInfo;
			// At offset 0 the node goes in front of target, and a parent group with space or comma
			// flags is first wrapped in a new root group. Otherwise the node is attached inside
			// target at the state's offset.
			if (state.Offset == 0)
			{
				if (parent != null && (parent.HasSpace || parent.HasComma))
				{
					hasSpace = hasSpace || parent.HasSpace;
					hasComma = hasComma || parent.HasComma;
					target = CreateRootGroup(target.ParentNodeInfo, false);
				}
				InsertNode(target, node);
			}
			else
			{
				AttachNode(target, state, node, false);
			}
			Nodes.Add(node);
			IndexNodes();
		}

		private void ApplyNodeFlags(ref MatchState2 state, QueryNode node, bool hasSpace, bool hasComma, bool atStart)
		{
			QueryNode target = Nodes[state.NodeIndex3];
			NodeGroup group = null;
			// An end inside a node splits it there. Otherwise, an uncaptured end takes the group
			// of the query end or the parent group at offset 0, and the node inherits that group's
			// flags.
			if (!state.EndsQuery && state.Offset > 0)
			{
				group = SplitNodeAt(target, state);
			}
			else if (!state.IsCaptured)
			{
				if (state.EndsQuery)
				{
					group = target.Group;
				}
				else if (state.Offset == 0)
				{
					group = target.ParentNodeInfo;
				}
				hasSpace = hasSpace || (group != null && group.HasSpace);
				hasComma = hasComma || (group != null && group.HasComma);
			}
			if (atStart)
			{
				hasSpace = false;
				hasComma = false;
			}
			if (group != null)
			{
				QueryNode last = node;
				// When the node's flags differ from the group's, an empty node is chained after it
				// in a new group holding the node's flags, and that empty node is the one linked
				// to group.
				if (hasSpace || hasComma)
				{
					if (hasSpace != group.HasSpace || hasComma != group.HasComma)
					{
						last = new QueryNode(string.Empty);
						Nodes.Add(last);
						node.Group = new NodeGroup { HasSpace = hasSpace, HasComma = hasComma };
						node.Group.AddNode(last);
						last.ParentNodeInfo = node.Group;
					}
				}
				// A flagged group whose flags disagree with the node's is wrapped by
				// CreateRootGroup.
				if (group.HasSpace || group.HasComma)
				{
					if (hasSpace != group.HasSpace || hasComma != group.HasComma)
					{
						CreateRootGroup(group, true);
					}
				}
				last.Group = group;
			}
			IndexNodes();
		}

		/// <summary>
		/// NodeIndex3 of -1 marks an open end state; the Septenary kind is the one MaskFlags leaves
		/// unmasked.
		/// </summary>
		public void FilterNodes(MatchState2 start, Func<AddressMatcher2, MatchState2, bool> accepts)
		{
			LazyNodeState state = new LazyNodeState { Accepts = accepts };
			Update(start, new MatchState2 { NodeIndex3 = -1 }, string.Empty, new MatchState2[0], new MatchState2[0], SubstituteKind.Septenary, state);
		}

		public void AddNames(MatchState2 start, MatchState2 end, string name, List<Tariff> tokens, string[] words)
		{
			name = AutocompleteGeocoder.NormalizeQueryString(name, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
			TokenSequence sequence = new TokenSequence { Tokens = tokens, Words = words };
			// The three kinds are combined, so later masking can keep any subset of them.
			Update(start, end, name, new MatchState2[0], new MatchState2[0], SubstituteKind.Secondary | SubstituteKind.Senary | SubstituteKind.Undenary, sequence);
		}

		private void Update(MatchState2 start, MatchState2 end, string text, MatchState2[] startSpans, MatchState2[] endSpans, SubstituteKind kind, object tag)
		{
			Update(start, end, startSpans, endSpans, new AddressCandidate
			{
				Text = text,
				Options = new MatchContext { DefaultSubstitute = kind, Tag = tag }
			});
		}

		public void Update(int start, int length, string text, SubstituteKind kind)
		{
			Update(start, length, text, new MatchContext { DefaultSubstitute = kind });
		}

		private void Update(int start, int length, string text, SubstituteKind kind, object tag)
		{
			Update(start, length, text, new MatchContext { DefaultSubstitute = kind, Tag = tag });
		}

		internal void Update(int start, int length, string text, MatchContext context)
		{
			Update(new AddressCandidate { Start = start, Length = length, Text = text, Options = context });
		}

		internal void Update(AddressCandidate candidate)
		{
			MatchState2[] startSpans;
			MatchState2 startState = ExpandSpan(Cursor, candidate.Start, out startSpans);
			MatchState2[] endSpans;
			MatchState2 endState = ExpandSpan(startState, candidate.Length, out endSpans);
			// Only the end spans are filtered by IsSpanMatched; the start spans are passed through
			// as found.
			endSpans = ArrayUtils.FindAll<MatchState2>(endSpans, IsSpanMatched);
			Update(startState, endState, startSpans, endSpans, candidate);
		}

		private void Update(MatchState2 start, MatchState2 end, MatchState2[] startSpans, MatchState2[] endSpans, AddressCandidate candidate)
		{
			MatchContext context = candidate.Options;
			int consumed;
			AddressRange range;
			bool partial;
			MatchState2 matched = MatchQuery(candidate, start, end, startSpans, out consumed, out range, out partial);
			bool found;
			NodeGroup group = FindMatchingNode(matched, end, endSpans, consumed, candidate, range, out found);
			// A candidate that already exists in the graph adds nothing, so repeated calls with
			// the same span and text do not create duplicates.
			if (found)
			{
				return;
			}
			QueryNode node = Nodes[matched.NodeIndex3];
			SubstituteKind kind = ComputeFlags(context, ref start, ref end);
			// If masking along the span leaves no kind, the candidate is dropped.
			if (kind == 0)
			{
				return;
			}
			bool split;
			bool caseSensitive = context.IsCaseSensitive && !node.HasPostcode;
			// Only the text past the consumed prefix becomes new nodes, and the tag is attached
			// only when no prefix was reused. created[0] is used next, so the split must yield at
			// least one node.
			QueryNode[] created = SplitQueryIntoNodes(candidate.Text.Substring(consumed), group, consumed > 0 ? null : context.Tag, out split, partial, context, kind, caseSensitive);
			Nodes.AddRange(created);
			QueryNode first = created[0];
			if (matched.Offset > 0)
			{
				AttachNode(node, matched, first, split);
			}
			else
			{
				InsertNode(node, first);
			}
			MergeSubstituteFlags(range, context);
			IndexNodes();
		}

		private SubstituteKind ComputeFlags(MatchContext context, ref MatchState2 start, ref MatchState2 end)
		{
			// Starting at the start node, the loop follows each Group.FirstNode until it reaches
			// the end node or a node with no group, narrowing kind at every step.
			SubstituteKind kind = context.DefaultSubstitute;
			QueryNode node = Nodes[start.NodeIndex3];
			while (true)
			{
				kind = MaskFlags(kind, node.SubstituteType);
				if (node.NodeIndex == end.NodeIndex3 || node.Group == null)
				{
					break;
				}
				node = node.Group.FirstNode;
			}
			return kind;
		}

		private SubstituteKind MaskFlags(SubstituteKind kind, SubstituteKind nodeKind)
		{
			SubstituteKind result = kind;
			// A Septenary node leaves kind unchanged. Otherwise, bits that lie in the fixed mask
			// but are absent from nodeKind are cleared, while bits outside the mask always
			// survive.
			if (nodeKind != SubstituteKind.Septenary)
			{
				SubstituteKind excluded = (SubstituteKind)0x7FFFBE23 & ~nodeKind;
				result &= ~excluded;
			}
			return result;
		}
	}
}
