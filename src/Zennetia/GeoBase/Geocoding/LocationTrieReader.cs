using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// Reads a location trie (.lidx, little endian). Header: uint flags, uint root node offset,
    /// uint leaf table offset, uint leaf count. A trie node: label (byte length + UTF-8), ushort
    /// edge count, ushort location count, then the edges (child offset, token kind, mask, text,
    /// low and high corner, ports) and the locations (leaf index, token kind, weighted). A leaf is
    /// (uint port index, uint next index). A location tree node: ushort count of entries (uint
    /// id, byte kind: 1 = candidate, 2 = has range; uint port; corners when ranged).
    /// </summary>
    internal class LocationTrieReader
    {
        private const int HeaderSize = 16;
        private const uint HasSubtries = 1;

        private readonly BinaryReader reader;
        private readonly Stream stream;
        private readonly Dictionary<uint, TrieNode> cache = new Dictionary<uint, TrieNode>();
        private readonly uint headerFlags;
        private readonly uint leafTableOffset;
        private readonly uint leafCount;

        public TrieState Flags;
        public uint RootNodeOffset;

        public LocationTrieReader(Stream stream)
        {
            this.stream = stream;
            this.reader = new BinaryReader(stream, Encoding.UTF8);
            if (stream != null && stream.Length >= HeaderSize)
            {
                stream.Position = 0;
                this.headerFlags = this.reader.ReadUInt32();
                this.RootNodeOffset = this.reader.ReadUInt32();
                this.leafTableOffset = this.reader.ReadUInt32();
                this.leafCount = this.reader.ReadUInt32();
                this.Flags.IndexLoaded = true;
            }
        }

        public long StreamPosition
        {
            get { return this.stream.Position; }
        }

        /// <summary>Ports lead into subtries; without them only a required port can start one.</summary>
        public bool TrieCouldHaveSubtrie(bool mustHavePort)
        {
            return mustHavePort || (this.headerFlags & HasSubtries) != 0;
        }

        /// <summary>
        /// Reads the node at offset. Without includeAll, weighted locations are left out; cached
        /// nodes are full reads and are filtered the same way.
        /// </summary>
        public TrieNode ReadTrieNode(uint offset, bool includeAll, bool includeLocations, bool useCache)
        {
            TrieNode node;
            if (!useCache || !this.cache.TryGetValue(offset, out node))
            {
                node = this.ReadNode(offset);
                if (useCache)
                {
                    this.cache[offset] = node;
                }
            }
            if (includeAll && includeLocations)
            {
                return node;
            }
            TrieNode result = new TrieNode { Text = node.Text, Edges = node.Edges };
            if (includeLocations)
            {
                result.Locations = node.Locations.FindAll(location => !location.IsWeighted);
            }
            return result;
        }

        private TrieNode ReadNode(uint offset)
        {
            TrieNode node = new TrieNode();
            if (!this.Flags.IndexLoaded || offset < HeaderSize || offset >= this.stream.Length)
            {
                return node;
            }
            this.stream.Position = offset;
            node.Text = this.ReadText();
            int edges = this.reader.ReadUInt16();
            int locations = this.reader.ReadUInt16();
            for (int i = 0; i < edges; i++)
            {
                TrieEdge edge = new TrieEdge();
                edge.NodeIndex = this.reader.ReadUInt32();
                edge.Token = (TokenKind)this.reader.ReadByte();
                edge.Mask = (TrieMask)this.reader.ReadUInt32();
                edge.Text = this.ReadText();
                edge.Low = this.ReadLatLon();
                edge.High = this.ReadLatLon();
                edge.Ports = new uint[this.reader.ReadByte()];
                for (int p = 0; p < edge.Ports.Length; p++)
                {
                    edge.Ports[p] = this.reader.ReadUInt32();
                }
                node.Edges.Add(edge);
            }
            for (int i = 0; i < locations; i++)
            {
                TrieLocation location = new TrieLocation();
                location.Leaf.GlobalIndex = this.reader.ReadUInt32();
                location.Leaf.Kind = (TokenKind)this.reader.ReadByte();
                location.IsWeighted = this.reader.ReadByte() != 0;
                node.Locations.Add(location);
            }
            return node;
        }

        /// <summary>A leaf without a port gives PortIndex 0, and so does any leaf when a port is required but missing.</summary>
        public TrieLeaf ReadTrieLeaf(uint globalIndex, bool mustHavePort)
        {
            TrieLeaf leaf = new TrieLeaf();
            if (!this.Flags.IndexLoaded || globalIndex >= this.leafCount)
            {
                return leaf;
            }
            this.stream.Position = this.leafTableOffset + globalIndex * 8L;
            leaf.PortIndex = this.reader.ReadUInt32();
            leaf.NextIndex = this.reader.ReadUInt32();
            return leaf;
        }

        /// <summary>
        /// Reads the entries of a location tree node. Each candidate goes to evaluate(id, false);
        /// when it returns false the read stops, leaving the stream just after that candidate.
        /// </summary>
        public List<TreeNodeEntry> ReadLocationTreeNode(uint offset, Func<uint, bool, bool> evaluate)
        {
            List<TreeNodeEntry> children = new List<TreeNodeEntry>();
            if (!this.Flags.IndexLoaded || offset < HeaderSize || offset >= this.stream.Length)
            {
                return children;
            }
            this.stream.Position = offset;
            int count = this.reader.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                TreeNodeEntry entry = new TreeNodeEntry();
                entry.ChildIndex = this.reader.ReadUInt32();
                byte kind = this.reader.ReadByte();
                entry.Port = this.reader.ReadUInt32();
                entry.HasRange = (kind & 2) != 0;
                if (entry.HasRange)
                {
                    entry.Low = this.ReadLatLon();
                    entry.High = this.ReadLatLon();
                }
                if ((kind & 1) == 0)
                {
                    children.Add(entry);
                    continue;
                }
                long resume = this.stream.Position;
                if (!evaluate(entry.ChildIndex, false))
                {
                    break;
                }
                this.stream.Position = resume;
            }
            return children;
        }

        private string ReadText()
        {
            return Encoding.UTF8.GetString(this.reader.ReadBytes(this.reader.ReadByte()));
        }

        private LatLon ReadLatLon()
        {
            LatLon point = new LatLon();
            point.x = this.reader.ReadInt32();
            point.y = this.reader.ReadInt32();
            return point;
        }

        public struct TrieState
        {
            public bool IndexLoaded;
        }

        public enum TokenKind : byte
        {
            None,
            Word,
            Number,
            Separator,
            Region,
            Postcode
        }

        [Flags]
        public enum TrieFlags
        {
            None = 0,
            Local = 1,
            Nearby = 2
        }

        [Flags]
        public enum TrieMask : uint
        {
            None = 0,
            All = uint.MaxValue
        }

        public class TrieMatch
        {
            public uint NodeIndex;
            public string Text = string.Empty;
            public TokenKind Token;
            public uint[] Ports = new uint[0];
            public LatLon Low;
            public LatLon High;
        }

        public class TrieEdge : TrieMatch
        {
            public TrieMask Mask = TrieMask.All;
        }

        public class TrieNode
        {
            public string Text = string.Empty;
            public List<TrieEdge> Edges = new List<TrieEdge>();
            public List<TrieLocation> Locations = new List<TrieLocation>();
        }

        public struct TrieLeafRef
        {
            public uint GlobalIndex;
            public TokenKind Kind;
        }

        public class TrieLocation
        {
            public TrieLeafRef Leaf;
            public bool IsWeighted;
        }

        public struct TrieLeaf
        {
            public uint PortIndex;
            public uint NextIndex;
        }

        public struct TreeNodeEntry
        {
            public uint ChildIndex;
            public uint Port;
            public bool HasRange;
            public LatLon Low;
            public LatLon High;
        }
    }
}
