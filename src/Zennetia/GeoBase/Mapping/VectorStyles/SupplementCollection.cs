using System.Collections.Generic;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    /// <summary>
    /// The versions of one supplement, by the name of the style each variant was made for.
    /// </summary>
    internal class SupplementCollection
    {
        private readonly Dictionary<string, List<Supplement>> byStyle = new Dictionary<string, List<Supplement>>();
        private Dictionary<string, VectorStyleVersion[]> cachedVersions;

        public void AddMapboxVersions(List<Supplement> supplements)
        {
            foreach (Supplement supplement in supplements)
            {
                List<Supplement> versions;
                if (!byStyle.TryGetValue(supplement.StyleName, out versions))
                    byStyle[supplement.StyleName] = versions = new List<Supplement>();
                versions.Add(supplement);
            }
            cachedVersions = null;
        }

        /// <summary>
        /// The sorted versions available, by style name; built on first use.
        /// </summary>
        public Dictionary<string, VectorStyleVersion[]> CachedVersions
        {
            get
            {
                if (cachedVersions == null)
                {
                    var versionsByStyle = new Dictionary<string, VectorStyleVersion[]>();
                    foreach (KeyValuePair<string, List<Supplement>> style in byStyle)
                    {
                        VectorStyleVersion[] versions = style.Value.ConvertAll(s => s.Version).ToArray();
                        System.Array.Sort(versions);
                        versionsByStyle[style.Key] = versions;
                    }
                    cachedVersions = versionsByStyle;
                }
                return cachedVersions;
            }
        }

        /// <summary>
        /// The newest version made for the style that meets mapMin (same major version, not older).
        /// </summary>
        public bool TryGetSupplementVersion(string style, VectorStyleVersion mapMin, out Supplement supplement)
        {
            supplement = null;
            List<Supplement> versions;
            if (style == null || !byStyle.TryGetValue(style, out versions))
                return false;
            foreach (Supplement candidate in versions)
            {
                if (candidate.Version.Meets(mapMin) && (supplement == null || candidate.Version.CompareTo(supplement.Version) > 0))
                    supplement = candidate;
            }
            return supplement != null;
        }
    }
}
