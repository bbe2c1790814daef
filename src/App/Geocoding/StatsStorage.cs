using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Serialization;

namespace App.Geocoding
{
    /// <summary>
    /// Where FileStatsStore keeps its blocks: one text per StatsPageKey, a line per five-minute slot
    /// ("index,StatBlock JSON"). UpdateBlock changes the live copy; FlushBlock persists it.
    /// </summary>
    internal abstract class StatsStorage : ServerCollection
    {
        /// <summary>
        /// The live copy of the block if there is one, else the stored one; null when absent.
        /// </summary>
        public abstract string GetBlock(StatsPageKey block);

        public abstract void UpdateBlock(StatsPageKey block, string content);

        public abstract void FlushBlock(StatsPageKey block);

        /// <summary>
        /// Persists the live copy of the block, then reads the stored one.
        /// </summary>
        public abstract string ReadBlockContent(StatsPageKey block);

        public abstract void StoreCollation(StatsPageKey block, string content);

        public abstract void RemoveBlock(List<StatsPageKey> blocks);

        /// <summary>
        /// The block of every server holding it, merged slot by slot; null when none holds it.
        /// </summary>
        public virtual string ReadBlockContentForDate(StatsPageKey block)
        {
            var slots = new SortedDictionary<int, StatBlock>();
            foreach (var server in GetServersPath(block).Keys)
            {
                var key = new StatsPageKey(block.Time, block.Collation) { Server = server == ThisServer ? null : server };
                var content = ReadBlockContent(key);
                if (string.IsNullOrEmpty(content))
                {
                    continue;
                }
                foreach (var line in content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var comma = line.IndexOf(',');
                    int index;
                    if (comma < 0 || !int.TryParse(line.Substring(0, comma), out index))
                    {
                        continue;
                    }
                    StatBlock existing;
                    slots.TryGetValue(index, out existing);
                    slots[index] = StatBlock.Merge(existing, JSONFormatter.Deserialize<StatBlock>(line.Substring(comma + 1)));
                }
            }
            if (slots.Count == 0)
            {
                return null;
            }
            var sb = new StringBuilder();
            foreach (var slot in slots)
            {
                sb.Append(slot.Key).Append(',').Append(slot.Value).Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
