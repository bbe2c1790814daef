using System;
using System.Collections.Generic;
using App.Geocoding;

namespace Zennetia.GeoBase
{
    internal static partial class GBMarshalHelper
    {
        /// <summary>The street at the feature, read from the local map data (null when there is none).</summary>
        internal static Street QueryStreet(FeatureInfo feature)
        {
            return Street.FromFeature(feature);
        }

        /// <summary>
        /// The location of the named city (within range, when given) in the search files, or
        /// LatLon.Empty when the engine does not know it. The file list ends with -1 for the engine.
        /// </summary>
        internal static unsafe LatLon GetCityLocation(int[] searchFiles, string name, string state, Country country, BoundingBox range = null)
        {
            int[] files = new int[searchFiles.Length + 1];
            searchFiles.CopyTo(files, 0);
            files[searchFiles.Length] = -1;
            LatLon point = LatLon.Empty;
            int found;
            fixed (int* filesPtr = files)
            {
                if (range != null)
                {
                    Rectangle bounds = range.Rectangle;
                    found = NativeGeoBaseMethods.GetCityLocationWithinBounds(IntPtr.Zero, filesPtr, name, state ?? string.Empty, country, ref point, ref bounds);
                }
                else
                {
                    found = NativeGeoBaseMethods.GetCityLocation(IntPtr.Zero, filesPtr, name, state ?? string.Empty, country, ref point);
                }
            }
            return found != 0 ? point : LatLon.Empty;
        }

        /// <summary>
        /// Searches the data file for streets named searchName and keeps those with a side in one of
        /// the fake zips (all, when none are given). Streets already in found (by name) are not
        /// returned again; new ones are added to it. Stops at maxResults (TooManyResults) or on cancel.
        /// </summary>
        internal static unsafe SearchResult GetStreetsFromFakeZip(uint dataFile, bool isPrimary, uint[] fakeZipIds, int maxResults,
            CancelSource.CancellationFlag cancelFlag, string searchName, out StreetCandidate[] matches, bool allowPartial,
            string postcode, Set<string> postcodes, Dictionary<string, StreetCandidate> found)
        {
            List<StreetCandidate> list = new List<StreetCandidate>();
            matches = new StreetCandidate[0];
            Set<uint> zips = new Set<uint>(fakeZipIds ?? new uint[0]);
            gb_searchStreetParams search = new gb_searchStreetParams
            {
                name = StringUtil.ANSIStringToIntPtr(allowPartial ? searchName : searchName.TrimEnd() + " "),
                fileNo = (int)dataFile,
                country = -1,
                maxResults = maxResults
            };
            SearchResult result = SearchResult.SearchCompleted;
            try
            {
                uint count = NativeMethods.SearchStreets(ref search);
                gb_street* streets = (gb_street*)search.results;
                for (uint i = 0; i < Math.Min(count, search.numResults == 0 ? count : search.numResults) && streets != null; i++)
                {
                    if (cancelFlag != null && cancelFlag.IsCancelled)
                    {
                        result = SearchResult.SearchCancelled;
                        break;
                    }
                    Street street = QueryStreet(streets[i].feature);
                    if (street == null || zips.Count > 0 && !zips.Contains(street.LeftZip) && !zips.Contains(street.RightZip))
                        continue;
                    string key = street.Name + "@" + street.LeftZip + "/" + street.RightZip;
                    StreetCandidate candidate;
                    if (found.TryGetValue(key, out candidate))
                    {
                        candidate.AddOffset(streets[i].feature.offset, new[] { street.LeftZip, street.RightZip });
                        continue;
                    }
                    candidate = new StreetCandidate((Country)streets[i].country, new[] { street.Name }, null)
                    {
                        DataFile = dataFile,
                        IsPrimary = isPrimary,
                        SearchedPostcode = postcode
                    };
                    candidate.AddOffset(streets[i].feature.offset, new[] { street.LeftZip, street.RightZip });
                    found[key] = candidate;
                    list.Add(candidate);
                    if (list.Count >= maxResults)
                    {
                        result = SearchResult.TooManyResults;
                        break;
                    }
                }
            }
            finally
            {
                NativeMethods.FreeStreetSearch(ref search);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(search.name);
            }
            matches = list.ToArray();
            return result;
        }
    }
}
