/*
 * Builds point-to-point path requests for a routing service and hands the parsed routes to a
 * callback. LocalRouteRequest turns its stops, vehicle spec and routing strategy into either an
 * XML element or a JSON object. It later validates the matching response before passing the
 * RoutePath array to the action supplied at construction. For XML, stops go through StopsXml,
 * which reverse-geocodes every stop in one bulk call, checks each result, and packs the stop
 * coordinates, the matched street link ends and timing values into a base64 binary block. The JSON
 * form instead uses LatLonJsonParser to encode the stops and collect their countries.
 */
using System;
using System.IO;
using System.Xml;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    #region PointToPointPaths request

    class LocalRouteRequest : ApiRequest
    {
        #region Constants

        private const string TAG_NAME = "PointToPointPathsRq";
        private const string ATTR_VERSION = "1.0";
        private const string TAG_RSP_NAME = "PointToPointPathsRsp";
        private const string JSON_TYPE = "PointToPointPathsRequest";
        private const string JSON_VERSION = "1.0";
        private const string JSON_PATHGEOM = "PathGeometry";
        private const string JSON_INTERS = "Intersections";
        private const string JSON_COSTYPES = "CostTypes";
        private const string JSON_STOPS = "Stops";
        private const string JSON_COST = "ATD";
        private const string JSON_RESPONSE_TYPE = "PointToPointPathsResponse";
        private const string JSON_PATHS = "Paths";
        private const string JSON_DISTANCES = "Distances";
        private const string JSON_TIMES = "Times";
        #endregion
        #region Private data

        /// <summary>
        /// Kept as given; the Stops property hands out copies instead.
        /// </summary>
        private LatLon[] mStops;
        private RoutingStrategy mRouteStrategy;
        private VehicleSpec mVehicle;
        /// <summary>
        /// Called at the end of a successful parse with the routes read from XML or JSON; a parse
        /// that throws before that point never reaches it.
        /// </summary>
        private readonly Action<RoutePath[]> mRoutesAction;

        #endregion

        /// <summary>
        /// routeStrategyDowngrade is passed straight to the base class; this class never calls it
        /// itself.
        /// </summary>
        public LocalRouteRequest(LatLon[] stops, RoutingStrategy routeStrategy, VehicleSpec vehicle,
            Action<RoutePath[]> routesAction, Action<RoutingStrategy, VehicleSpec> routeStrategyDowngrade)
            : base(routeStrategyDowngrade)
        {
            mStops = stops;
            mRouteStrategy = routeStrategy;
            mVehicle = vehicle;
            mRoutesAction = routesAction;
        }

        public override int RequestWeight
        {
            get
            {
                // Weight grows linearly with the stop count: three stops give 12000.
                return (mStops.Length * 4000);
            }
        }

        public override string ApiPath
        {
            get { return "/path"; }
        }

        public LatLon[] Stops
        {
            // Returns a copy of the array, so callers replacing its elements cannot change the
            // stops the request sends.
            get { return (LatLon[])mStops.Clone(); }
        }

        internal override XmlElement ToXml(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement(TAG_NAME);
            root.SetAttribute(XmlVersionAttribute, ATTR_VERSION);
            VehicleSpecXml.WriteVehicleSpec(mVehicle, root);
            RoutingStrategyXml.WriteRoutingStrategy(mRouteStrategy, root);
            // Encoding the stops triggers a bulk reverse geocode; any stop that is empty,
            // unmatched or in an unknown country makes this throw NotSupportedException.
            StopsXml.WriteStops(root, mStops);

            return root;
        }

        internal override JSONObject ToJson()
        {
            Set<Country> countries;
            // EncodeStops also reports, through countries, the set of countries the stops fall in,
            // which BuildRequestJson takes for the request header.
            EncodedStops encoded = LatLonJsonParser.EncodeStops(mStops, out countries);

            JSONObject root = BuildRequestJson(JSON_TYPE, JSON_VERSION, countries, mVehicle, mRouteStrategy);
            // Sets the geometry option to the Intersections value and the cost types to JSON_COST.
            root.put(JSON_PATHGEOM, JSON_INTERS);
            root.put(JSON_COSTYPES, JSON_COST);
            root.put(JSON_STOPS, encoded);

            return root;
        }

        #region Response functions

        internal override void ParseXml(XmlElement root)
        {
            // Any other root element is taken as an error reply; the factory builds an exception
            // from it, which is thrown, so the callback is skipped.
            if (root.Name != TAG_RSP_NAME)
                throw ServerErrorFactory.CreateException(root);

            mRoutesAction(RouteSegmentReader.ReadSegments(root));
        }

        internal override void ReadBinary(BodyStream body)
        {
            // Binary responses are not handled for this request; only XML and JSON are.
            throw new NotSupportedException();
        }

        internal override void ParseJson(JSONObject result)
        {
            // Checks run in order: error key, then Type, then the three arrays; the first failure
            // throws a ServerException and the callback is not reached.
            if (result.has(ErrorKey))
                throw new ServerException((String)result[ErrorKey], null, string.Empty, string.Empty, string.Empty);

            if (!result.has("Type"))
                throw new ServerException("PointToPointPathsResponse does not contain Type", null, string.Empty, string.Empty, string.Empty);
            if ((String)result["Type"] != JSON_RESPONSE_TYPE)
                throw new ServerException("PointToPointPathsResponse has wrong type: " + (string)result["Type"], null, string.Empty, string.Empty, string.Empty);

            if (!result.has(JSON_PATHS))
                throw new ServerException("PointToPointPathsResponse does not contain Paths", null, string.Empty, string.Empty, string.Empty);
            if (!result.has(JSON_DISTANCES))
                throw new ServerException("PointToPointPathsResponse does not contain Distances", null, string.Empty, string.Empty, string.Empty);
            if (!result.has(JSON_TIMES))
                throw new ServerException("PointToPointPathsResponse does not contain Times", null, string.Empty, string.Empty, string.Empty);

            mRoutesAction(PathJsonReader.ParsePaths(result));
        }

        #endregion
    }

    #endregion

    #region Stops XML

    static class StopsXml
    {
        internal static void WriteStops(XmlElement parent, LatLon[] stops)
        {
            // Without a country, ToBase64 takes the country of the first stop.
            WriteStops(parent, stops, null);
        }

        internal static void WriteCountry(XmlElement parent, Country country)
        {
            // With no stops, the per-stop loops are skipped and the block holds only the
            // two-character country code.
            WriteStops(parent, new LatLon[0], country);
        }

        internal static void WriteStops(XmlElement parent, LatLon[] stops, Country? country)
        {
            XmlDocument doc = parent.OwnerDocument;
            XmlElement element = doc.CreateElement("Stops");
            element.SetAttribute("encoding", "triadis");
            element.SetAttribute("version", "1.1");
            parent.AppendChild(element);
            byte[] data = ToBase64(stops, country);
            // The binary block is stored base64-encoded as the element's text.
            element.InnerText = Convert.ToBase64String(data, 0, data.Length);
        }

        private static byte[] ToBase64(LatLon[] stops, Country? country)
        {
            // All stops are reverse geocoded in one bulk call, limited to links vehicles may use;
            // the loops below read results[i] as the match for stops[i].
            ReverseGeoCodeArgs[] args = ArrayUtils.ConvertAll<LatLon, ReverseGeoCodeArgs>(stops,
                stop => new ReverseGeoCodeArgs(stop) { Mode = ReverseGeoCodeMode.VehiclesAllowedOnly });
            GeoCodeFull[] results = GeoCoder.BulkReverseGeoCodeFull(args);
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                // A country passed in wins; otherwise Unknown acts as a placeholder until the
                // first stop's country replaces it.
                if (!country.HasValue)
                    country = Country.Unknown;
                
                // Every stop is validated before anything is written, so a bad stop aborts the
                // whole block rather than leaving a partial one.
                for (int i = 0; i < stops.Length; ++i)
                {
                    if (stops[i] == LatLon.Empty)
                        throw new NotSupportedException("Stops cannot be empty.");
                    if (results[i] == null)
                        throw new NotSupportedException(String.Concat("Unable to reverse geocode stop at ", stops[i].ToString()));
                    if (results[i].Address.Country == Country.Unknown)
                        throw new NotSupportedException(String.Concat("Country unknown for stop at ", stops[i].ToString()));
                    if (country == Country.Unknown)
                        country = results[i].Address.Country;
                }

                // Writes the first two characters of the ISO 3166 string for the country, encoded
                // with BinaryWriter's default UTF-8 encoding.
                writer.Write(CountryToIso3166.ToString(country.Value).ToCharArray(), 0, 2);

                for (int i = 0; i < stops.Length; ++i)
                {
                    LatLon intersection = stops[i], first = stops[i], last = stops[i];
                    double percentAlongDistance = 0, percentAlongTime = 0, projectionGood = 0;
                    double distanceToMinMx = 0, timeToMinMx = 0, minMxDistance = 0;
                    double projectionMinMxMx = 0, projectionMinMxIs = 0, projectionMxIs = 0;

                    if (results[i] != null)
                    {
                        StreetLink sl = results[i].StreetLink;
                        intersection = results[i].Intersection;
                        first = sl.FirstPoint;
                        last = sl.LastPoint;
                        // distance becomes the whole link length in meters and time that length
                        // scaled by the intersection's position on the link.
                        GetCorrectedPercentAlong(results[i], DistanceUnit.METERS, out percentAlongDistance, out percentAlongTime);

                        projectionGood = intersection.DistanceTo(stops[i], DistanceUnit.METERS);

                        // Link speed in meters per second turns each meter value into seconds; a
                        // zero speed yields infinity or NaN, which makes Convert.ToUInt64 below
                        // throw OverflowException.
                        double speed = MathUtil.ConvertUnits(sl.Flags.ImpliedSpeedLimit, sl.Flags.SPEED_UNITS, SpeedUnit.MetersPerSecond);
                        distanceToMinMx = percentAlongDistance / speed;
                        timeToMinMx = percentAlongTime / speed;
                        minMxDistance = projectionGood / speed;
                    }

                    // Scaling by 100 gives hundredths of a second: 150 m at 10 m/s is 15 s, stored
                    // as 1500.
                    distanceToMinMx *= 100;
                    timeToMinMx *= 100;
                    minMxDistance *= 100;
                    // Each projection value copies its scaled counterpart, so every group of three
                    // below writes the same scaled value twice and then the unscaled meter value.
                    projectionMinMxMx = distanceToMinMx;
                    projectionMinMxIs = timeToMinMx;
                    projectionMxIs = minMxDistance;

                    // Per stop: four packed coordinates as Int64, then three groups of three
                    // UInt64, all little-endian, for 104 bytes per stop.
                    writer.Write(stops[i].AsInt64);
                    writer.Write(intersection.AsInt64);
                    writer.Write(first.AsInt64);
                    writer.Write(last.AsInt64);

                    // Convert.ToUInt64 rounds to the nearest whole number and throws
                    // OverflowException for negative values.
                    writer.Write(Convert.ToUInt64(projectionMinMxMx));
                    writer.Write(Convert.ToUInt64(distanceToMinMx));
                    writer.Write(Convert.ToUInt64(percentAlongDistance));

                    writer.Write(Convert.ToUInt64(projectionMinMxIs));
                    writer.Write(Convert.ToUInt64(timeToMinMx));
                    writer.Write(Convert.ToUInt64(percentAlongTime));

                    writer.Write(Convert.ToUInt64(projectionMxIs));
                    writer.Write(Convert.ToUInt64(minMxDistance));
                    writer.Write(Convert.ToUInt64(projectionGood));
                }

                // Flush pushes any buffered bytes into the MemoryStream before ToArray copies it.
                writer.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Computes, for a matched link, its full length in the given unit and that length scaled
        /// by where the intersection lies along the link's points.
        /// </summary>
        private static void GetCorrectedPercentAlong(GeoCodeFull rgc, DistanceUnit unit, out double distance, out double time)
        {
            if (rgc == null)
                throw new ArgumentException("Missing RGC info.");
            LatLon intersection = rgc.Intersection;
            StreetLink sl = rgc.StreetLink;
            LatLon first = sl.FirstPoint;

            distance = sl.DistanceBetweenPoints(unit);
            time       = 0;

            // An intersection on the link's first point keeps time at 0; otherwise, if
            // PercentAlong returned 0.25 for a 200 m link, time would be 50.
            if (intersection != first)
            {
                bool found_in_line_string;
                double percent_along_a = new LineString(sl.Points).PercentAlong(intersection, out found_in_line_string);

                time = distance * percent_along_a;
            }
        }
    }

    #endregion
}
