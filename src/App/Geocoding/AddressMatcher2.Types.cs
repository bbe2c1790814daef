/*
 * Small holder classes nested in AddressMatcher2, each with public fields that the caller fills
 * before passing one instance method as a predicate, factory or action, plus two flag enums.
 * ContainsSegment shows the pattern: it fills an EqualityFilter and hands its Matches method to
 * ArrayUtils.Any. PathNodeProcessor and SpanBuilder start from a MatchState2 template and give it
 * a node's index.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;

namespace App.Geocoding
{
	internal partial class AddressMatcher2
	{
		private sealed partial class ExcludedIndexHolder
		{
			/// <summary>
			/// Must be assigned before ContainsNode runs; a node is treated as excluded when its
			/// NodeIndex is in this set.
			/// </summary>
			public Set<int> ExcludedIndices;

			internal bool ContainsNode(QueryNode node)
			{
				return ExcludedIndices.Contains(node.NodeIndex);
			}
		}

		private sealed class NamePrefixFilter
		{
			public string Prefix;
			public List<AddressCandidate> Segments;

			internal bool DoesNotStartWithPrefix(AddressCandidate candidate)
			{
				// Cuts the slice of Prefix at the candidate's own position and tests whether the
				// candidate text begins with it, case-sensitively. With Prefix "MAIN ST", Start 5
				// and Length 2, the slice is "ST", so a candidate with text "STREET" returns
				// false. Substring throws if Start plus Length runs past Prefix.
				return !candidate.Text.StartsWith(Prefix.Substring(candidate.Start, candidate.Length), StringComparison.Ordinal);
			}

			internal bool ContainsSegment(AddressCandidate target)
			{
				EqualityFilter filter = new EqualityFilter();
				filter.Target = target;
				return ArrayUtils.Any<AddressCandidate>(Segments, new Predicate<AddressCandidate>(filter.Matches));
			}
		}

		private sealed class EqualityFilter
		{
			public AddressCandidate Target;

			internal bool Matches(AddressCandidate candidate)
			{
				return candidate.Equals(Target);
			}
		}

		private sealed class SegmentIdFilter
		{
			public AddressCandidate Segment;

			internal bool MatchesSegment(AutocompleteQuery.PrimaryQuery2 query)
			{
				// Matches on position alone: a query is tied to the segment when its Offset equals
				// the segment's Start.
				return query.Offset == Segment.Start;
			}
		}

		private sealed class SplitContext
		{
			public SubstituteKind SubstituteKind;
			public MatchContext Context;

			internal QueryNode CreateNode(string text)
			{
				return new QueryNode(text)
				{
					SubstituteType = SubstituteKind,
					Profile = Context.Profile,
					LevelMask = Context.LevelMask
				};
			}
		}

		private sealed class PathNodeProcessor
		{
			public MatchState2 NodeTemplate;
			public MatchContext Context;
			public AddressMatcher2 Network;
			public Predicate<MatchResult2> NodeFilter;

			internal MatchState2 CreateNodeRecord(QueryNode node)
			{
				MatchState2 state = NodeTemplate;
				state.NodeIndex3 = node.NodeIndex;
				state.Offset = 0;
				// Runs after the node index is set and the offset is zeroed, so UpdateFlags sees
				// the new position.
				Network.UpdateFlags(ref state);
				return state;
			}

			internal bool MatchesTemplate(MatchResult2 result)
			{
				// Compares the context's profile with the profile of the node that the result's
				// position points to.
				return Network.ProfilesCompatible(Context.Profile, Network.Nodes[result.Position.NodeIndex3].Profile);
			}
		}

		private sealed class NodeStep
		{
			public QueryNode ExcludedNode;

			internal bool IsNotSame(QueryNode node)
			{
				// Uses reference identity, so a different node with the same contents still
				// passes.
				return !object.ReferenceEquals(node, ExcludedNode);
			}
		}

		private sealed class SpanBuilder
		{
			public MatchState2 Template;

			internal MatchState2 CloneWithNodeIndex(QueryNode node)
			{
				MatchState2 state = Template;
				state.NodeIndex3 = node.NodeIndex;
				return state;
			}
		}

		private sealed class SubstituteApplier
		{
			public SubstituteKind ClearMask;
			public SubstituteKind kind;

			internal void Apply(QueryNode node)
			{
				node.SubstituteType |= kind;
			}

			internal void ClearSubstituteFlag(QueryNode node)
			{
				// Removes only the bits in ClearMask and keeps all other flags; Apply instead ORs
				// in the kind field.
				node.SubstituteType = node.SubstituteType & ~ClearMask;
			}
		}

		[Flags]
		internal enum MatchFlags
		{
			None = 0,
			First = 1,
			Second = 2,
			Third = 4,
			Fourth = 8,
			Exact = 16,
			DirectionalFound = 32,
			QualifierFound = 64,
			MarkOriginal = 128,
			OriginalPathReached = 256,
			StopAtOriginal = 512,
			Advanced = 1024
		}

		/// <summary>
		/// Some names share a value (Denary and DenaryAlias are both 1024), so converting a value
		/// back to a name cannot tell them apart. Combined 24 is Quaternary plus Quinary. Mask
		/// 16860 is Default 220 plus Nonary 256 plus Duodenary 16384. AllFlags is int.MaxValue with
		/// the Mask bits cleared.
		/// </summary>
		[Flags]
		internal enum SubstituteKind
		{
			None = 0,
			Primary = 1,
			Secondary = 2,
			Tertiary = 4,
			Quaternary = 8,
			Quinary = 16,
			Senary = 32,
			Septenary = 64,
			Octonary = 128,
			Nonary = 256,
			Denary = 1024,
			Undenary = 2048,
			Duodenary = 16384,
			DenaryAlias = 1024,
			Combined = 24,
			Default = 220,
			Mask = 16860,
			AllFlags = 2147466787,
			Compound = 512,
			HasSplitChars = 4096,
			Default3 = 8192,
			Word = Primary,
			Zone = Secondary,
			ExpandedAddress = Tertiary,
			Default2 = Quaternary,
			Unit = Quinary,
			NumberOrUnit = Combined,
			NamedRegionUpToIncludingNamedRegionOf = Senary,
			LazyCheck = Septenary,
			Placeholder = Septenary,
			Boundary = Septenary,
			PartData = Octonary,
			Parent = Octonary,
			/// <summary> Data nodes with empty text: postcode, number, unit and part </summary>
			RegionsUpToIncludingNamedRegion = Tertiary | Combined | Octonary,
			Exclusive = Undenary,
			Delimiter = Duodenary,
			Substitutable = Default,
			Continuation = 65536,
			Blocked = 131072,
			Substitute2 = Blocked,
			NumberedStreet = 262144,
			Ordinal = 524288,
			Restricted = 1048576,
			All = int.MaxValue
		}

		/// <summary>
		/// The argument is passed by ref, so changes the filter makes to it reach the caller.
		/// </summary>
		private delegate bool MatchFilter<T>(ref T obj);
	}
}
