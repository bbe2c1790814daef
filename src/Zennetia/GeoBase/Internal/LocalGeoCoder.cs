namespace Zennetia.GeoBase.Internal
{
    using System.Collections.Generic;
    using Zennetia.GeoBase.Repositories;

    /// <summary>
    /// The geocoding helpers of the local repository.
    /// </summary>
    internal static class LocalGeoCoder
    {
        /// <summary>
        /// Lets the country geocoder split the address into its parsings and their native queries.
        /// </summary>
        internal static void SplitAddress(IGeoCoder coder, string address, ref gb_geocode_addr[] addrs, ref StreetAddressMatch[] matches)
        {
            StreetAddressMatch[] split;
            addrs = coder.SplitAddress(address, out split) ?? new gb_geocode_addr[0];
            matches = split ?? new StreetAddressMatch[0];
        }

        /// <summary>
        /// The data files with cities of each country in the current repository, ending with -1.
        /// </summary>
        internal static class CityListCache
        {
            private static readonly Dictionary<Country, int[]> cache = new Dictionary<Country, int[]>();

            internal static int[] GetValidCityListForCountry(Country country)
            {
                lock (cache)
                {
                    int[] files;
                    if (!cache.TryGetValue(country, out files))
                    {
                        var list = new List<int>();
                        foreach (var index in ((LocalRepository)Repository.CurrentThreadRepository).GetCountryIndexes(country))
                        {
                            if (!list.Contains((int)index.dataFile))
                                list.Add((int)index.dataFile);
                        }
                        list.Add(GeoCoderIntDesktop.EndOfSearchArray);
                        cache[country] = files = list.ToArray();
                    }
                    return files;
                }
            }

            /// <summary>The files for cities of the region; a region does not narrow the country's files.</summary>
            internal static int[] GetValidCityListForCountry(Country country, string region)
            {
                return GetValidCityListForCountry(country);
            }
        }
    }
}
