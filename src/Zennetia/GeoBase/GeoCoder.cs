using System;
using System.Collections.Generic;
using App.Geocoding;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Forward and reverse geocoding on the local map data.
    /// </summary>
    public static class GeoCoder
    {
        internal static GeocodeAddress[] GeoCode(OneLineGeoCodeArgs args, CancelSource.CancellationFlag cancelToken)
        {
            return GeoCode(args, args.OneLineAddress, cancelToken);
        }

        internal static GeocodeAddress[] GeoCode(StructuredGeoCodeArgs args, CancelSource.CancellationFlag cancelToken)
        {
            return GeoCode(args, string.Join(", ", args.ComponentsForLogging), cancelToken);
        }

        internal static GeocodeAddress[] GeoCode(ExtendedStructuredGeoCodeArgs args, CancelSource.CancellationFlag cancelToken)
        {
            return GeoCode(args, string.Join(", ", args.ComponentsForLogging), cancelToken);
        }

        /// <summary>
        /// Searches the query text in args.Country with the autocomplete geocoder, best match first. Nothing
        /// is searched when args turn the internal geocoder off; a cancelled token gives no results.
        /// </summary>
        private static GeocodeAddress[] GeoCode(GeoCodeArgs args, string query, CancelSource.CancellationFlag cancelToken)
        {
            var results = new List<GeocodeAddress>();
            if (!args.UseInternalGeocoder || string.IsNullOrEmpty(query))
                return results.ToArray();
            var search = new AutocompleteGeocoderArgs(query, args.Country, LatLon.Empty, TimeSpan.Zero);
            if (args.MaxResults > 0)
                search.ResultsLimit = args.MaxResults;
            AutocompleteGeocoderResult found = AutocompleteGeocoder.Geocode(search);
            if (cancelToken != null && cancelToken.IsCancelled)
                return results.ToArray();
            foreach (AutocompleteGeocoderSuggestion suggestion in found.Suggestions)
            {
                var data = (StructuredAddressData)suggestion.Address;
                string[] regions = data.Regions ?? new string[0];
                results.Add(new GeocodeAddress
                {
                    Country = suggestion.Country,
                    Number = suggestion.StreetNumber,
                    Street = data.StreetNames != null && data.StreetNames.Length > 0 ? data.StreetNames[0] : null,
                    City = data.City,
                    Region = regions.Length > (string.IsNullOrEmpty(data.City) ? 0 : 1) ? regions[regions.Length - 1] : null,
                    Subregions = data.Subregions,
                    PostalCode = data.PostCode,
                    Location = suggestion.Location,
                    Intersection = suggestion.Intersection,
                    HasBoundingBox = suggestion.BoundingBox != null,
                    BoundingBox = suggestion.BoundingBox,
                    Confidence = suggestion.Confidence
                });
            }
            return results.ToArray();
        }

        /// <summary>
        /// The address at each location (null where none of country is found), in the order given.
        /// </summary>
        public static GeocodeAddress[] GeocodeBatch(LatLon[] locations, Country country)
        {
            return Array.ConvertAll(locations, location =>
            {
                GeoCodeFull full = ReverseGeoCodeFull(location);
                if (full == null || full.Address.Country != country)
                    return null;
                Address address = full.Address;
                return new GeocodeAddress
                {
                    Country = address.Country,
                    Number = address.Number,
                    Street = address.Names.Length > 0 ? address.Names[0] : null,
                    City = address.City,
                    Region = address.Region,
                    Subregions = address.SubRegions,
                    PostalCode = address.PostalCode,
                    Location = location,
                    Intersection = full.Intersection
                };
            });
        }

        /// <summary>
        /// The street link nearest args.Location, as a logical link in the address's country; null when
        /// the engine finds none.
        /// </summary>
        public static LogicalStreetLink ReverseGeoCodeToLink(ReverseGeoCodeArgs args)
        {
            GeoCodeFull full = ReverseGeoCodeFull(args);
            if (full == null || full.StreetLink == null)
                return null;
            return new LogicalStreetLink(new[] { full.StreetLink }) { Country = full.Address.Country };
        }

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
                Number = native.number,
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
