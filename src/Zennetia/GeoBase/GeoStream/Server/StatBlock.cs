/*
 * Holds named numeric counters, plus a count of how many entries have been combined into the
 * block, and converts them to and from JSON. A name must be registered through a constructor or
 * AddStat before it can be incremented. Blocks are combined either by summing (operator +) or by
 * merging, which sums the values but keeps the larger entry count.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.GeoStream.Server
{
    public class StatBlock : IJSONSerializable
    {
        public DateTime Time;

        /// <summary>
        /// Starts at 1, so a new block stands for one entry.
        /// </summary>
        public int EntryCount = 1;
        const string COUNT = "_count";
        Dictionary<string, double> _stats = new Dictionary<string, double>();

        public StatBlock() { }

        public StatBlock(StatBlock other)
        {
            Time = other.Time;
            _stats = new Dictionary<string, double>(other._stats);
            EntryCount = other.EntryCount;
        }

        public StatBlock(List<string> stats)
        {
            foreach (string s in stats)
                AddStat(s);
        }
        /// <summary>
        /// The values list must hold at least as many items as the stats list. A repeated name
        /// throws, because the dictionary's Add does not allow duplicate keys.
        /// </summary>
        public StatBlock(DateTime time, List<string> stats, List<double> values)
        {
            Time = time;
            for (int i = 0; i < stats.Count; i++)
                _stats.Add(stats[i], values[i]);
        }
        public StatBlock(List<string> stats, DateTime time) : this(stats) { Time = time; }

        /// <summary>
        /// A name that is already registered throws instead of being reset to 0.
        /// </summary>
        internal void AddStat(string name) { _stats.Add(name, 0); }

        public static StatBlock operator +(StatBlock one, StatBlock other)
        {
            // When one side is null, the other block itself is returned rather than a copy.
            if (one == null) return other;
            if (other == null) return one;

            // The result is a copy, so neither operand is changed. It holds the union of both sets
            // of names, and values for shared names are added together.
            StatBlock result = new StatBlock(one);
            result.EntryCount += other.EntryCount;

            foreach (var other_stat in other._stats)
            {
                if (result._stats.ContainsKey(other_stat.Key))
                {
                    result._stats[other_stat.Key] += other_stat.Value;
                }
                else
                {
                    result._stats.Add(other_stat.Key, other_stat.Value);
                }
            }

            return result;
        }

        internal static StatBlock Merge(StatBlock self, StatBlock other)
        {
            StatBlock result = self + other;
            if(self != null && other != null)
                result.EntryCount = Math.Max(self.EntryCount, other.EntryCount);

            return result;
        }

        public void Increment(string name) { IncrementBy(name, 1); }
        /// <summary>
        /// Fails for a name that has not been registered, because GetStatValue throws before the
        /// write.
        /// </summary>
        public void IncrementBy(string name, double increment) { _stats[name] = GetStatValue(name) + increment; }

        /// <summary>
        /// Returns the dictionary's live key view, not a snapshot.
        /// </summary>
        public ICollection<string> StatNames() { return _stats.Keys; }
        public double GetStatValue(string name)
        {
            double value;
            if (!_stats.TryGetValue(name, out value))
                throw new Exception(string.Format("{0} is not a registered statistic record", name));

            return value;
        }

        public string JSONName { get { return "__StatBlock"; } }
        public JSONObject ToJSON()
        {
            var result = new Dictionary<string, object>();
            foreach (var kvp in _stats)
                result.Add(kvp.Key, kvp.Value);

            // A statistic that is itself named "_count" would clash with this key and make Add
            // throw.
            result.Add(COUNT, EntryCount);

            return new JSONObject(result);
        }

        public void FromJSON(JSONObject source)
        {
            // Existing statistics are not cleared first. Keys found in the source overwrite or add
            // values, and the "__n" key is skipped.
            foreach (string key in source.Keys)
            {
                if (key == COUNT)
                    EntryCount = source.Get(key, 1);
                else if (key == "__n")
                    continue;
                else
                    _stats[key] = source.Get(key, 0.0);
            }
        }

        public override string ToString() { return JSONFormatter.Serialize(this); }

        internal Dictionary<string, double> CopyValues() { return new Dictionary<string, double>(_stats); }
    }
}
