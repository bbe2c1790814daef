using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    /// <summary>
    /// The data queries of DataQuery on the local map data of the current thread's repository:
    /// each runs its engine query through the native wrapper and reads the result into the
    /// managed result types.
    /// </summary>
    internal static class OfflineDataQuery
    {
        private const string PoiTable = "poi";
        private const string PopulationTable = "population";
        private const string PopulationColumn = "Population";

        /// <summary>How far from the location given GetCorrectedLocation looks for streets.</summary>
        private const double CorrectionRadiusMeters = 250;

        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private delegate void FeatureQuery(out IntPtr handle, out IntPtr results);

        private unsafe delegate T FeatureReader<T>(GBMarshalHelper.NativeFeature* feature);

        /// <summary>A node of the engine's result list (LinkedList&lt;NativeFeature*&gt;).</summary>
        [StructLayout(LayoutKind.Sequential)]
        private unsafe struct FeatureListNode
        {
            public GBMarshalHelper.NativeFeature* feature;
            public FeatureListNode* next;
        }

        #region Speed limits

        public static SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec, DateTime time)
        {
            return QuerySpeedLimit(location, heading, spec, time, null);
        }

        public static SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec, DateTime time,
            RegionalSpeedLimits.RegionalSpeedLimitProfile limits)
        {
            double speed;
            SpeedUnit units;
            SpeedLimitSource source;
            long seconds = (long)(time.ToUniversalTime() - UnixEpoch).TotalSeconds;
            NativeMethods.GetSpeedLimitAt(location, heading, spec, limits == null ? IntPtr.Zero : limits.Native, seconds,
                out speed, out units, out source);
            return new SpeedLimit(speed, units, source);
        }

        #endregion

        #region Features

        /// <summary>
        /// Runs a feature query, reads each feature of its result list and ends the query.
        /// </summary>
        private static unsafe List<T> Query<T>(FeatureQuery query, FeatureReader<T> read)
        {
            IntPtr handle, results;
            query(out handle, out results);
            try
            {
                var list = new List<T>();
                for (var node = (FeatureListNode*)results; node != null; node = node->next)
                    list.Add(read(node->feature));
                return list;
            }
            finally
            {
                if (handle != IntPtr.Zero)
                    NativeMethods.ReleaseFeatureInfo(handle);
            }
        }

        private static unsafe T[] Features<T>(FeatureQuery query) where T : GISObject
        {
            return Query<T>(query, feature => (T)GISObject.FromNative(feature)).ToArray();
        }

        public static LabelFeature[] QueryLabels(BoundingBox bbox, string tablename, double simpMeters)
        {
            Rectangle rect = bbox.Rectangle;
            GISObject[] features = Features<GISObject>(delegate(out IntPtr h, out IntPtr r)
            {
                NativeMethods.BeginBoundsSearch(out h, out r, tablename, simpMeters, ref rect);
            });
            return Array.ConvertAll(features, feature => new LabelFeature(feature));
        }

        public static Polygon[] FindNearestPolygons(LatLon location, string tableName, double simplificationLevel)
        {
            return Features<Polygon>(delegate(out IntPtr h, out IntPtr r)
            {
                NativeMethods.BeginNearestSearch(out h, out r, tableName, simplificationLevel, location);
            });
        }

        public static Line[] FindNearestLines(LatLon location, string tableName, double simplificationLevel)
        {
            return Features<Line>(delegate(out IntPtr h, out IntPtr r)
            {
                NativeMethods.BeginNearestSearchAlternate(out h, out r, tableName, simplificationLevel, location);
            });
        }

        /// <summary>
        /// The points of the table nearest to location; filter is the engine's value filter, 0 for none.
        /// </summary>
        public static PointFeature[] FindNearestPoints(LatLon location, string tableName, uint filter)
        {
            return Features<PointFeature>(delegate(out IntPtr h, out IntPtr r)
            {
                NativeMethods.BeginRadiusSearch(out h, out r, tableName, filter, double.MaxValue, location);
            });
        }

        /// <summary>
        /// The population centre within maxDistanceMeters with the best score: its distance in meters,
        /// less sizeFactor meters for each doubling of its population (when the data gives it).
        /// </summary>
        public static Address FindNearbyPopulationCenter(LatLon location, double maxDistanceMeters, uint minPopulation, double sizeFactor)
        {
            PointFeature best = null;
            double bestScore = double.MaxValue;
            foreach (PointFeature centre in Features<PointFeature>(delegate(out IntPtr h, out IntPtr r)
            {
                NativeMethods.BeginRadiusSearch(out h, out r, PopulationTable, minPopulation, maxDistanceMeters, location);
            }))
            {
                double score = location.DistanceTo(centre.Location, DistanceUnit.METERS);
                object population = centre[PopulationColumn];
                if (sizeFactor > 0 && population != null)
                    score -= sizeFactor * Math.Log(Math.Max(1d, Convert.ToDouble(population, CultureInfo.InvariantCulture)), 2);
                if (score < bestScore)
                {
                    best = centre;
                    bestScore = score;
                }
            }
            if (best == null)
                return null;
            return new Address { City = best.Name, Country = CountryAt(best.Location) };
        }

        public static Polygon[] QueryPolygons(BoundingBox bbox, string tableName, double simplificationLevel)
        {
            Rectangle rect = bbox.Rectangle;
            return Features<Polygon>(delegate(out IntPtr h, out IntPtr r)
            {
                NativeMethods.BeginNamedSearch(out h, out r, tableName, simplificationLevel, ref rect);
            });
        }

        public static Polygon[] QueryPolygonsAtPoint(LatLon location, string tableName, double simplificationLevel)
        {
            return Array.FindAll(QueryPolygons(new BoundingBox(location), tableName, simplificationLevel),
                polygon => polygon.Contains(location));
        }

        public static Line[] QueryLines(BoundingBox bbox, string tableName, double simplificationLevel)
        {
            Rectangle rect = bbox.Rectangle;
            return Features<Line>(delegate(out IntPtr h, out IntPtr r)
            {
                NativeMethods.BeginNamedSearchAlternate(out h, out r, tableName, simplificationLevel, ref rect);
            });
        }

        /// <summary>
        /// The points of the table in bbox; filter is the engine's value filter, 0 for none.
        /// </summary>
        public static PointFeature[] QueryPoints(BoundingBox bbox, string tableName, uint filter)
        {
            Rectangle rect = bbox.Rectangle;
            return Features<PointFeature>(delegate(out IntPtr h, out IntPtr r)
            {
                NativeMethods.BeginNamedTypeSearch(out h, out r, tableName, filter, ref rect);
            });
        }

        /// <summary>
        /// Looks query up in the index of the current repository (the features the index gives for
        /// that key) and reads those features from table, as polygons, else lines, else points.
        /// </summary>
        public static unsafe GISObject[] QueryIndexOnLayer(string index, string table, QueryType condition, object query,
            double simplificationLevel)
        {
            ulong key = Convert.ToUInt64(query, CultureInfo.InvariantCulture);
            var offsetsByFile = new SortedDictionary<uint, List<uint>>();
            LocalRepository.BTreeResultCallback found = delegate(IntPtr btree, IntPtr userData, IntPtr obj)
            {
                FeatureInfo feature = *(FeatureInfo*)obj;
                List<uint> offsets;
                if (!offsetsByFile.TryGetValue(feature.file, out offsets))
                    offsetsByFile[feature.file] = offsets = new List<uint>();
                offsets.Add(feature.offset);
            };
            ((LocalRepository)Repository.CurrentThreadRepository).QueryBTree(index, key, found);
            GC.KeepAlive(found);

            var result = new List<GISObject>();
            foreach (KeyValuePair<uint, List<uint>> file in offsetsByFile)
            {
                uint[] offsets = file.Value.ToArray();
                GISObject[] features = Features<GISObject>(delegate(out IntPtr h, out IntPtr r)
                {
                    NativeMethods.BeginListSearch(out h, out r, table, simplificationLevel, file.Key, offsets, offsets.Length);
                });
                if (features.Length == 0)
                    features = Features<GISObject>(delegate(out IntPtr h, out IntPtr r)
                    {
                        NativeMethods.BeginListSearchAlternate(out h, out r, table, simplificationLevel, file.Key, offsets, offsets.Length);
                    });
                if (features.Length == 0)
                    features = Features<GISObject>(delegate(out IntPtr h, out IntPtr r)
                    {
                        NativeMethods.BeginIdListSearch(out h, out r, table, file.Key, offsets, offsets.Length);
                    });
                result.AddRange(features);
            }
            return result.ToArray();
        }

        #endregion

        #region Points of interest

        public static Poi[] QueryPoi(BoundingBox bbox, PoiType[] types, string nameSubstring)
        {
            return QueryPoiIncremental(bbox, types, nameSubstring, null,
                poi => DataQuery.PoiCallbackResult.Continue, int.MaxValue);
        }

        /// <summary>
        /// The POIs in bbox of the types given (all, of type Other, when none) whose name contains
        /// nameSubstring, in the countries given (any when none). Each type is asked for with its own
        /// bit of the engine's category mask, so each POI knows its type. The callback sees each:
        /// Continue keeps it, Skip drops it, Stop ends the query; at most maxPoiReturn are kept.
        /// </summary>
        public static Poi[] QueryPoiIncremental(BoundingBox bbox, PoiType[] types, string nameSubstring, Country[] countries,
            Func<Poi, DataQuery.PoiCallbackResult> resultsCallback, int maxPoiReturn)
        {
            Rectangle rect = bbox.Rectangle;
            var result = new List<Poi>();
            foreach (PoiType type in types == null || types.Length == 0 ? new PoiType[] { PoiType.Other } : types)
            {
                uint mask = types == null || types.Length == 0 ? 0u : 1u << (int)type;
                foreach (PointFeature point in Features<PointFeature>(delegate(out IntPtr h, out IntPtr r)
                {
                    NativeMethods.BeginNamedTypeSearch(out h, out r, PoiTable, mask, ref rect);
                }))
                {
                    var poi = new Poi(point, type);
                    if (result.Count >= maxPoiReturn)
                        return result.ToArray();
                    if (!string.IsNullOrEmpty(nameSubstring)
                        && (poi.Name == null || poi.Name.IndexOf(nameSubstring, StringComparison.OrdinalIgnoreCase) < 0))
                        continue;
                    if (countries != null && countries.Length > 0 && Array.IndexOf(countries, CountryAt(poi.Location)) < 0)
                        continue;
                    DataQuery.PoiCallbackResult next = resultsCallback(poi);
                    if (next == DataQuery.PoiCallbackResult.Stop)
                        return result.ToArray();
                    if (next == DataQuery.PoiCallbackResult.Continue)
                        result.Add(poi);
                }
            }
            return result.ToArray();
        }

        #endregion

        #region Streets and links

        public static unsafe Street[] QueryStreetsInBox(Rectangle rect, StreetType type)
        {
            void* road;
            NativeMethods.QueryStreets(out road, ref rect, (int)type);
            return ReadStreets(road);
        }

        public static unsafe Street[] QueryStreetsAtPoints(LatLon[] points, StreetType type)
        {
            void* road;
            fixed (LatLon* buffer = points)
                NativeMethods.QueryStreetsAtPoints(out road, (IntPtr)buffer, points.Length, (int)type);
            return ReadStreets(road);
        }

        /// <summary>
        /// Reads every street of a street query and frees the query.
        /// </summary>
        private static unsafe Street[] ReadStreets(void* road)
        {
            var streets = new List<Street>();
            if (road == null)
                return streets.ToArray();
            try
            {
                GBMarshalHelper.gb_street* street;
                while ((street = NativeMethods.ResolveStreet((GBMarshalHelper.gb_street*)road)) != null)
                    streets.Add(Street.FromNative(street));
            }
            finally
            {
                NativeMethods.FreeStreets((GBMarshalHelper.gb_street*)road);
            }
            return streets.ToArray();
        }

        /// <summary>
        /// The links of every street in rect.
        /// </summary>
        public static unsafe StreetLink[] QueryLinks(Rectangle rect)
        {
            FeatureInfo[] features;
            int count = 64;
            do
            {
                features = new FeatureInfo[count];
                fixed (FeatureInfo* buffer = features)
                    NativeMethods.QueryFeatureRectangle(ref rect, buffer, ref count);
            } while (count > features.Length);
            var links = new List<StreetLink>();
            for (int i = 0; i < count; i++)
                links.AddRange(Street.LinksOf(features[i], LocalStreetLink.StreetName(features[i])));
            return links.ToArray();
        }

        private static StreetLink[] LinksAt(LatLon node)
        {
            return QueryLinks(new BoundingBox(node).Rectangle);
        }

        private static LatLon OtherEnd(StreetLink link, LatLon node)
        {
            return link.FirstPoint.Equals(node) ? link.LastPoint : link.FirstPoint;
        }

        /// <summary>
        /// Follows the links from origin, each from the far end of the one before; a link not found
        /// there is left out. SearchNearbyLinks adds the links reached from the path's nodes within
        /// QueryLinksOnPathArgs.MaxSearchDepth links.
        /// </summary>
        public static StreetLink[] QueryLinksOnPath(LatLon origin, ulong[] links, QueryLinksOnPathArgs.SearchType type)
        {
            var result = new List<StreetLink>();
            var seen = new HashSet<ulong>();
            var nodes = new List<LatLon> { origin };
            LatLon node = origin;
            foreach (ulong id in links)
            {
                StreetLink link = Array.Find(LinksAt(node), candidate => candidate.LinkId == id);
                if (link == null)
                    continue;
                result.Add(link);
                seen.Add(id);
                node = OtherEnd(link, node);
                nodes.Add(node);
            }
            if (type == QueryLinksOnPathArgs.SearchType.SearchNearbyLinks)
            {
                for (int depth = 0; depth < QueryLinksOnPathArgs.MaxSearchDepth; depth++)
                {
                    var next = new List<LatLon>();
                    foreach (LatLon from in nodes)
                        foreach (StreetLink link in LinksAt(from))
                            if (seen.Add(link.LinkId))
                            {
                                result.Add(link);
                                next.Add(OtherEnd(link, from));
                            }
                    nodes = next;
                }
            }
            return result.ToArray();
        }

        #endregion

        #region Corrected location

        /// <summary>
        /// Splits a leading house number off the address ("12 Main St") and corrects with it.
        /// </summary>
        public static CorrectedLocation GetCorrectedLocation(LatLon location, string address)
        {
            string[] words = (address ?? string.Empty).Trim().Split(new char[] { ' ' }, 2);
            if (words[0].Length > 0 && char.IsDigit(words[0][0]))
                return GetCorrectedLocationWithHint(location, words[0], words.Length > 1 ? words[1] : string.Empty);
            return GetCorrectedLocationWithHint(location, string.Empty, (address ?? string.Empty).Trim());
        }

        /// <summary>
        /// Picks the street near location that best fits the name (the nearest one named so, else
        /// the nearest one) and lets the engine place the number on it. Null when there is no street.
        /// </summary>
        public static CorrectedLocation GetCorrectedLocationWithHint(LatLon location, string streetNumber, string streetName)
        {
            double degrees = CorrectionRadiusMeters / 111320d;
            double lonDegrees = degrees / Math.Max(0.01, Math.Cos(location.Lat * Math.PI / 180));
            var box = new BoundingBox(new LatLon[]
            {
                new LatLon(location.Lat - degrees, location.Lon - lonDegrees),
                new LatLon(location.Lat + degrees, location.Lon + lonDegrees)
            });
            Street best = null;
            bool bestNamed = false;
            double bestDistance = double.MaxValue;
            foreach (Street street in QueryStreetsInBox(box.Rectangle, StreetType.ALL))
            {
                bool named = !string.IsNullOrEmpty(streetName) && street.Name != null
                    && street.Name.IndexOf(streetName.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
                double distance = DistanceToLine(location, street.Points);
                if ((named && !bestNamed) || (named == bestNamed && distance < bestDistance))
                {
                    best = street;
                    bestNamed = named;
                    bestDistance = distance;
                }
            }
            if (best == null)
                return null;
            int digits = 0;
            while (streetNumber != null && digits < streetNumber.Length && char.IsDigit(streetNumber[digits]))
                digits++;
            int number = digits == 0 ? 0 : int.Parse(streetNumber.Substring(0, digits), CultureInfo.InvariantCulture);
            LatLon corrected, intersection;
            int found = NativeMethods.FindNearestLink(best.FeatureInfo, location, number, out corrected, out intersection);
            return new CorrectedLocation
            {
                Location = corrected,
                Intersection = intersection,
                StreetNumber = found,
                StreetName = best.Name
            };
        }

        /// <summary>
        /// A measure of the distance from point to the nearest segment of a line, for comparing only
        /// (squared degrees, longitude scaled to latitude).
        /// </summary>
        private static double DistanceToLine(LatLon point, LatLon[] line)
        {
            double best = double.MaxValue;
            double scale = Math.Cos(point.Lat * Math.PI / 180);
            for (int i = 0; i < line.Length; i++)
            {
                LatLon a = line[i], b = line[Math.Min(i + 1, line.Length - 1)];
                double ax = (a.Lon - point.Lon) * scale, ay = a.Lat - point.Lat;
                double dx = (b.Lon - a.Lon) * scale, dy = b.Lat - a.Lat;
                double length = dx * dx + dy * dy;
                double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, -(ax * dx + ay * dy) / length));
                double x = ax + t * dx, y = ay + t * dy;
                best = Math.Min(best, x * x + y * y);
            }
            return best;
        }

        #endregion

        #region Constraints

        public static ConstraintLinks[] QueryConstraintsAtPoint(LatLon point)
        {
            IntPtr handle, results;
            NativeMethods.BeginPointSearch(out handle, out results, point);
            try
            {
                return ConstraintLinks.FromNative(results);
            }
            finally
            {
                if (handle != IntPtr.Zero)
                    NativeMethods.ReleaseFeatureInfo(handle);
            }
        }

        /// <summary>
        /// The constraints at the points of the link that involve the link, each once.
        /// </summary>
        public static ConstraintLinks[] QueryConstraintsAtLink(LatLon[] points, ulong linkId)
        {
            var result = new List<ConstraintLinks>();
            var keys = new HashSet<string>();
            foreach (LatLon point in points)
                foreach (ConstraintLinks constraint in QueryConstraintsAtPoint(point))
                {
                    if (constraint.fromLinkId != linkId && Array.IndexOf(constraint.links, linkId) < 0)
                        continue;
                    if (keys.Add(constraint.fromLinkId + ":" + string.Join(",", constraint.links)))
                        result.Add(constraint);
                }
            return result.ToArray();
        }

        public static ConstraintLinks[] QueryConstraintsAtLinkArgs(QueryConstraintsArgs args)
        {
            return QueryConstraintsAtLink(args.Points, args.LinkId);
        }

        #endregion

        /// <summary>
        /// The country of the current repository at location, Unknown when it has none there.
        /// </summary>
        private static Country CountryAt(LatLon location)
        {
            Country[] countries = ((LocalRepository)Repository.CurrentThreadRepository).GetCountriesIn(new BoundingBox(location));
            return countries != null && countries.Length > 0 ? countries[0] : Country.Unknown;
        }
    }
}
