using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Normalization
{
    /// <summary>
    /// The substitute sets that hold one spelling.
    /// </summary>
    internal class NormalizationSet
    {
        private readonly List<NormalizationProfile.Substitute2> substitutes = new List<NormalizationProfile.Substitute2>();

        internal void Add(NormalizationProfile.Substitute2 substitute)
        {
            if (!substitutes.Contains(substitute))
            {
                substitutes.Add(substitute);
            }
        }

        /// <summary>
        /// The substitute of the first set in the language, else of the first set.
        /// </summary>
        public CultureString GetDefault(string languageCode)
        {
            var match = substitutes.Find(s => string.Equals(s.Language, languageCode, StringComparison.OrdinalIgnoreCase));
            return new CultureString((match ?? substitutes[0]).Substitute);
        }
    }
}
