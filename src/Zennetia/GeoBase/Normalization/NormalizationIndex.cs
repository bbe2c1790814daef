using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Normalization
{
    /// <summary>
    /// The substitute sets of one substitute type by spelling, ignoring case.
    /// </summary>
    internal class NormalizationIndex
    {
        private readonly Dictionary<string, NormalizationSet> sets = new Dictionary<string, NormalizationSet>(StringComparer.OrdinalIgnoreCase);

        internal void Add(string spelling, NormalizationProfile.Substitute2 substitute)
        {
            NormalizationSet set;
            if (!sets.TryGetValue(spelling, out set))
            {
                sets[spelling] = set = new NormalizationSet();
            }
            set.Add(substitute);
        }

        public bool TryGetValue(string spelling, out NormalizationSet set)
        {
            set = null;
            return spelling != null && sets.TryGetValue(spelling, out set);
        }
    }
}
