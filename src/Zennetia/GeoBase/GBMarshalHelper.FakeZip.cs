namespace Zennetia.GeoBase
{
    using System;
    using System.Collections.Generic;
    using App.Geocoding;

    internal static partial class GBMarshalHelper
    {
        /// <summary>
        /// The place names of a fake zip (the area a street's side belongs to), nearest first.
        /// </summary>
        internal sealed class FakeZip
        {
            /// <summary>City and subregion names.</summary>
            public string[] Names;

            /// <summary>Names of the regions above the city (county, state ...).</summary>
            public string[] Regions;

            /// <summary>The postcode of the fake zip, or empty.</summary>
            public string Postcode;
        }

        private static readonly BoundedCache<ulong, FakeZip> fakeZips = new BoundedCache<ulong, FakeZip>(4096);

        /// <summary>
        /// The fake zip zip of the repository (data file) repositoryId, read once and then cached.
        /// </summary>
        internal static FakeZip ReadFakeZipCached(uint repositoryId, int zip)
        {
            ulong key = ((ulong)repositoryId << 32) | (uint)zip;
            FakeZip result;
            if (!fakeZips.TryGetValue(key, out result))
            {
                result = ReadFakeZip(repositoryId, zip);
                fakeZips[key] = result;
            }
            return result;
        }

        private static FakeZip ReadFakeZip(uint repositoryId, int zip)
        {
            IntPtr city = IntPtr.Zero;
            byte[] state = new byte[256];
            gb_address address = new gb_address();
            NativeMethods.SearchAddress((int)repositoryId, zip, ref city, state, ref address);
            List<string> names = new List<string>();
            if (address.subregion_count > 0 && address.subregions != IntPtr.Zero)
            {
                names.AddRange(gb_address.ExtractConsecutiveNativeStrings((uint)address.subregion_count, address.subregions));
            }
            AddName(names, city != IntPtr.Zero ? StringUtil.PtrToString(city) : null);
            AddName(names, address.city != IntPtr.Zero ? StringUtil.PtrToString(address.city) : null);
            List<string> regions = new List<string>();
            AddName(regions, address.region != IntPtr.Zero ? StringUtil.PtrToString(address.region) : null);
            int length = Array.IndexOf(state, (byte)0);
            AddName(regions, System.Text.Encoding.UTF8.GetString(state, 0, length < 0 ? state.Length : length));
            return new FakeZip
            {
                Names = names.ToArray(),
                Regions = regions.ToArray(),
                Postcode = address.postcode != IntPtr.Zero ? StringUtil.PtrToString(address.postcode) : string.Empty
            };
        }

        private static void AddName(List<string> names, string name)
        {
            if (!string.IsNullOrEmpty(name) && !names.Contains(name))
            {
                names.Add(name);
            }
        }

        /// <summary>
        /// Where the house number lies on the street at feature (First) and the point on the street
        /// line it is projected from (Second); both Empty when the street does not hold the number.
        /// </summary>
        internal static LatLonPair GetPointAlongLinkFromNumber(FeatureInfo feature, int number, out int linkIndex)
        {
            LatLon location = LatLon.Empty;
            LatLon intersection = LatLon.Empty;
            linkIndex = -1;
            NativeGeoBaseMethods.GetPointFromNum(feature, number, ref location, ref intersection, ref linkIndex);
            return new LatLonPair { First = location, Second = intersection };
        }
    }
}
