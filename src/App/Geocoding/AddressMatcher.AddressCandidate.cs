using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;

namespace App.Geocoding
{
    internal partial class AddressMatcher
    {
        /// <summary>
        /// One step of the trie walk: where it is in the trie (TrieNodeIndex, also read as
        /// NodeIndex and NodeOffset), where it is in the query graph (State) and what it cost.
        /// </summary>
        internal class AddressCandidate
        {
            public uint TrieNodeIndex;
            public uint TriePosition;
            public ParseMode Mode;
            public AddressMatcher2.MatchState2 State;
            public AddressMatcher2.MatchState2 StartState;
            public AddressMatcher2.MatchState2 EndState;
            public AddressMatcher2.MatchState2 Cursor;
            public AddressMatcher2.MatchState2 Constraint;
            public int Position;
            public int StartPosition;
            public int Start;
            public int End;
            public int NodeId;
            public int BaseKey;
            public int KeyOffset;
            public int Cost;
            public int BaseCost;
            public int LevelCost;
            public int EntranceCost;
            public int Penalty;
            public int Score;
            public int ErrorCount;
            public int MatchedCount;
            public int ModeMatchedCount;
            public int Source;
            public string MatchedText = string.Empty;
            public ushort Flags = ushort.MaxValue;
            public ushort LevelMask = ushort.MaxValue;
            public bool IsFallback;
            public bool IsPartial;
            public bool IsPreferred;
            public bool IsReversed;
            public bool IsReverse;
            public bool IsApproximate;
            public AddressMatcher2.MatchFlags Level;
            public AddressMatcher2.LevelCounts Levels = AddressMatcher2.LevelCounts.Empty;
            public AddressMatcher2.MatchContext Context;
            public AddressMatcher2.AddressPart Part;
            public global::App.Geocoding.AddressRange Rules;
            public EditDistance2.EditDistanceResult Distance;
            public EditDistance2.EditDistanceResult EditScore;
            public List<Tariff> Tariffs;
            public LocationTrieReader.TrieMask IncludeMask = LocationTrieReader.TrieMask.All;
            public LocationTrieReader.TrieMask ExcludeMask;
            public LocationTrieReader.TrieFlags NodeFlags;
            public LocationTrieReader.TokenKind StartToken;
            public LocationTrieReader.TokenKind LastToken;
            public BoundingBox Bounds;
            public BoundingBox PrimaryBounds;
            public BoundingBox AlternateBounds;
            public RouteOptions Options;
            public object RoutingData;
            public AddressCandidate Origin;
            public PageLoader Owner;
            public SharedNodeGroup SharedGroup;

            public uint NodeIndex
            {
                get { return this.TrieNodeIndex; }
                set { this.TrieNodeIndex = value; }
            }

            public uint NodeOffset
            {
                get { return this.TrieNodeIndex; }
                set { this.TrieNodeIndex = value; }
            }

            /// <summary>The queue order: everything this path has been charged so far.</summary>
            public int Priority
            {
                get { return this.Cost + this.LevelCost + this.EntranceCost + this.Penalty; }
            }

            /// <summary>A shallow copy: lists and states are shared until replaced.</summary>
            public AddressCandidate Clone()
            {
                return (AddressCandidate)this.MemberwiseClone();
            }
        }

        /// <summary>
        /// Incoming candidates parked until every outgoing candidate holding the group has
        /// released it (see ProcessGroup and ReleaseGroup).
        /// </summary>
        internal class SharedNodeGroup
        {
            public int NodeId = -1;
            public int RefCount;
            public List<AddressCandidate> Nodes = new List<AddressCandidate>();

            public void AddAll(List<AddressCandidate> candidates)
            {
                foreach (AddressCandidate candidate in candidates)
                {
                    if (this.NodeId < 0)
                    {
                        this.NodeId = candidate.BaseKey + candidate.KeyOffset;
                    }
                    this.Nodes.Add(candidate);
                }
            }
        }
    }
}
