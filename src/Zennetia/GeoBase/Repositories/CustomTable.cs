using System.Collections.Generic;

namespace Zennetia.GeoBase.Repositories
{
    /// <summary>
    /// A custom table of a data file, as the manifest declares it, with its indices by lower-case name.
    /// </summary>
    public class CustomTable
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public CustomColumn[] Columns { get; set; }
        public Dictionary<string, CustomIndex> Indices { get; set; }
    }
}
