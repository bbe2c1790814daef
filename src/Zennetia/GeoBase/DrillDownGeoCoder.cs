using System;
using System.Collections.Generic;
using App.Geocoding;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// The region drill-down geocoder. Levels count from the top region level (0) down; subregion
    /// levels follow the region levels. Searches run below the region set by SetRegion.
    /// </summary>
    internal class DrillDownGeoCoder : IRegionSearcher, IDisposable
    {
        /// <summary>
        /// The characters that separate the words of a name.
        /// </summary>
        internal static readonly char[] SplitChars = { ' ', '\t', '-', '.', '/' };

        private const uint MaxResults = 100;
        private readonly CountryIndex index;
        private IRegion parent;

        public DrillDownGeoCoder(Country country)
        {
            LocalRepository repository = Repository.CurrentThreadRepository as LocalRepository;
            CountryIndex[] indexes = repository == null ? new CountryIndex[0] : repository.GetCountryIndexes(country);
            if (indexes.Length == 0)
                throw new Exceptions.DataProblemException("No drill-down data for " + CountryToString.ToString(country));
            index = indexes[0];
        }

        public int NumRegionLevels
        {
            get { return index.NumRegionLevels; }
        }

        public int NumSubregionLevels
        {
            get { return index.NumSubregionLevels; }
        }

        public void Reset()
        {
            parent = null;
        }

        public void SetRegion(RegionData region)
        {
            parent = region == null ? null : region.Region;
        }

        public RegionSearchResult GetRegions(int level)
        {
            return Search(level, null, ElementKind.Extended, MaxResults);
        }

        /// <summary>The regions at the level whose names start with searchstring.</summary>
        public RegionSearchResult GetRegions(int level, string searchstring)
        {
            return Search(level, searchstring, ElementKind.Compound, MaxResults);
        }

        /// <summary>The regions at the level named name exactly.</summary>
        public RegionSearchResult FindRegions(int level, string name)
        {
            return Search(level, name, ElementKind.Nested, MaxResults);
        }

        /// <summary>The regions named name at the relative level depth (0 cities, negative subregions) below the set region.</summary>
        public RegionData[] DrillDown(string name, int maxResults, int depth)
        {
            return Search(NumRegionLevels - 1 - depth, name, ElementKind.Nested, (uint)Math.Max(0, maxResults)).Results;
        }

        private RegionSearchResult Search(int level, string name, ElementKind kind, uint maxResults)
        {
            SearchResult status;
            RegionData[] found = index.FindRegions(NumRegionLevels - 1 - level, parent, name, kind, maxResults, false, null, out status, new CancelSource().GetFlag());
            return new RegionSearchResult(found, status);
        }

        public void Dispose()
        {
            parent = null;
        }
    }
}
