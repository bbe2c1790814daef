using System.Collections.Generic;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    /// <summary>
    /// A region (city, district, postcode area ...) found by an autocomplete index, with the
    /// names of its parents and how the query matched it.
    /// </summary>
    internal class RegionHierarchy
    {
        public string Name;

        /// <summary>Text of the region's entry in the region code table.</summary>
        public string Text;

        /// <summary>Tokens of the region's parents, nearest parent first.</summary>
        public string[] Tokens = new string[0];

        /// <summary>Names of the region's parents, nearest parent first.</summary>
        public string[] ParentNames = new string[0];

        /// <summary>Region level; 0 and below are the lowest levels (towns, localities).</summary>
        public int Level;

        public int RegionId;

        public uint RepositoryId;

        public Country SearchCountry;

        public BoundingBox Bounds;

        public LatLon Location;

        public RegionMatchSet Match;

        public AutocompleteQuery.PostcodeInfo Postcode;

        /// <summary>The query text the region was searched with.</summary>
        public string QueryText;

        /// <summary>Query tokens left unmatched when the region was reached.</summary>
        public string ExhaustedTokens;

        /// <summary>Costs of the edits made to the query to reach the region.</summary>
        public List<Tariff> Tariffs = new List<Tariff>();

        /// <summary>Edit threshold given to the tariffs of the region's matches.</summary>
        public int Threshold = Tariff.DefaultThreshold;

        public int Weight;

        public int Rank;

        public int Tier;

        public int Priority;

        public int Depth;

        public int Score;

        /// <summary>Index of the source that produced the region; negative for internal sources.</summary>
        public int SourceIndex;
    }
}
