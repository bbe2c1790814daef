using System.Collections.Generic;
using System.IO;
using System.Text;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;

namespace App.Geocoding
{
    /// <summary>
    /// Reader of a region code table (ddgc_regions_&lt;CC&gt;.lreg), made of 64-byte records. Record 0 is
    /// the header: int32 entry count, int32 level count. Record id + 1 is entry id: uint32 parent id
    /// (NoParent for a top region), int32 level, uint32 priority, int32 rank, int32 weight, int32
    /// min x, min y, max x, max y (bounds), int32 offset and byte length of the UTF-8 text, int32
    /// offset and count of the uint32 ids of the entries grouped with it. All little-endian.
    /// </summary>
    internal class CodeTable
    {
        internal const int RecordSize = 64;
        internal const uint NoParent = uint.MaxValue;

        private readonly BinaryReader reader;
        private readonly int entryCount;
        private readonly int levelCount;
        private readonly Dictionary<uint, Entry> entries = new Dictionary<uint, Entry>();
        private readonly Dictionary<uint, string[]> tokens = new Dictionary<uint, string[]>();

        public CodeTable(Stream stream)
        {
            reader = new BinaryReader(stream, Encoding.UTF8);
            stream.Position = 0;
            entryCount = reader.ReadInt32();
            levelCount = reader.ReadInt32();
        }

        public int LevelCount
        {
            get { return levelCount; }
        }

        /// <summary>Reads entry id; entries are cached once read.</summary>
        public Entry GetEntry(uint id)
        {
            lock (entries)
            {
                Entry entry;
                if (!entries.TryGetValue(id, out entry))
                {
                    entry = ReadEntry(id);
                    entries[id] = entry;
                }
                return entry;
            }
        }

        /// <summary>The entry a trie row's region code names.</summary>
        public Entry Resolve(uint key)
        {
            return GetEntry(key);
        }

        /// <summary>
        /// Like Resolve, but an entry that groups no other entries is returned as a group of itself,
        /// so every id of the result names a region.
        /// </summary>
        public Entry ResolveAny(uint key)
        {
            Entry entry = GetEntry(key);
            if (entry.Ids.Length > 0)
            {
                return entry;
            }
            Entry single = (Entry)entry.MemberwiseCopy();
            single.Ids = new uint[] { entry.Id };
            return single;
        }

        /// <summary>Two entries are the same zone when they are one entry or one groups the other.</summary>
        public bool AreSame(Entry first, Entry second)
        {
            return first.Id == second.Id
                || System.Array.IndexOf(first.Ids, second.Id) >= 0
                || System.Array.IndexOf(second.Ids, first.Id) >= 0;
        }

        /// <summary>The texts of the entry parentId and its parents, nearest parent first.</summary>
        public string[] GetTokens(uint parentId)
        {
            lock (tokens)
            {
                string[] result;
                if (tokens.TryGetValue(parentId, out result))
                {
                    return result;
                }
                List<string> list = new List<string>();
                // The walk is bounded by the entry count, so a cycle in the parent ids cannot hang it.
                for (uint id = parentId; id != NoParent && id < entryCount && list.Count <= entryCount; id = GetEntry(id).ParentId)
                {
                    list.Add(GetEntry(id).Text);
                }
                result = list.ToArray();
                tokens[parentId] = result;
                return result;
            }
        }

        private Entry ReadEntry(uint id)
        {
            if (id >= entryCount)
            {
                throw new DataProblemException("Region code " + id + " is outside the region table of " + entryCount + " entries.");
            }
            lock (reader)
            {
                reader.BaseStream.Position = ((long)id + 1) * RecordSize;
                Entry entry = new Entry();
                entry.Id = id;
                entry.ParentId = reader.ReadUInt32();
                entry.Level = reader.ReadInt32();
                entry.Priority = reader.ReadUInt32();
                entry.Rank = reader.ReadInt32();
                entry.Weight = reader.ReadInt32();
                int minX = reader.ReadInt32(), minY = reader.ReadInt32(), maxX = reader.ReadInt32(), maxY = reader.ReadInt32();
                entry.Bounds = new BoundingBox(LatLon.FromXY(minX, minY), LatLon.FromXY(maxX, maxY));
                int textOffset = reader.ReadInt32(), textLength = reader.ReadInt32();
                int idsOffset = reader.ReadInt32(), idsCount = reader.ReadInt32();
                reader.BaseStream.Position = textOffset;
                entry.Text = Encoding.UTF8.GetString(reader.ReadBytes(textLength));
                entry.Ids = new uint[idsCount];
                reader.BaseStream.Position = idsOffset;
                for (int i = 0; i < idsCount; i++)
                {
                    entry.Ids[i] = reader.ReadUInt32();
                }
                return entry;
            }
        }

        /// <summary>One region of the table.</summary>
        internal class Entry
        {
            public uint Id;
            public uint[] Ids = new uint[0];
            public int Level;
            public uint ParentId = NoParent;
            public uint Priority;
            public int Rank;
            public string Text;
            public int Weight;
            public BoundingBox Bounds;

            internal object MemberwiseCopy()
            {
                return MemberwiseClone();
            }
        }
    }
}
