using System.Collections.Generic;
using App.Geocoding;

namespace Zennetia.GeoBase.Repositories
{
    /// <summary>
    /// An index on a column of a custom table, with the replacements that normalize its keys.
    /// </summary>
    public class CustomIndex
    {
        private readonly List<RegexReplacer> normalizers = new List<RegexReplacer>();

        public string Name { get; set; }
        public string TableName { get; set; }
        public string Type { get; set; }
        public string Column { get; set; }

        internal void AddCustomNormalizer(RegexReplacer normalizer)
        {
            normalizers.Add(normalizer);
        }
    }
}
