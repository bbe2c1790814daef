using System.Collections.Generic;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    internal partial class AddressMatcher
    {
        /// <summary>
        /// The search context shared by the matchers of one search: the candidate queue, visited
        /// keys, the cost ceiling and the result counters. Length (and MatchCount, the frontier cost
        /// IStreetIndexSearch reports) is the cost of the cheapest queued candidate, which the
        /// driver's cost limit is compared with; Position is the cost budget the driver allows.
        /// </summary>
        internal partial class RouteNodeComparers
        {
            public PriorityQueue<AddressCandidate> Queue;
            public List<AddressMatcher2.AddressPart> Candidates;
            public Set<int> LookupNodes;
            public Set<uint> VisitedNodes;
            public Set<ulong> Visited;
            public Set<int> NonRoutingNodes;
            public int CostHandicap;
            public int CostForLastCandidate;
            public int BaseMaxOperationCost;
            public int ResultLimit;
            public int MatchesFound;
            /// <summary>Built with no result limit: ResultLimit then tracks the worst accepted score.</summary>
            public bool Unbounded;
            private bool initialized;
            private int position = int.MaxValue;

            public RouteNodeComparers(int resultLimit)
                : this(resultLimit, AddressMatcher.ConnectTimeout)
            {
            }

            public RouteNodeComparers(int resultLimit, int maxOperationCost)
            {
                this.ResultLimit = resultLimit;
                this.Unbounded = resultLimit == 0;
                this.BaseMaxOperationCost = maxOperationCost;
            }

            /// <summary>
            /// Copies source with every query node index mapped through nodeMap; queued candidates
            /// whose node has no mapping are left out. The copy still needs Initialize.
            /// </summary>
            public RouteNodeComparers(RouteNodeComparers source, Dictionary<int, int> nodeMap)
                : this(source.ResultLimit, source.BaseMaxOperationCost)
            {
                this.Unbounded = source.Unbounded;
                this.CostHandicap = source.CostHandicap;
                this.MatchesFound = source.MatchesFound;
                this.position = source.position;
                this.Queue = new PriorityQueue<AddressCandidate>(new Transform<int, AddressCandidate, AddressCandidate>(CostComparer.Instance.Compare));
                this.LookupNodes = Map(source.LookupNodes, nodeMap);
                this.NonRoutingNodes = Map(source.NonRoutingNodes, nodeMap);
                if (source.Queue == null)
                {
                    return;
                }
                List<AddressCandidate> pending = new List<AddressCandidate>();
                while (source.Queue.Count > 0)
                {
                    pending.Add(source.Queue.Dequeue());
                }
                foreach (AddressCandidate candidate in pending)
                {
                    source.Queue.Enqueue(candidate);
                    int mapped;
                    if (nodeMap.TryGetValue(candidate.State.NodeIndex3, out mapped))
                    {
                        AddressCandidate copy = candidate.Clone();
                        copy.State.NodeIndex3 = mapped;
                        this.Queue.Enqueue(copy);
                    }
                }
            }

            private static Set<int> Map(Set<int> nodes, Dictionary<int, int> nodeMap)
            {
                Set<int> result = new Set<int>();
                if (nodes != null)
                {
                    foreach (int node in nodes)
                    {
                        int mapped;
                        if (nodeMap.TryGetValue(node, out mapped))
                        {
                            result.Add(mapped);
                        }
                    }
                }
                return result;
            }

            public bool IsInitialized
            {
                get { return this.initialized; }
            }

            /// <summary>Creates what is still missing; contents already there (from a copy) stay.</summary>
            public void Initialize()
            {
                if (this.Queue == null)
                {
                    this.Queue = new PriorityQueue<AddressCandidate>(new Transform<int, AddressCandidate, AddressCandidate>(CostComparer.Instance.Compare));
                }
                this.Candidates = this.Candidates ?? new List<AddressMatcher2.AddressPart>();
                this.LookupNodes = this.LookupNodes ?? new Set<int>();
                this.VisitedNodes = this.VisitedNodes ?? new Set<uint>();
                this.Visited = this.Visited ?? new Set<ulong>();
                this.NonRoutingNodes = this.NonRoutingNodes ?? new Set<int>();
                this.initialized = true;
            }

            public bool HasMoreResults
            {
                get { return this.Queue != null && this.Queue.Count > 0; }
            }

            /// <summary>The cost of the cheapest queued candidate; int.MaxValue when none is left.</summary>
            public int Length
            {
                get { return this.Queue != null && this.Queue.Count > 0 ? this.Queue.Peek().Priority : int.MaxValue; }
            }

            public int MatchCount
            {
                get { return this.Length; }
            }

            public int Position
            {
                get { return this.position; }
                set { this.position = value; }
            }

            /// <summary>Nothing to reset: the frontier cost is read from the queue.</summary>
            public void Refresh()
            {
            }

            internal sealed partial class CostComparer
            {
                public static readonly CostComparer Instance = new CostComparer();
            }
        }
    }
}
