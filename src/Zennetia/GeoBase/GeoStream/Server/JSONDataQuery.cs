/*
 * Exposes map-data lookups as JSON-RPC methods, with several methods sharing one RPC name and told
 * apart by their parameter lists. Each method first calls CheckAuthorization and then hands its
 * arguments to the static DataQuery class. Where a string stands for an enum or a time, it is
 * parsed before that hand-off. Most calls go through PerformDataQueryOperation, which adds to
 * GeoStreamStatistics once the query returns; the QuerySpeedLimit and GetCorrectedLocation methods
 * call DataQuery directly, so they do not add to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Geocoding;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.GeoStream.Server
{
	[Unobfuscated]
	public class JSONDataQuery : JSONHandler 
    {
        /// <summary>
        /// These budgets feed the MaximumExpectedProcessingTime attributes. Region is used by
        /// bounding-box and corrected-location queries, Index by the QueryIndex overloads, and
        /// Point by single-location lookups. The expanded-street value covers GetExpandedStreet.
        /// </summary>
        private const int MaxExpectedDataQueryTime_Region = 3000;
        private const int MaxExpectedDataQueryTime_Index = 1000;
        private const int MaxExpectedDataQueryTime_Point = 1000;
        private const int MaxExpectedExpandedStreetTime = 20000;

		/// <summary>
		/// With no user set, the call neither checks nor counts anything. With a user, it throws
		/// PermissionException when CanDataQuery is false. Otherwise DataQueryDone is recorded
		/// before the query runs, so a query that later throws still counts against that user.
		/// </summary>
		[Unobfuscated]
        protected void CheckAuthorization()
		{
			if (user != null)
			{
                if (!user.CanDataQuery())
                    throw new PermissionException("execute Data Queries");

				user.DataQueryDone();
			}
		}

        /// <summary>
        /// Uses the current UTC clock as the time for the speed-limit lookup; the overload below
        /// lets the caller supply the time instead.
        /// </summary>
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [Unobfuscated]
        [JsonRpcMethod("QuerySpeedLimit", false)]
        internal SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec)
        {
            CheckAuthorization();
            return DataQuery.QuerySpeedLimit(location, heading, spec, DateTime.UtcNow);
        }
        
        // The time is specified in UTC.
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [Unobfuscated]
        [JsonRpcMethod("QuerySpeedLimit", false)]
        internal SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec, string time)
        {
            CheckAuthorization();
            // The format has to match exactly, seconds included, or ParseExact throws
            // FormatException. Both T and Z are matched as literal characters, so no time-zone
            // conversion happens and the parsed value's Kind stays Unspecified.
            return DataQuery.QuerySpeedLimit(location, heading, spec, DateTime.ParseExact(time, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
        }

		[Unobfuscated]
		[MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod("GetCorrectedLocation", false)]
        public CorrectedLocation GetCorrectedLocation(LatLon location, string address)
        {
            CheckAuthorization();
            return DataQuery.GetCorrectedLocation(location, address);
        }

		[Unobfuscated]
		[MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod("GetCorrectedLocation", false)]
        public CorrectedLocation GetCorrectedLocation(LatLon location, string streetNumber, string streetName)
        {
            CheckAuthorization();
            return DataQuery.GetCorrectedLocation(location, streetNumber, streetName);
        }

		[Unobfuscated]
		[MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod("QueryStreets", false)]
        public Street[] QueryStreets(BoundingBox bbox, string type)
        {
            CheckAuthorization();
            // Enum.Parse is called without ignoreCase, so the type name must match a StreetType
            // member's case exactly. An unknown name throws ArgumentException before DataQuery is
            // reached. QueryPoi, by contrast, parses case-insensitively.
            return PerformDataQueryOperation(()=>DataQuery.QueryStreets(bbox, (StreetType)Enum.Parse(typeof(StreetType), type)));
        }

        [JsonRpcMethod("QueryStreets", false)]
        public Street[] QueryStreets(LatLon[] points, string type)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(()=>DataQuery.QueryStreets(points, (StreetType)Enum.Parse(typeof(StreetType), type)));
        }

		/// <summary>
		/// Finds the street whose point list is the same as the one given and returns a new list
		/// copied from its Links. Only the first point picks the search area. If no street matches,
		/// it throws ArgumentException. An empty points array throws at points[0].
		/// </summary>
		[Unobfuscated]        
        [JsonRpcMethod("QueryStreetLinks", false)]
        public List<StreetLink> QueryStreetLinks(LatLon[] points)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(()=>
            {
                var streets = DataQuery.QueryStreets(new BoundingBox(points[0]), StreetType.ALL);

                foreach (var street in streets)
                {
                    // Matching is positional, so order matters: a street stored as [A, B] matches
                    // the input [A, B] but not [B, A].
                    if (ArePointsEqual(points, street.Points))
                        return new List<StreetLink>(street.Links);
                }

                throw new ArgumentException("No such street to query links from");
            });
        }

		/// <summary>
		/// Locates the link with the given id and vendor at the point and expands it with
		/// LogicalStreetLinkExpander using the caller's flags. If no link matches, it returns an
		/// empty array instead of throwing as QueryStreetLinks does.
		/// </summary>
		[Unobfuscated]
		[MaximumExpectedProcessingTime(MaxExpectedExpandedStreetTime)]
        [JsonRpcMethod("GetExpandedStreet", false)]
        public LogicalStreetLink[] GetExpandedStreet(LatLon location, long linkId, string vendor, ExpansionFlags flags)
        {
            CheckAuthorization();
            
            return PerformDataQueryOperation(()=>
            {

                StreetLink pSV = null;

                // Restricting the bounding box to one point should result in a really fast query!
                var links = DataQuery.QueryLinks(new BoundingBox(location));

                foreach (var link in links)
                {
                    // LinkId is cast to long to compare with the RPC argument. In an unchecked
                    // context an id above long.MaxValue becomes negative, so the caller has to
                    // send that same signed bit pattern. The first link matching both id and
                    // vendor wins.
                    if ((long)link.LinkId == linkId && link.Vendor == vendor)
                    {
                        pSV = link;
                        break;
                    }
                }

                if (pSV != null)
                {
                    var mod = new LogicalStreetLinkExpander(pSV, flags);

                    return mod.GetLogicalStreetLinks();
                }
                else
                {
                    return new LogicalStreetLink[0];
                }
            });
        }

        /// <summary>
        /// Arrays of different length fail at once. Otherwise the points are compared index by
        /// index with LatLon's != operator, and the first difference returns false. Two empty
        /// arrays count as equal.
        /// </summary>
        private static bool ArePointsEqual(LatLon[] points, LatLon[] streetPoints)
        {
            if (streetPoints.Length != (points.Length))
                return false;

            for (int i = 0; i < points.Length; i++)
            {
                if (points[i] != streetPoints[i])
                    return false;
            }

            return true;
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod("FindNearestPolygons", false)]
        public Polygon[] FindNearestPolygons(LatLon location, string tableName, double simplificationLevel)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(()=> DataQuery.FindNearestPolygons(location, tableName, simplificationLevel));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod("FindNearestPoints", false)]
        public PointFeature[] FindNearestPoints(LatLon location, string tableName)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(()=>DataQuery.FindNearestPoints(location, tableName));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod("FindNearbyPopulationCenter",false)]
        public Address FindNearbyPopulationCenter(LatLon location, double maxDistance, uint minPopulation, double sizeFactor)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(()=>DataQuery.FindNearbyPopulationCenter(location, maxDistance, minPopulation, sizeFactor));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod("FindNearestLines", false)]
        public Line[] FindNearestLines(LatLon location, string tableName)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(()=>DataQuery.FindNearestLines(location, tableName));
        }

        /// <summary>
        /// Still registered under FindNearestLines, so clients sending a third simplificationLevel
        /// argument reach this overload and not the two-argument one.
        /// </summary>
        [Obsolete]
        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod("FindNearestLines", false)]
        public Line[] FindNearestLines(LatLon location, string tableName, double simplificationLevel)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(()=>DataQuery.FindNearestLines(location, tableName, simplificationLevel));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod("QueryIndex", false)]
        public GISObject[] QueryIndex(string index, object query)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryIndex(index, query));
        }
        
        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod("QueryIndex", false)]
        public GISObject[] QueryIndex(string index, string table, object query)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryIndex(index, table, query));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod("QueryIndex", false)]
        public GISObject[] QueryIndex(string index, QueryType condition, object query)
        {
            CheckAuthorization();
            // The overloads that take a condition but no simplificationLevel pass 0d, so they
            // behave like the full overload called with 0.
            return PerformDataQueryOperation(() => DataQuery.QueryIndex(index, condition, query, 0d));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod("QueryIndex", false)]
        public GISObject[] QueryIndex(string index, string table, QueryType condition, object query)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryIndex(index, table, condition, query, 0d));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod("QueryIndex", false)]
        public GISObject[] QueryIndex(string index, QueryType condition, object query, double simplificationLevel)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryIndex(index, condition, query, simplificationLevel));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Index)]
        [JsonRpcMethod("QueryIndex", false)]
        public GISObject[] QueryIndex(string index, string table, QueryType condition, object query, double simplificationLevel)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryIndex(index, table, condition, query, simplificationLevel));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod("QueryPolygons", false)]
        public Polygon[] QueryPolygons(BoundingBox bbox, string tableName)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryPolygons(bbox, tableName));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod("QueryPolygons", false)]
        public Polygon[] QueryPolygons(BoundingBox bbox, string tableName, double simplificationLevel)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryPolygons(bbox, tableName, simplificationLevel));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod("QueryPolygonsAtPoint", false)]
        public Polygon[] QueryPolygonsAtPoint(LatLon loc, string tableName)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryPolygonsAtPoint(loc, tableName));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod("QueryPolygonsAtPoint", false)]
        public Polygon[] QueryPolygonsAtPoint(LatLon loc, string tableName, double simplificationLevel)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryPolygonsAtPoint(loc, tableName, simplificationLevel));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod("QueryPoints", false)]
        public PointFeature[] QueryPoints(BoundingBox bbox, string tableName)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryPoints(bbox, tableName));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod("QueryLines", false)]
        public Line[] QueryLines(BoundingBox bbox, string tableName, double simplificationLevel)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryLines(bbox, tableName, simplificationLevel));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod("QueryLines", false)]
        public Line[] QueryLines(BoundingBox bbox, string tableName)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryLines(bbox, tableName));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod("QueryPoi", false)]
        public Poi[] QueryPoi(BoundingBox bbox, object[] type, string name)
        {
            CheckAuthorization();
            // A null type array passes null through to DataQuery. Each element is turned into text
            // with ToString and parsed without regard to case, so "restaurant" and "RESTAURANT"
            // give the same PoiType. A null element throws NullReferenceException, and an unknown
            // name throws ArgumentException. Both happen before PerformDataQueryOperation, so no
            // statistic is recorded, although CheckAuthorization has already counted the user's
            // query.
            PoiType[] poiTypes = null;

            if (type != null)
            {
                poiTypes = new PoiType[type.Length];
                for (var i = 0; i < type.Length; i++)
                {
                    poiTypes[i] = (PoiType)Enum.Parse(typeof(PoiType), type[i].ToString(), true);
                }
            }
            return PerformDataQueryOperation(() => DataQuery.QueryPoi(bbox, poiTypes, name));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod("QueryLinks", false)]
        public StreetLink[] QueryLinks(BoundingBox bbox)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryLinks(bbox));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Region)]
        [JsonRpcMethod("QueryLinksOnPath", false)]
        internal StreetLink[] QueryLinksOnPath(QueryLinksOnPathArgs args)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(()=>DataQuery.QueryLinksOnPath(args));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod("QueryConstraintsAtPoint", false)]
        public ConstraintLinks[] QueryConstraintsAtPoint(LatLon point)
        {
            CheckAuthorization();
            return PerformDataQueryOperation(() => DataQuery.QueryConstraintsAtPoint(point));
        }

        [Unobfuscated]
        [MaximumExpectedProcessingTime(MaxExpectedDataQueryTime_Point)]
        [JsonRpcMethod("QueryConstraintsAtLink", false)]
        public ConstraintLinks[] QueryConstraintsAtLink(LatLon[] points, long linkId)
        {
            CheckAuthorization();
            // Turns the long from the RPC back into the ulong that DataQuery expects. In an
            // unchecked context a negative value gets back the large id that was cast to long, so
            // -1 becomes ulong.MaxValue.
            return PerformDataQueryOperation(()=> DataQuery.QueryConstraintsAtLink(points, (ulong)linkId));
        }

        /// <summary>
        /// Runs the query and then calls GeoStreamStatistics.DataQueryPerformed. If the delegate
        /// throws, the exception propagates and nothing is recorded, so only successful queries are
        /// counted.
        /// </summary>
        private T PerformDataQueryOperation<T>(Func<T> dataQueryAction)
        {
            var res = dataQueryAction();
            GeoStreamStatistics.DataQueryPerformed();
            return res;
        }
	}
}
