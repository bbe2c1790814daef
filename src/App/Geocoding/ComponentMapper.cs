using System.Collections.Generic;

namespace App.Geocoding
{
    /// <summary>
    /// Collects the entries of the name ranges merged into it, per level.
    /// </summary>
    internal class ComponentMapper
    {
        private readonly Dictionary<int, SegmentEntry[]> entriesByLevel = new Dictionary<int, SegmentEntry[]>();

        /// <summary>The entries merged at the level (empty when none).</summary>
        public SegmentEntry[] this[int level]
        {
            get
            {
                SegmentEntry[] entries;
                return entriesByLevel.TryGetValue(level, out entries) ? entries : new SegmentEntry[0];
            }
        }

        /// <summary>
        /// The entries of both arrays (either may be null), without empty entries and repeats, in order.
        /// </summary>
        public static SegmentEntry[] MergeEntries(SegmentEntry[] added, SegmentEntry[] existing)
        {
            List<SegmentEntry> merged = new List<SegmentEntry>();
            foreach (SegmentEntry[] source in new[] { existing, added })
            {
                if (source == null)
                    continue;
                foreach (SegmentEntry entry in source)
                {
                    if (!entry.IsEmpty && !merged.Contains(entry))
                        merged.Add(entry);
                }
            }
            return merged.ToArray();
        }

        public void Merge(NameRange range, int level)
        {
            entriesByLevel[level] = MergeEntries(range.Entries, this[level]);
        }
    }
}
