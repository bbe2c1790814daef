/*
 * Models a query as text fragments (QueryNode) linked through NodeGroup successors, and walks that
 * graph one character at a time. A MatchState2 marks a point in it as a node index, an offset into
 * that node's Query, and an absolute Position. ExpandSpan moves a state forward by a character
 * count across nodes and separators. MatchQuery moves it forward by matching text against
 * candidate nodes, and ApplySubstitution uses two ExpandSpan calls to mark the nodes under a span.
 * These find nodes through Nodes[NodeIndex], which IndexNodes sets to each node's place in the
 * list.
 */
namespace App.Geocoding
{
	using Zennetia.GeoBase;
	using Zennetia.GeoBase.Normalization;
	using Zennetia.GeoBase.Util;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	
	/// Represents a query decomposition tree that contains nodes for sub-queries.
	internal partial class AddressMatcher2
	{
		internal   struct MatchState2
		{
			/// <summary>
			/// Index into the matcher's Nodes list of the node this state sits in.
			/// </summary>
			public   int NodeIndex3;
			/// Position in the total query string from which this node starts
			public   int Position;
			/// <summary>
			/// Number of characters already consumed inside that node's Query; 0 means the state is
			/// at the node's start.
			/// </summary>
			public   int Offset;
			public   bool HasPrefix;
			public   bool EndsQuery;
			public   bool IsComplete;
			public   bool IsCaptured;
			
			/// <summary>
			/// Within one node the larger offset wins. Otherwise the walk follows each node's
			/// Group.FirstNode forward from this state. Reaching other's node returns false, since
			/// other lies ahead. Running off the chain returns true.
			/// </summary>
			internal   bool IsAfter(AddressMatcher2.MatchState2 other, AddressMatcher2 matcher)
			{
AddressMatcher2.MatchState2 a = this;
				if (a.NodeIndex3 == other.NodeIndex3) return Offset > other.Offset;
				int b = a.NodeIndex3;
				while (b != other.NodeIndex3)
				{
					AddressMatcher2.NodeGroup c = matcher.Nodes[b].Group;
					if (c == null || c.FirstNode == null) return true; else b = c.FirstNode.NodeIndex;
				}
				return false;
			}
		}
		
		internal  class NodeGroup
		{
			/// <summary>
			/// SeparatorLength counts a comma only together with a space, so a comma alone adds
			/// nothing.
			/// </summary>
			public   bool HasSpace;
			public   bool HasComma;
			public   bool IsOptional;
			public   AddressMatcher2.QueryNode FirstNode;
			public   bool ContainsOriginalPath;
			public   const int MaxDepth = 2;
			public   List<AddressMatcher2.QueryNode> Nodes = new System.Collections.Generic.List<AddressMatcher2.QueryNode>();
			public   List<AddressMatcher2.QueryNode> PendingNodes = new System.Collections.Generic.List<AddressMatcher2.QueryNode>();
			/// <summary>
			/// AllNodes and References return the Nodes list itself, so changes through them change
			/// the group. BackwardNodes instead builds a reversed copy on each call.
			/// </summary>
			public   List<AddressMatcher2.QueryNode> AllNodes { get { return this.Nodes; } }
			public   List<AddressMatcher2.QueryNode> References { get { return this.Nodes; } }
			public   List<AddressMatcher2.QueryNode> BackwardNodes { get { List<AddressMatcher2.QueryNode> list = new List<AddressMatcher2.QueryNode>(this.Nodes); list.Reverse(); return list; } }
			
			/// <summary>
			/// The first node added becomes FirstNode, the branch that ExpandSpan and IsAfter
			/// follow.
			/// </summary>
			public   void AddNode(AddressMatcher2.QueryNode node)
			{
				this.Nodes.Add(node);
				if (node.IsOriginalPath) this.ContainsOriginalPath = true;
				if (this.FirstNode == null) this.FirstNode = node;
			}
			
			/// <summary>
			/// Gives 0 with no space, 1 for a space, and 2 for a space plus comma, matching the
			/// length of ToString's output.
			/// </summary>
			public   int SeparatorLength
			{
				get
				{
				int a = 0;
				if (this.HasSpace)
				{
				a++;
				if (this.HasComma) a++;
				}
				return a;
				}
			}
			
			public override string ToString()
			{
				if (!this.HasSpace) return string.Empty; else if (!this.HasComma) return " "; else return ", ";
			}
		}
		
		internal   partial class QueryNode
		{
			public   bool IsMatched;
			public   bool HasPostcode;
			public   Zennetia.GeoBase.Normalization.NormalizationProfile.ComponentPosition Profile;
			private   string query;
			private   int nodeIndex;
			private   AddressMatcher2.NodeGroup parentGroup;
			private   AddressMatcher2.NodeGroup childGroup;
			/// <summary>
			/// All bits are set by default, so no level is masked out until code clears bits.
			/// </summary>
			public   ushort LevelMask = ushort.MaxValue;
			private   bool isOriginalPath;
			private   AddressMatcher2.SubstituteKind substituteKind;
			private   object extra;
			
			public QueryNode(string text)
			{
				this.Query = text;
				this.IsOriginalPath = false;
				this.SubstituteType = AddressMatcher2.SubstituteKind.Default3;
				this.ExtraData = null;
			}
			
			public QueryNode(string text, AddressMatcher2.NodeGroup group, AddressMatcher2.NodeGroup parentInfo, AddressMatcher2.SubstituteKind kind) : this(text)
			{
				this.Group = group;
				this.ParentNodeInfo = parentInfo;
				this.SubstituteType = kind;
			}
		}
		
		/// <summary>
		/// Feeds text through the graph one character at a time from start. The first candidate
		/// that accepts a character becomes the only candidate for the next one. It returns the
		/// last accepted state, and matchedLength is the Position gained.
		/// </summary>
		private   AddressMatcher2.MatchState2 MatchQuery(AddressMatcher2.MatchState2 start, AddressMatcher2.MatchState2 limit, string text, AddressMatcher2.MatchState2[] alternates, AddressMatcher2.MatchContext context, out int matchedLength, out AddressMatcher2.AddressRange range, out bool isEmpty)
		{
			AddressMatcher2.QueryMatchScope scope = new AddressMatcher2.QueryMatchScope();
			scope.matcher = this;
			scope.start = start;
			scope.context = context;
			AddressMatcher2.MatchState2 current = scope.start;
			range = new AddressMatcher2.AddressRange(scope.start.NodeIndex3, null);
			AddressMatcher2.MatchState2[] candidates = new AddressMatcher2.MatchState2[0];
			AddressMatcher2.QueryNode startNode = this.Nodes[scope.start.NodeIndex3];
			// A compound start node is matched through its group's branches rather than its own
			// text. With no group there is nothing to match, so an empty result is returned.
			if ((startNode.SubstituteType & AddressMatcher2.SubstituteKind.Compound) > 0)
			{
				if (startNode.Group == null)
				{
					matchedLength = 0;
					isEmpty = true;
					return scope.start;
				}
				candidates = startNode.Group.Nodes.ConvertAll<AddressMatcher2.MatchState2>(new Converter<AddressMatcher2.QueryNode, AddressMatcher2.MatchState2>(scope.ToState)).ToArray();
			}
			else candidates = ArrayUtils.Concat<AddressMatcher2.MatchState2>(new IEnumerable<AddressMatcher2.MatchState2>[] { new AddressMatcher2.MatchState2[] { scope.start }, alternates });
			for (int i = 0; i < text.Length && !candidates[0].IsComplete; i++)
			{
				bool found = false;
				foreach (AddressMatcher2.MatchState2 candidate in candidates)
				{
					// Extra data only counts at a node's first character: at i == 0 the context
					// tag must equal it, or both must be null. Later characters reject any
					// candidate that still carries it.
					object extraData = candidate.Offset == 0 ? this.Nodes[candidate.NodeIndex3].ExtraData : null;
					bool tagAccepted = (scope.context.Tag != null || extraData == null) && (scope.context.Tag == null || scope.context.Tag.Equals(extraData));
					if (i == 0 && !tagAccepted) continue;
					if (!this.ProfilesCompatible(scope.context.Profile, this.Nodes[candidate.NodeIndex3].Profile)) continue;
					if (i > 0 && extraData != null) continue;
					List<AddressMatcher2.MatchResult2> results = this.MatchCharacter(text[i], candidate, range);
					results = results.FindAll(new Predicate<AddressMatcher2.MatchResult2>(scope.IsValidMatch));
					if (extraData is AddressMatcher2.TokenSequence) results = results.FindAll(new Predicate<AddressMatcher2.MatchResult2>(this.IsEligibleSegment));
					if (results.Count == 0) continue;
					// After a space, the next character is tried at once from each result. If any
					// of them match, both characters are consumed together (i++).
					if (text[i] == ' ' && i < text.Length - 1)
					{
						List<AddressMatcher2.MatchResult2> following = new List<AddressMatcher2.MatchResult2>();
						foreach (AddressMatcher2.MatchResult2 result in results) following.AddRange(this.MatchCharacter(text[i + 1], result.Position, result.StartNode));
						if (following.Count > 0)
						{
							results = following;
							i++;
						}
					}
					current = results[0].Position;
					range = results[0].StartNode;
					found = true;
					break;
				}
				// When a step on an original-path node goes past limit, the loop stops before that
				// step is stored in candidates, so the returned state and length leave it out.
				if (!found || (this.Nodes[current.NodeIndex3].IsOriginalPath && current.IsAfter(limit, this))) break;
				candidates = new AddressMatcher2.MatchState2[] { current };
			}
			matchedLength = candidates[0].Position - scope.start.Position;
			isEmpty = matchedLength == 0;
			return candidates[0];
		}
		
		/// <summary>
		/// Equal profiles always match, as does a node profile of 0 unless the context is Strict.
		/// Otherwise it only matches when the context is Any and the node is not Strict. For
		/// example, context Strict with node 0 gives false.
		/// </summary>
		private   bool ProfilesCompatible(Zennetia.GeoBase.Normalization.NormalizationProfile.ComponentPosition contextProfile, Zennetia.GeoBase.Normalization.NormalizationProfile.ComponentPosition nodeProfile)
		{
			if (contextProfile != nodeProfile && (nodeProfile != 0 || contextProfile == Zennetia.GeoBase.Normalization.NormalizationProfile.ComponentPosition.Strict)) return nodeProfile != Zennetia.GeoBase.Normalization.NormalizationProfile.ComponentPosition.Strict && contextProfile == Zennetia.GeoBase.Normalization.NormalizationProfile.ComponentPosition.Any; else return true;
		}
		
		private   AddressMatcher2.MatchState2 ExpandSpan(AddressMatcher2.MatchState2 start, int length, out AddressMatcher2.MatchState2[] alternates)
		{
			return this.ExpandSpan(start, length, out alternates, new Action<AddressMatcher2.QueryNode>(AddressMatcher2.DelegateCache.Predicates.IgnoreNode));
		}
		
		/// <summary>
		/// Each fully covered node is passed to visit. Moving to a new node adds the remaining node
		/// text plus the group's separator to consumed. For example, "main" followed by a one-space
		/// group, with length 6, ends in the next node at offset 1, and Position grows by 6.
		/// </summary>
		private   AddressMatcher2.MatchState2 ExpandSpan(AddressMatcher2.MatchState2 start, int length, out AddressMatcher2.MatchState2[] alternates, Action<AddressMatcher2.QueryNode> visit)
		{
			AddressMatcher2.SpanBuilder builder = new AddressMatcher2.SpanBuilder();
			AddressMatcher2.QueryNode node = this.Nodes[start.NodeIndex3];
			int consumed = 0;
			int offset = start.Offset;
			AddressMatcher2.QueryNode[] siblings = new AddressMatcher2.QueryNode[0];
			while (consumed + node.Query.Length - offset <= length)
			{
				AddressMatcher2.NodeStep step = new AddressMatcher2.NodeStep();
				visit(node);
				// A span ending exactly at a node's end stays on that node when a separator
				// follows or no group follows. With no separator, the walk moves on to the next
				// node at offset 0.
				if (consumed + node.Query.Length - offset == length && (node.Group == null || node.Group.SeparatorLength > 0)) break;
				consumed += node.Query.Length - offset;
				if (node.Group == null) throw new ArgumentOutOfRangeException("Can't advance beyond the end of the query");
				step.ExcludedNode = node.Group.FirstNode;
				if (step.ExcludedNode == null) throw new ArgumentOutOfRangeException("Index must be less than the original query length");
				// Keeps the other branches of the group so they can be returned as alternates when
				// the span ends exactly at a node start.
				siblings = ArrayUtils.FindAll<AddressMatcher2.QueryNode>(node.Group.Nodes, new Predicate<AddressMatcher2.QueryNode>(step.IsNotSame));
				consumed += node.Group.SeparatorLength;
				node = step.ExcludedNode;
				offset = 0;
			}
			offset += length - consumed;
			if (offset > 0) visit(node);
			builder.Template = new AddressMatcher2.MatchState2() { NodeIndex3 = node.NodeIndex, Offset = offset, Position = start.Position + length };
			this.UpdateFlags(ref builder.Template);
			// Alternate start points exist only at offset 0, one for each sibling of the chosen
			// branch. Inside a node there are none.
			alternates = offset > 0 ? new AddressMatcher2.MatchState2[0] : ArrayUtils.ConvertAll<AddressMatcher2.QueryNode, AddressMatcher2.MatchState2>(siblings, new Function<AddressMatcher2.MatchState2, AddressMatcher2.QueryNode>(builder.CloneWithNodeIndex));
			return builder.Template;
		}
		
		/// <summary>
		/// Also collects every node with no Group into RootNodes; ExpandSpan cannot advance past
		/// these.
		/// </summary>
		private   void IndexNodes()
		{
			this.RootNodes = new List<AddressMatcher2.QueryNode>();
			for (int i = 0; i < this.Nodes.Count; i++)
			{
				this.Nodes[i].NodeIndex = i;
				if (this.Nodes[i].Group == null) this.RootNodes.Add(this.Nodes[i]);
			}
		}
		
		/// <summary>
		/// The first walk only locates the state start characters after Cursor. The second walks
		/// length characters from there, passing each covered node to the applier. Alternates are
		/// discarded, so only FirstNode branches are marked.
		/// </summary>
		public   void ApplySubstitution(int start, int length, AddressMatcher2.SubstituteKind kind)
		{
			AddressMatcher2.SubstituteApplier applier = new AddressMatcher2.SubstituteApplier();
			applier.kind = kind;
			AddressMatcher2.MatchState2[] alternates;
			AddressMatcher2.MatchState2 first = this.ExpandSpan(this.Cursor, start, out alternates);
			this.ExpandSpan(first, length, out alternates, new Action<AddressMatcher2.QueryNode>(applier.Apply));
		}
		
		public override string ToString()
		{
			string result = string.Empty;
			for (int i = 0; i < this.Nodes.Count; i++)
			{
				AddressMatcher2.NodeGroup group = this.Nodes[i].Group;
				List<AddressMatcher2.QueryNode> children = group != null ? group.Nodes : null;
				// The debug flags are T for a group space, C for a group comma and X for a
				// postcode. The children listed are the node's successor group.
				string flags = group != null ? (group.HasSpace ? "T" : string.Empty) + (group.HasComma ? "C" : string.Empty) : string.Empty;
				string childText = children != null ? string.Join(", ", children.ConvertAll<string>(new Converter<AddressMatcher2.QueryNode, string>(AddressMatcher2.DelegateCache.Predicates.GetQueryText)).ToArray()) : string.Empty;
				if (this.Nodes[i].HasPostcode) flags += "X";
				result = string.Concat(new object[] { result, " Node ", i, ": ", this.Nodes[i].Query, ", children: ", childText, ", type: ", this.Nodes[i].SubstituteType, ", flags: ", flags, "\n" });
			}
			return result;
		}
		
		private   AddressMatcher2.QueryNode GetNode(AddressMatcher2.QueryNode node) {return this.Nodes[node.NodeIndex];}
		private   bool IsSpanMatched(AddressMatcher2.MatchState2 state) {return this.Nodes[state.NodeIndex3].IsMatched;}
		/// <summary>
		/// A segment qualifies only when its node has the Word bit and lacks the Delimiter bit.
		/// </summary>
		private   bool IsEligibleSegment(AddressMatcher2.MatchResult2 result) {return ((this.Nodes[result.Position.NodeIndex3].SubstituteType & AddressMatcher2.SubstituteKind.Word) > 0) && ((this.Nodes[result.Position.NodeIndex3].SubstituteType & AddressMatcher2.SubstituteKind.Delimiter) == 0);}
	}
}
