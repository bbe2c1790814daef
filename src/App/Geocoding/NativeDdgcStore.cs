using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Indexes;

namespace App.Geocoding
{
    /// <summary>
    /// The country index of a fully loaded country, whose regions live in the location tries
    /// (read by AutocompleteIndex) rather than in a drill-down database. It has no region tables,
    /// so region questions have empty answers; streets are found in the country's string B-tree.
    /// </summary>
    internal sealed class NativeDdgcStore : CountryIndex
    {
        private const int MaxStreetResults = 220;

        public NativeDdgcStore(uint id, Country country) : base(id, country)
        {
        }

        private string IndexName
        {
            get { return "ddgc_stringbtree_" + CountryToString.GetRawName(countryId); }
        }

        internal override RegionData[] FindRegions(int level, IRegion parent, string name, ElementKind kind, uint maxResults, bool includeLowerLevels, Func<bool> isCancelled, out SearchResult result, CancelSource.CancellationFlag cancelFlag)
        {
            CheckNotDisposed();
            result = SearchResult.SearchCompleted;
            return new RegionData[0];
        }

        internal override IRegion GetParentRegion(IRegion region)
        {
            CheckNotDisposed();
            return null;
        }

        internal override uint[] GetFakeZipIds(IRegion region)
        {
            return new uint[0];
        }

        internal override uint[] GetNeighbouringFakeZipIds(IRegion region)
        {
            return new uint[0];
        }

        internal override BoundingBox[] GetBoundingBoxes(IRegion region)
        {
            return new BoundingBox[0];
        }

        internal override List<string> GetTopLevelRegionNames()
        {
            return new List<string>();
        }

        /// <summary>Searches the streets without a region (-1) in the string B-tree for each name variant.</summary>
        internal override SearchResult SearchStreets(string streetName, int maxResults, CancelSource.CancellationFlag cancelFlag, List<StreetCandidate> candidates, List<IRegion> regions, string qualifier, bool allowPartial, string postcode, bool allowFallback)
        {
            CheckNotDisposed();
            SearchResult result = SearchResult.SearchCompleted;
            if (!StringBTreeSearcher.HasIndex(dataFile, IndexName))
                return result;
            Dictionary<string, StreetCandidate> byKey = new Dictionary<string, StreetCandidate>();
            int limit = Math.Min(maxResults, MaxStreetResults);
            foreach (NameParsing.NameToken token in NameTokenizer.Tokenize(StringUtil.Normalize(streetName), allowPartial))
            {
                ForEachNameVariant(token.Text, (key, names) =>
                {
                    if (result == SearchResult.SearchCancelled || result == SearchResult.TooManyResults)
                        return;
                    int count = candidates.Count;
                    using (StringBTreeSearcher searcher = new StringBTreeSearcher())
                    {
                        result = searcher.Search(dataFile, IndexName, token.IsPrefix ? StringSearchFlags.None : StringSearchFlags.ExactMatch, key,
                            null, limit, (StringBTreeSearchRow row, out SearchResult rowResult) =>
                            {
                                StreetCandidate candidate = new StreetCandidate(countryId, names.ToArray(), null) { DataFile = dataFile };
                                candidate.SetOffset(row.Offset);
                                AddCandidate(allowPartial, candidates, true, byKey, ref count, postcode, row.Offset, candidate.FakeZips, candidate);
                                rowResult = cancelFlag.IsCancelled ? SearchResult.SearchCancelled : SearchResult.Searching;
                                return count;
                            }, null);
                    }
                });
            }
            FinishStreetSearch(regions, candidates, streetName, postcode);
            return result;
        }

        internal override SearchResult SearchFakeZip(string streetName, List<StreetCandidate> candidates, CancelSource.CancellationFlag cancelFlag, string postcode)
        {
            return SearchStreets(streetName, MaxStreetResults, cancelFlag, candidates, new List<IRegion>(), string.Empty, true, postcode, false);
        }
    }
}
