/*
 * Exposes forward and reverse geocoding as JSON-RPC methods on a JSONHandler. Forward-geocode
 * overloads parse the country text into a Country value and pack their parameters into a one-line,
 * structured or extended-structured args object. They all funnel into DoGeoCode, which records
 * usage, runs the geocode under a cancellation flag inside a timed job, and logs result counts and
 * runtime. Reverse-geocode methods call GeoCoder directly, record the result's country on the
 * inherited user field only when both are non-null, and add a runtime statistic on every return
 * path. Several overloads share one RPC name and differ only in their parameter lists.
 */
using System;
using System.Collections.Generic;
using App.Geocoding;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream.Server
{
    public class JSONGeocoder : JSONHandler
    {
        /// <summary>
        /// Used as the expected processing time for every forward-geocode method here; the
        /// reverse-geocode methods declare int.MaxValue instead.
        /// </summary>
        const int GEOCODE_PROCESSING_TIME_LIMIT = 5000;

        #region Old Methods

        /// <summary>
        /// Plain one-line forward geocode that sets only address and country, so both geocoder
        /// flags keep whatever values OneLineGeoCodeArgs starts with.
        /// </summary>
        [JsonRpcMethod("GeoCode", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
        [MaximumExpectedProcessingTime(GEOCODE_PROCESSING_TIME_LIMIT)]
        internal GeocodeAddress[] GeoCode(string address, string country, CancelSource context)
        {
            // Enum.Parse with ignoreCase true matches a Country member name in any letter case,
            // and throws on a null or unknown name before any geocoding or usage recording
            // happens.
            var answer = (Country)Enum.Parse(typeof(Country), country, true);
            return DoGeoCode(new OneLineGeoCodeArgs() { OneLineAddress = address, Country = answer }, context);
        }

        /// <summary>
        /// Same as the two-argument form, but the mode chooses which geocoders the args object may
        /// use.
        /// </summary>
        [MaximumExpectedProcessingTime(GEOCODE_PROCESSING_TIME_LIMIT)]
        [JsonRpcMethod("GeoCode", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
        internal GeocodeAddress[] GeoCode(string address, string country, ExternalGeoCodeMode mode, CancelSource context)
        {
            var answer = (Country)Enum.Parse(typeof(Country), country, true);
            var args = new OneLineGeoCodeArgs() { OneLineAddress = address, Country = answer };

            // EXTERNALONLY turns the internal geocoder off, and EXTERNALFALLBACK leaves both flags
            // at their initial values.
            switch (mode)
            {
                case ExternalGeoCodeMode.EXTERNALONLY:
                    args.UseInternalGeocoder = false;
                    break;
                case ExternalGeoCodeMode.EXTERNALFALLBACK:
                    break;
                // DEFAULT and any unlisted mode value both turn the external geocoder off, so an
                // unexpected mode gets the same behaviour as DEFAULT.
                case ExternalGeoCodeMode.DEFAULT:
                default:
                    args.UseExternalGeocoder = false;
                    break;
            }

            return DoGeoCode(args, context);
        }

        /// <summary>
        /// Caps the number of results and always disables the external geocoder, unlike the
        /// untruncated one-line overload.
        /// </summary>
        [JsonRpcMethod("GeoCodeTruncate", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
        [MaximumExpectedProcessingTime(GEOCODE_PROCESSING_TIME_LIMIT)]
        internal GeocodeAddress[] GeoCode(string address, string country, int maxResults, CancelSource context)
        {
            var answer = (Country)Enum.Parse(typeof(Country), country, true);
            return DoGeoCode(new OneLineGeoCodeArgs()
                               {
                                   OneLineAddress = address,
                                   Country = answer,
                                   MaxResults = maxResults,
                                   UseExternalGeocoder = false
                               }, context);
        }


        /// <summary>
        /// Accepts a ready-built args object of any GeoCodeArgs subtype and hands it on unchanged,
        /// so the caller's own flags and limits apply.
        /// </summary>
        [JsonRpcMethod("GeoCode", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
        [MaximumExpectedProcessingTime(GEOCODE_PROCESSING_TIME_LIMIT)]
        internal GeocodeAddress[] GeoCode(GeoCodeArgs args, CancelSource cancelToken)
        {
            return DoGeoCode(args, cancelToken);
        }

        /// <summary>
        /// Shared path for all forward geocodes: it records usage, runs args.GeoCode with the
        /// caller's cancellation flag inside a timed job, then logs and counts the runtime.
        /// </summary>
        GeocodeAddress[] DoGeoCode(GeoCodeArgs args, CancelSource cancelToken)
        {
            // Usage is recorded before the geocode runs, keyed by the requested country, whether
            // or not any result comes back.
            if (user != null)
                user.GeoCodeDone(args.Country);
            var token = cancelToken.GetCancellationFlag();
            // Starts as an empty array so that the logging callback and the return see zero
            // results rather than null if the first delegate never assigns the variable.
            GeocodeAddress[] geocodeAddresses = new GeocodeAddress[0];

            // The result reaches the caller only through this captured local. The method returns
            // whatever the first delegate has assigned by the time RunTimed returns, and the
            // second delegate receives the measured duration.
            JobScheduler.RunTimed(
                    () => geocodeAddresses = args.GeoCode(token),
                    duration =>
                        {
                            var geodata = new List<Pair<string, object>>();
                            geodata.Add(new Pair<string, object>("Results", geocodeAddresses.Length));
                            // With three results the log gets three pairs: Results = 3, plus the
                            // first result's formatted address and confidence. With zero results
                            // it gets only Results = 0, which avoids indexing an empty array.
                            if (geocodeAddresses.Length > 0)
                            {
                                geodata.Add(new Pair<string, object>("TopResult", geocodeAddresses[0].FormattedAddress));
                                geodata.Add(new Pair<string, object>("TopConfidence", geocodeAddresses[0].Confidence));
                            }
                            // A forward geocode has no input location, so LatLon.Empty is logged
                            // in its place, and the single requested country is wrapped in a
                            // one-element array.
                            GeoStreamSettings.LogGeocodingResult(args.GeoCoderName, duration, string.Join(", ", args.ComponentsForLogging), LatLon.Empty, new[] { args.Country }, geodata);
                            GeoStreamStatistics.AddGeocodeRuntime(duration);
                        });

            return geocodeAddresses;
        }

        /// <summary>
        /// Structured forward geocode with separate address, city, region and postal code fields.
        /// It sets no result limit and leaves the geocoder flags at StructuredGeoCodeArgs's initial
        /// values.
        /// </summary>
        [MaximumExpectedProcessingTime(GEOCODE_PROCESSING_TIME_LIMIT)]
        [JsonRpcMethod("GeoCodeExtended", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
        internal GeocodeAddress[] GeoCode(string address, string city, string region, string postalcode, string country, CancelSource context)
        {
            var answer = (Country)Enum.Parse(typeof(Country), country, true);
            return DoGeoCode(new StructuredGeoCodeArgs()
                               {
                                   Address = address,
                                   City = city,
                                   Region = region,
                                   PostalCode = postalcode,
                                   Country = answer
                               }, context);
        }

        /// <summary>
        /// Like the structured overload above but with a result cap. Unlike GeoCodeTruncate, it
        /// does not disable the external geocoder.
        /// </summary>
        [JsonRpcMethod("GeoCodeExtendedTruncate", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
        [MaximumExpectedProcessingTime(GEOCODE_PROCESSING_TIME_LIMIT)]
        internal GeocodeAddress[] GeoCode(string address, string city, string region, string postalcode, string country, int maxResults, CancelSource context)
        {
            var answer = (Country)Enum.Parse(typeof(Country), country, true);
            return DoGeoCode(new StructuredGeoCodeArgs()
                               {
                                   Address = address,
                                   City = city,
                                   Region = region,
                                   PostalCode = postalcode,
                                   Country = answer,
                                   MaxResults = maxResults
                               }, context);
        }

        /// <summary>
        /// Takes the street address already split into house number, prefix, street types before
        /// and after the name, and suffix, and passes every part through unchanged.
        /// </summary>
        [JsonRpcMethod("StructuredGeoCode", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
        [MaximumExpectedProcessingTime(GEOCODE_PROCESSING_TIME_LIMIT)]
        internal GeocodeAddress[] StructuredGeoCode(int number, string prefix, string typeBefore, string name, string typeAfter, string suffix,
            string city, string region, string postalCode, string country, int maxResults, CancelSource context)
        {
            var answer = (Country)Enum.Parse(typeof(Country), country, true);
            return DoGeoCode(new ExtendedStructuredGeoCodeArgs()
            {
                Number = number,
                Prefix = prefix,
                StreetTypeBefore = typeBefore,
                Name = name,
                StreetTypeAfter = typeAfter,
                Suffix = suffix,
                City = city,
                Region = region,
                PostalCode = postalCode,
                Country = answer,
                MaxResults = maxResults
            }, context);
        }
        #endregion
        #region Single Side Methods

        /// <summary>
        /// Reverse-geocode methods take no CancelSource and declare int.MaxValue as their expected
        /// processing time.
        /// </summary>
        [MaximumExpectedProcessingTime(int.MaxValue)]
        [JsonRpcMethod("ReverseGeoCode", true)]
        public Address ReverseGeoCode(LatLon location)
        {
            var addr = GeoCoder.ReverseGeoCode(location);
            // The user's usage is counted only for a non-null address. The runtime statistic below
            // is added even when the lookup finds nothing.
            if (user != null && addr != null)
                user.ReverseGeoCodeDone(addr.Country);
            GeoStreamStatistics.AddRGCJSONRuntime();
            return addr;
        }

        /// <summary>
        /// units must name a DistanceUnit member, in any letter case, and it is parsed before the
        /// lookup, so a bad unit throws without touching the statistics.
        /// </summary>
        [MaximumExpectedProcessingTime(int.MaxValue)]
        [Obsolete("Calculate distance in client code")]
        [JsonRpcMethod("ReverseGeoCodeWithDistance", true)]
        public object[] ReverseGeoCode(LatLon location, string units)
        {
            var u = (DistanceUnit)Enum.Parse(typeof(DistanceUnit), units, true);
            double dist;
            var res = GeoCoder.ReverseGeoCodeFull(location);
            // When the lookup finds nothing, the method adds the statistic and returns null
            // without recording usage or computing a distance.
            if (res == null)
            {
                GeoStreamStatistics.AddRGCJSONRuntime();
                return null;
            }
            // The distance is measured from the result's Intersection point to the query location,
            // expressed in the parsed unit.
            dist = res.Intersection.DistanceTo(location, u);

            if (user != null && res != null)
                user.ReverseGeoCodeDone(res.Address.Country);
            GeoStreamStatistics.AddRGCJSONRuntime();
            // Callers get a two-element array with the address at index 0 and the distance at
            // index 1.
            return new object[]
                       {
                           res.Address,
                           dist
                       };
        }

        /// <summary>
        /// Builds the lookup from the current vector's position and heading, plus the Names of the
        /// previous address.
        /// </summary>
        [MaximumExpectedProcessingTime(int.MaxValue)]
        [JsonRpcMethod("ReverseGeoCodeVector", true)]
        [Obsolete]
        public Address ReverseGeoCode(Vector location, Vector lastLocation, Address lastAddress)
        {
            var args = new ReverseGeoCodeArgs(location.Location) { Heading = location.Heading, LastNames = lastAddress.Names };
            var res = GeoCoder.ReverseGeoCodeFull(args);
            if (user != null && res != null)
                user.ReverseGeoCodeDone(res.Address.Country);
            GeoStreamStatistics.AddRGCJSONRuntime();
            return res != null ? res.Address : null;
        }
        #endregion
        #region Full RGC

        /// <summary>
        /// Looks up with the location alone, so every other ReverseGeoCodeArgs setting keeps its
        /// initial value.
        /// </summary>
        [JsonRpcMethod("ReverseGeoCodeFull", true)]
        [MaximumExpectedProcessingTime(int.MaxValue)]
        [Obsolete("RGCFull calls now use a struct for the parameters")]
        public GeoCodeFull ReverseGeoCodeFull(LatLon location)
        {
            var res = GeoCoder.ReverseGeoCodeFull(location);
            if (user != null && res != null)
                user.ReverseGeoCodeDone(res.Address.Country);
            GeoStreamStatistics.AddRGCJSONRuntime();
            return res;
        }

        /// <summary>
        /// Takes the full argument object; each obsolete positional overload below builds one of
        /// these and makes the same GeoCoder call.
        /// </summary>
        [MaximumExpectedProcessingTime(int.MaxValue)]
        [JsonRpcMethod("ReverseGeoCodeFull", true)]
        public GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args)
        {
            var res = GeoCoder.ReverseGeoCodeFull(args);
            if (user != null && res != null)
                user.ReverseGeoCodeDone(res.Address.Country);
            GeoStreamStatistics.AddRGCJSONRuntime();
            return res;
        }

        /// <summary>
        /// Returns the matched street link itself, and usage is recorded from the link's own
        /// Country rather than from an address.
        /// </summary>
        [MaximumExpectedProcessingTime(int.MaxValue)]
        [JsonRpcMethod("ReverseGeoCodeToLink", true)]
        public LogicalStreetLink ReverseGeoCodeToLink(ReverseGeoCodeArgs args)
        {
            var res = GeoCoder.ReverseGeoCodeToLink(args);
            if (user != null && res != null)
                user.ReverseGeoCodeDone(res.Country);

            GeoStreamStatistics.AddRGCJSONRuntime();
            return res;
        }

        [MaximumExpectedProcessingTime(int.MaxValue)]
        [Obsolete("RGCFull calls now use a struct for the parameters")]
        [JsonRpcMethod("ReverseGeoCodeFullHeading", true)]
        public GeoCodeFull ReverseGeoCodeFull(LatLon location, double heading)
        {
            // Sets only the heading on top of the location.
            var res = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location) { Heading = heading });
            if (user != null && res != null)
                user.ReverseGeoCodeDone(res.Address.Country);
            GeoStreamStatistics.AddRGCJSONRuntime();
            return res;
        }

        [MaximumExpectedProcessingTime(int.MaxValue)]
        [Obsolete("RGCFull calls now use a struct for the parameters")]
        [JsonRpcMethod("ReverseGeoCodeFullExtended", true)]
        public GeoCodeFull ReverseGeoCodeFull(LatLon location, string[] lastNames)
        {
            // Sets only the previous street names on top of the location.
            var res = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location) { LastNames = lastNames });
            if (user != null && res != null)
                user.ReverseGeoCodeDone(res.Address.Country);
            GeoStreamStatistics.AddRGCJSONRuntime();
            return res;
        }

        [MaximumExpectedProcessingTime(int.MaxValue)]
        [Obsolete("RGCFull calls now use a struct for the parameters")]
        [JsonRpcMethod("ReverseGeoCodeFullExtended2", true)]
        public GeoCodeFull ReverseGeoCodeFull(LatLon location, string[] lastNames, double maxDist)
        {
            // Adds a maximum search distance to the previous names.
            var res = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location)
            {
                LastNames = lastNames,
                MaxDistance = maxDist
            });
            if (user != null && res != null)
                user.ReverseGeoCodeDone(res.Address.Country);
            GeoStreamStatistics.AddRGCJSONRuntime();
            return res;
        }

        [MaximumExpectedProcessingTime(int.MaxValue)]
        [Obsolete("RGCFull calls now use a struct for the parameters")]
        [JsonRpcMethod("ReverseGeoCodeFullExtended3", true)]
        public GeoCodeFull ReverseGeoCodeFull(LatLon location, string[] lastNames, double maxDist, bool globalFallback)
        {
            // Adds the global-fallback switch to the previous names and maximum distance.
            var res = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location)
            {
                LastNames = lastNames,
                MaxDistance = maxDist,
                Global = globalFallback
            });
            if (user != null && res != null)
                user.ReverseGeoCodeDone(res.Address.Country);
            GeoStreamStatistics.AddRGCJSONRuntime();
            return res;
        }

        [MaximumExpectedProcessingTime(int.MaxValue)]
        [Obsolete("RGCFull calls now use a struct for the parameters")]
        [JsonRpcMethod("ReverseGeoCodeFullExtended4", true)]
        public GeoCodeFull ReverseGeoCodeFull(LatLon location, string[] lastNames, double maxDist, bool globalFallback, ReverseGeoCodeMode mode)
        {
            // Adds the reverse-geocode mode to the names, distance and global switch.
            var res = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location)
            {
                LastNames = lastNames,
                MaxDistance = maxDist,
                Global = globalFallback,
                Mode = mode
            });
            if (user != null && res != null)
                user.ReverseGeoCodeDone(res.Address.Country);
            GeoStreamStatistics.AddRGCJSONRuntime();
            return res;
        }


        /// <summary>
        /// Seven-argument form that also sets the heading and cross-street distance. The parameter
        /// order differs from the argument-object property order, so callers must match this
        /// signature.
        /// </summary>
        [JsonRpcMethod("ReverseGeoCodeFullExtended7", true)]
        [MaximumExpectedProcessingTime(int.MaxValue)]
        [Obsolete("RGCFull calls now use a struct for the parameters")]
        public GeoCodeFull ReverseGeoCodeFull(LatLon location, string[] lastNames, double maxDist, double heading, bool globalFallback, ReverseGeoCodeMode mode, double crossStreetDist)
        {
            var res = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location)
            {
                LastNames = lastNames,
                MaxDistance = maxDist,
                Global = globalFallback,
                Mode = mode,
                Heading = heading,
                CrossStreetDist = crossStreetDist
            });
            if (user != null && res != null)
                user.ReverseGeoCodeDone(res.Address.Country);
            GeoStreamStatistics.AddRGCJSONRuntime();
            return res;
        }

        #endregion

        /// <summary>
        /// The hash of the request's data sets, as hexadecimal text (GeoStreamRepository.DatasetHashCode).
        /// </summary>
        [JsonRpcMethod("getDatasetHashCode", true)]
        internal string GetDatasetHashCode()
        {
            return Repositories.Repository.CurrentThreadRepository.DatasetHashCodeString;
        }
    }
}
