using System;
using System.Collections.Generic;

namespace App.Geocoding
{
	internal partial class AddressMatcher2
	{
		internal partial class QueryNode
		{
			/// <summary> The level bits the trie candidate's flags are masked with </summary>
			public ushort Flags
			{
				get { return LevelMask; }
			}

			/// <summary> A copy without its groups; ApplyMapping links the copies afterwards </summary>
			public QueryNode Copy
			{
				get
				{
					QueryNode copy = new QueryNode(this);
					copy.IsMatched = IsMatched;
					copy.HasPostcode = HasPostcode;
					copy.Profile = Profile;
					copy.LevelMask = LevelMask;
					return copy;
				}
			}
		}

		private sealed class SearchRequest
		{
			public SubstituteKind Kind;

			internal List<QueryNode> SelectNodes(NodeGroup group)
			{
				return group.Nodes.FindAll(node => (node.SubstituteType & Kind) != 0);
			}
		}

		private sealed class QueryMatchScope
		{
			public MatchContext context;
			public AddressMatcher2 matcher;
			public MatchState2 start;

			internal bool IsValidMatch(MatchResult2 result)
			{
				QueryNode node = matcher.Nodes[result.Position.NodeIndex3];
				return matcher.ProfilesCompatible(context.Profile, node.Profile) && (node.LevelMask & context.LevelMask) != 0;
			}

			internal MatchState2 ToState(QueryNode node)
			{
				MatchState2 state = start;
				state.NodeIndex3 = node.NodeIndex;
				state.Offset = 0;
				matcher.UpdateFlags(ref state);
				return state;
			}
		}

		private sealed class FilterState
		{
			public AddressMatcher2 Matcher;
			public bool Strict;

			/// <summary> Strict needs the whole query consumed; otherwise a word end is enough </summary>
			internal bool Accept(ref MatchState2 state)
			{
				int cost;
				if (Strict ? state.IsCaptured : state.EndsQuery)
				{
					return true;
				}
				return Matcher.FindBestMatch(ref state, out cost);
			}
		}

		private sealed class CandidateHolder
		{
			public MatchResult2 Candidate;

			internal bool IsSameMatch(MatchResult2 other)
			{
				return other.Position.NodeIndex3 == Candidate.Position.NodeIndex3 && other.Position.Offset == Candidate.Position.Offset
					&& other.Position.Position == Candidate.Position.Position;
			}
		}

		/// <summary> Cached delegates of the matcher's lambdas </summary>
		private sealed class DelegateCache
		{
			public static readonly DelegateCache Instance = new DelegateCache();
			public static MatchFilter<MatchState2> AcceptAllFilter;
			public static Predicate<QueryNode> LazyNodeFilter;
			public static Predicate<MatchResult2> IsFinalPredicate;

			internal int GetSegmentId(AddressCandidate candidate)
			{
				return candidate.Start;
			}

			internal int GetNodeIndex(QueryNode node)
			{
				return node.NodeIndex;
			}

			internal bool HasNoParent(QueryNode node)
			{
				return node.Group == null;
			}

			internal static class Predicates
			{
				internal static bool AlwaysTrue(ref MatchState2 state)
				{
					return true;
				}

				internal static string GetQueryText(QueryNode node)
				{
					return node.Query;
				}

				internal static bool HasLazyState(QueryNode node)
				{
					return node.ExtraData is LazyNodeState;
				}

				internal static void IgnoreNode(QueryNode node)
				{
				}

				internal static bool IsTerminal(MatchResult2 result)
				{
					return result.IsFinal;
				}
			}
		}
	}
}
