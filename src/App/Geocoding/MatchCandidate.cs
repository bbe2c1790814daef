using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;

namespace App.Geocoding
{
    /// <summary>
    /// The region names a match may still consume, as a tree of route points: each path from a root
    /// point holds the prefix names (regions) and then the suffix names of one place, and shared
    /// leading names share points.
    /// </summary>
    internal class MatchCandidate
    {
        /// <summary>One name on a path, with the names that may follow it.</summary>
        internal class RoutePoint
        {
            public string Text;

            /// <summary>The text the query is matched against (lower case).</summary>
            public string Pattern;

            /// <summary>Most matches of the pattern to take.</summary>
            public int Threshold = Tariff.DefaultThreshold;

            /// <summary>Fake zips whose paths run through the point.</summary>
            public Set<uint> Region = new Set<uint>();

            public List<RoutePoint> Children = new List<RoutePoint>();
        }

        internal class Token
        {
            public string Text;
        }

        public readonly int PrefixLength;
        public readonly int SuffixLength;
        public readonly Country Country;

        /// <summary>Region level of the first prefix name.</summary>
        public readonly int LevelOffset;

        /// <summary>The root points.</summary>
        public List<RoutePoint> Points = new List<RoutePoint>();

        public MatchCandidate(int prefixLength, int suffixLength, Country country, int levelOffset)
        {
            PrefixLength = prefixLength;
            SuffixLength = suffixLength;
            Country = country;
            LevelOffset = levelOffset;
        }

        public void SetTokens(string[] prefix, string[] suffix)
        {
            AddPath(prefix, suffix, 0u);
        }

        /// <summary>
        /// Adds the path of the names of fake zip zip: prefix names first, then suffix names.
        /// </summary>
        public void AddPath(string[] prefix, string[] suffix, uint zip)
        {
            List<RoutePoint> level = Points;
            List<string> names = new List<string>(prefix);
            names.AddRange(suffix);
            foreach (string name in names)
            {
                string text = name ?? string.Empty;
                RoutePoint point = level.Find(p => p.Text == text);
                if (point == null)
                {
                    point = new RoutePoint { Text = text };
                    level.Add(point);
                }
                point.Region.Add(zip);
                level = point.Children;
            }
        }

        /// <summary>
        /// Makes the points ready for matching: gives each its normalized pattern.
        /// </summary>
        public void Prepare()
        {
            Prepare(Points);
        }

        private static void Prepare(List<RoutePoint> points)
        {
            foreach (RoutePoint point in points)
            {
                point.Pattern = AutocompleteGeocoder.NormalizeQueryString(point.Text, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
                Prepare(point.Children);
            }
        }
    }
}
