using System;
using App.Geocoding;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Reverse geocoding on the local map data.
    /// </summary>
    public static class GeoCoder
    {
        /// <summary>
        /// The address nearest location; null when the engine finds none.
        /// </summary>
        public static Address ReverseGeoCode(LatLon location)
        {
            GeoCodeFull full = ReverseGeoCodeFull(location);
            return full == null ? null : full.Address;
        }

        public static GeoCodeFull ReverseGeoCodeFull(LatLon location)
        {
            return ReverseGeoCodeFull(new ReverseGeoCodeArgs(location));
        }

        /// <summary>
        /// The address and street nearest args.Location; null when the engine finds none.
        /// </summary>
        public static GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args)
        {
            var request = new GBMarshalHelper.ReverseGeocodeInteropArgs { location = args.Location, mode = (int)args.Mode, heading = args.Heading };
            var address = new GBMarshalHelper.gb_address();
            var entry = new GBMarshalHelper.GeoEntryInfo();
            try
            {
                if (NativeMethods.ReverseGeocodeWithArgs(ref address, ref entry, ref request) == 0)
                    return null;
                return new GeoCodeFull(ToAddress(address), NearestLink(entry.street, StringUtil.PtrToString(address.street), entry.location), entry.location);
            }
            finally
            {
                NativeMethods.FreeAddress(ref address);
            }
        }

        public static GeoCodeFull[] BulkReverseGeoCodeFull(ReverseGeoCodeArgs[] args)
        {
            return Array.ConvertAll(args, ReverseGeoCodeFull);
        }

        private static Address ToAddress(GBMarshalHelper.gb_address native)
        {
            string region = StringUtil.PtrToString(native.region);
            return new Address
            {
                Country = (Country)native.country,
                Number = native.number == 0 ? null : native.number.ToString(),
                City = StringUtil.PtrToString(native.city),
                PostalCode = StringUtil.PtrToString(native.postcode),
                Regions = region == null ? new string[0] : new[] { region },
                SubRegions = native.subregion_count > 0
                    ? GBMarshalHelper.gb_address.ExtractConsecutiveNativeStrings((uint)native.subregion_count, native.subregions)
                    : new string[0],
                ExtendedNameInfo = native.street == IntPtr.Zero ? new Address.NameInfo[0] : new[] { new Address.NameInfo(StringUtil.PtrToString(native.street)) }
            };
        }

        /// <summary>
        /// The link of the street at feature that passes nearest to location.
        /// </summary>
        private static StreetLink NearestLink(FeatureInfo feature, string name, LatLon location)
        {
            StreetLink nearest = null;
            double best = double.MaxValue;
            foreach (StreetLink link in Street.LinksOf(feature, name))
            {
                foreach (LatLon point in link.Points)
                {
                    double distance = point.DistanceTo(location, DistanceUnit.METERS);
                    if (distance < best)
                    {
                        best = distance;
                        nearest = link;
                    }
                }
            }
            return nearest;
        }
    }
}
