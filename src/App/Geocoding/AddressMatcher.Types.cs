/*
 * Nested helper types for AddressMatcher: enums for modes and preferences, a cloneable Candidate
 * record with child links, and small classes that each hold a few public fields plus one method.
 * The search callbacks are typed by the delegates here. Most helper methods either forward their
 * fields to the owning AddressMatcher or test QueryNode.SubstituteType flag bits. Fields such as
 * Owner, Target, Current and Queue are read directly, so callers must assign them before calling
 * the method.
 */
using System;
using System.Collections.Generic;
namespace App.Geocoding {
    internal partial class AddressMatcher {
        public enum PageIndex
        {
            None,
            Avoid,
            Prefer,
            Require
        }
        /// <summary>
        /// Several names share a value: None equals Idle, Standard equals Running, and Substitution
        /// and SubstitutionList both equal Paused. These aliases compare equal, and ToString on
        /// such a value may return either name.
        /// </summary>
        internal enum ParseMode
        {
            Idle,
            Queued,
            Running,
            Paused,
            Completed,
            Cancelled,
            Failed,
            None = Idle,
            Standard = Running,
            Substitution = Paused,
            SubstitutionList = Paused
        }
        internal partial class RouteNodeComparers : ICountedItem {
            internal sealed partial class CostComparer {
                /// <summary>
                /// Orders by Priority in ascending order. For example, priorities 3 and 5 give a
                /// negative result, so the lower priority sorts first, and equal priorities give
                /// zero.
                /// </summary>
                internal int Compare(AddressCandidate first, AddressCandidate second)
                {
                    return first.Priority.CompareTo(second.Priority);
                }
            }
        }
        internal class Candidate {
            public ushort Priority;
            public int Depth;
            public PostCodeMatchKind Link;
            public Zennetia.GeoBase.BoundingBox Bounds;
            public bool IsVisited;
            public bool IsDeadEnd;
            public List<Candidate> Children = new List<Candidate>();
            public Candidate()
            {
            }
            /// <summary>
            /// MemberwiseClone copies the fields shallowly, so Children is replaced with a new
            /// list. Adding or removing children on the clone then leaves the original's list
            /// alone, though both lists still point at the same child Candidate objects.
            /// </summary>
            public Candidate Clone()
            {
                Candidate clone = MemberwiseClone() as Candidate;
                clone.Children = new List<AddressMatcher.Candidate>(Children);
                return clone;
            }
        }
        internal class SearchResult2 {
            public bool Found;
            public int Score;
            public SearchResult2()
            {
            }
        }
        public enum PageRenderer
        {
            Primary,
            Secondary
        }
        public enum MatchLevel
        {
            Default,
            Forward,
            Reverse,
            None = Default
        }
        internal delegate void CandidateSelector(BTreeRowContext candidate, out bool shouldContinueSearching, out bool skippedLazyLoadingNodes, CandidateVerifier verificationFunc);
        internal delegate Zennetia.GeoBase.LatLon[] GeometryCandidateSelector(uint candidate, bool linkEndsOnly, out int streetFlags, out bool isRoundabout);
        internal delegate SearchResult2 CandidateVerifier(Candidate verificationDetails);

        private sealed class NamePrefixMatcher {
            public AddressCandidate Target;
            public NamePrefixMatcher()
            {
            }
            internal bool StartsWithTargetName(AddressCandidate candidate)
            {
                // Needs the target text followed by a space, with case-sensitive ordinal
                // comparison. With a target of "Main", "Main Street" matches, but "Main" itself
                // and "Mainz" do not.
                return candidate.MatchedText.StartsWith(Target.MatchedText + " ", StringComparison.Ordinal);
            }
        }
        private sealed class SubstituteFilter {
            public AddressMatcher2.QueryNode Excluded;
            public SubstituteFilter()
            {
            }
            internal bool IsEligible(AddressMatcher2.QueryNode node)
            {
                // Only that exact instance is excluded, by reference; an equal but distinct node
                // still passes. Beyond that, the node must carry the Substitutable flag bit.
                return !object.ReferenceEquals(node, Excluded) && (node.SubstituteType & AddressMatcher2.SubstituteKind.Substitutable) != 0;
            }
        }
        private sealed class CandidateEvaluator {
            public AddressCandidate Current;
            public PriorityQueue<AddressCandidate> Queue;
            public AddressMatcher Owner;
            public CandidateEvaluator()
            {
            }
            internal bool EvaluateCandidate(uint candidateId, bool skipRequeue)
            {
                // The current priority is recorded as the last candidate's cost before expansion.
                Owner.searchContext.CostForLastCandidate = Current.Priority;
                bool result;
                // When ExpandCandidate returns false, the search is marked cancelled and the
                // result is forced to true. Unless skipRequeue is set, the current candidate is
                // also put back in the queue, with the trie reader's stream position stored on it.
                // Otherwise the result is whatever ExpandCandidate reported.
                if (!Owner.ExpandCandidate(candidateId, Queue, Current, false, out result))
                {
                    Owner.cancelled = true;
                    if (!skipRequeue)
                    {
                        Current.TriePosition = (uint)Owner.trieReader.StreamPosition;
                        Queue.Enqueue(Current);
                    }
                    result = true;
                }
                return result;
            }
        }
        private sealed class ResultFactory {
            public SearchResult2 Result;
            public uint CandidateId;
            public RouteOptions Options;
            public AddressCandidate Segment;
            public AddressMatcher Owner;
            public ResultFactory()
            {
            }
            internal SearchResult2 CreateResult(Candidate verificationDetails)
            {
                // The result is kept in the Result field as well as returned, so the creator of
                // this object can read it after the delegate has run.
                Result = Owner.VerifyCandidate(verificationDetails, CandidateId, Options, Segment);
                return Result;
            }
        }
        private sealed class ReachabilityChecker {
            public AddressCandidate Node;
            public bool IsReachable;
            public AddressMatcher Owner;
            public ReachabilityChecker()
            {
            }
            internal void CheckReachability()
            {
                // IsReachable is only assigned when the node's constraint passes; otherwise it
                // keeps its earlier value, which is false for a new instance.
                if (Owner.resolver.CheckNodeConstraint(Node.Constraint))
                {
                    IsReachable = Owner.IsCandidateReachable(Node);
                }
            }
        }
        [Serializable]
        private sealed class SubstitutePredicates {
            public static Predicate<AddressMatcher2.QueryNode> RestrictionFilter;
            public static Predicate<AddressMatcher2.QueryNode> SecondaryRestrictionFilter;
            public static readonly SubstitutePredicates Instance = new SubstitutePredicates();
            public SubstitutePredicates()
            {
            }
            /// <summary>
            /// Both methods here make the same test for the Restricted flag bit.
            /// </summary>
            internal bool HasRestriction(AddressMatcher2.QueryNode node)
            {
                return (node.SubstituteType & AddressMatcher2.SubstituteKind.Restricted) != 0;
            }
            internal bool HasRestrictionFlag(AddressMatcher2.QueryNode node)
            {
                return (node.SubstituteType & AddressMatcher2.SubstituteKind.Restricted) != 0;
            }
        }
        private sealed class CostCalculator {
            public uint Threshold;
            public bool UseCache;
            public CostCalculator()
            {
            }
            internal ulong ComputeCost(uint value)
            {
                return AddressMatcher.CalculateCost(value, Threshold, UseCache);
            }
        }
        private sealed class NodeFilter {
            public int TargetNodeIndex;
            public bool IncludeSource;
            public AddressMatcher Owner;
            public NodeFilter()
            {
            }
            internal bool IsNodeAllowed(AddressMatcher2.QueryNode node)
            {
                // The non-short-circuit | evaluates both sides. A node passes the first test if
                // its index differs from TargetNodeIndex or IncludeSource is set. For example,
                // with TargetNodeIndex 4 and IncludeSource false, node 4 is rejected. If the
                // target node in resolver.Nodes is Blocked, every node is rejected.
                return (node.NodeIndex != TargetNodeIndex | IncludeSource)
                    && (node.SubstituteType & AddressMatcher2.SubstituteKind.Blocked) == 0
                    && (Owner.resolver.Nodes[TargetNodeIndex].SubstituteType & AddressMatcher2.SubstituteKind.Blocked) == 0;
            }
            internal bool IsNodeIncluded(AddressMatcher2.QueryNode node)
            {
                // Applies the same index test as IsNodeAllowed, without the Blocked checks.
                return node.NodeIndex != TargetNodeIndex | IncludeSource;
            }
        }
    }
}
