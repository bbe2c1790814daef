using System;
using System.Web;
using System.Web.Services.Protocols;
using System.Net;
using System.Xml.Serialization;

using App.Geocoding;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Performs queries on GeoBase Index data
	/// </summary>
	public class DataQuery
	{
		#region Private Internal

		/// <summary>
		/// Zero is the simplification level used by every overload that omits one: labels, nearest
		/// polygons, nearest lines, index queries and polygon queries. Changing it changes the
		/// geometry all of those overloads return.
		/// </summary>
		internal const double DefaultSimplificationLevel = 0d;
		/// <summary>
		/// The pattern writes 'T' and 'Z' as literal characters. It marks a value as UTC only when
		/// the DateTime being formatted already holds UTC time; it does not convert anything.
		/// </summary>
		internal const string UtcTimestampFormat = "yyyy-MM-ddTHH:mm:ssZ";

		#endregion

		#region Speed Limits

		[Internal.Unobfuscated]
		public static SpeedLimit QuerySpeedLimit(LatLon location, VehicleSpec spec)
		{
			// double.MaxValue is passed as the heading when the caller gives none. Keep this
			// sentinel unchanged, because both backends receive it as the heading argument.
			return QuerySpeedLimit(location, double.MaxValue, spec, DateTime.UtcNow);
		}

		[Internal.Unobfuscated]
		public static SpeedLimit QuerySpeedLimit(LatLon location, VehicleSpec spec, DateTime time)
		{
			// This uses the same double.MaxValue "no heading" sentinel as the overload above. Only
			// the time comes from the caller here.
			return QuerySpeedLimit(location, double.MaxValue, spec, time);
		}

		[Internal.Unobfuscated]
		public static SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec)
		{
			// The time defaults to DateTime.UtcNow, which is read at the moment of the call, so
			// two calls made a moment apart can be evaluated against different times.
			return QuerySpeedLimit(location, heading, spec, DateTime.UtcNow);
		}

		/// <summary>
		/// Query speed limit from a given Vehicle location using a specific VehicleSpec query
		/// </summary>
		/// <param name="location">Vehicle Location</param>
		/// <param name="spec">Vehicle Specification extra</param>
		/// <returns>Speed limit if vehicle spec id flag is set of VehicleSpeed.Unlimited</returns>
		[Internal.Unobfuscated]
		public static SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec, DateTime time)
		{
			// Repository.UsingGeoStream is read again on every call and never cached here, so a
			// change to the repository setting takes effect on the next query. Every dispatching
			// method below follows the same rule: the streaming client when it is set, otherwise
			// the on-device data.
			if (Repository.UsingGeoStream)
				return DataQueryClient.QuerySpeedLimit(location, heading, spec, time);

			// Calculate the Vehicle Speed Limit
			return OfflineDataQuery.QuerySpeedLimit(location, heading, spec, time);
		}

		/// <summary>
		/// Query speed limit from a given Vehicle location using a specific VehicleSpec query
		/// </summary>
		/// <param name="location">Vehicle Location</param>
		/// <param name="spec">Vehicle Specification extra</param>
		/// <returns>Speed limit if vehicle spec id flag is set of VehicleSpeed.Unlimited</returns>
		[Internal.Unobfuscated]
		public static SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec, DateTime time, RegionalSpeedLimits.RegionalSpeedLimitProfile limits)
		{
			// A caller-supplied regional speed limit profile is honoured only by the on-device
			// data. In streaming mode this overload always throws NotSupportedException and never
			// falls back to the default limits.
			if (Repository.UsingGeoStream)
				throw new NotSupportedException("Calling QueryVehicleSpeedLimit with a custom RegionalSpeedLimit is " + 
					"not supported when using a GeoStreamRepository");

			// Calculate the Vehicle Speed Limit
			return OfflineDataQuery.QuerySpeedLimit(location, heading, spec, time, limits);
		}

		#endregion

		#region Query Labels

		/// <summary>
		/// Queries the given BoundingBox in the Labels database the specified table. 
		/// </summary>
		/// <param name="bbox">BoundingBox to search in</param>
		/// <param name="tablename">GeoBase Table Name</param>
		/// <returns>Returns the list of all labels within the given BoundingBox</returns>
		[Internal.Unobfuscated]
		internal static LabelFeature[] QueryLabels(BoundingBox bbox, string tablename)
		{
			return QueryLabels(bbox, tablename, DefaultSimplificationLevel);
		}

		[Internal.Unobfuscated]
		internal static LabelFeature[] QueryLabels(BoundingBox bbox, string tablename, double simpMeters)
		{
			// In streaming mode labels are never queried. An empty array is returned rather than
			// null, so callers can loop over it safely, but they cannot tell "no labels here"
			// apart from "labels not available".
			if (Repository.UsingGeoStream)
				return new LabelFeature[0];

			return OfflineDataQuery.QueryLabels(bbox, tablename, simpMeters);
		}

		#endregion

		#region Static Functions

		/// <summary>
		/// Queries the nearest Street to the the given location with the given address.  This method 
		/// will correct mistakes in the address and return a query that was accurate to the location
		/// given.  This method should be used on breadcrumb events.
		/// 
		/// If an empty string for the address is sent in, the nearest line is returned.
		/// </summary>
		/// <param name="location">Yout GPS Location</param>
		/// <param name="address">The address that was given by the GPS reciever</param>
		/// <returns>The street that was nearest to the give location</returns>
		public static CorrectedLocation GetCorrectedLocation(LatLon location, string address)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.GetCorrectedLocation(location, address);

			return OfflineDataQuery.GetCorrectedLocation(location, address);
		}

		/// <summary>
		/// Queries the nearest Street to the the given location with the given address.  This method 
		/// will correct mistakes in the address and return a query that was accurate to the location
		/// given.  This method should be used on breadcrumb events.
		/// 
		/// If an empty string for both address parts is sent in, the nearest line is returned.
		/// </summary>
		/// <param name="location">Yout GPS Location</param>
		/// <param name="streetNumber">The street number that was given by the GPS reciever</param>
		/// <param name="streetName">The street name that was given by the GPS reciever</param>
		/// <returns>The street that was nearest to the give location</returns>
        public static CorrectedLocation GetCorrectedLocation(LatLon location, string streetNumber, string streetName)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.GetCorrectedLocationWithHint(location, streetNumber, streetName);

			return OfflineDataQuery.GetCorrectedLocationWithHint(location, streetNumber, streetName);
		}

		/// <summary>
		/// Queries the given BoundingBox in the roads database.  A minmum StreetType 
		/// can be specified using the "type" parameter
		/// </summary>
		/// <param name="bbox">BoundingBox to search in</param>
		/// <param name="type">Minumum Streettype.  If null, ignored.</param>
		/// <returns>All Streets in the bounding box.</returns>
                public static Street[]   QueryStreets(BoundingBox bbox, StreetType type)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryStreetsInBox(bbox, type);

			// The on-device query takes bbox.Rectangle, while the streaming client takes the
			// BoundingBox itself. Keep the two arguments different if either side changes.
			return OfflineDataQuery.QueryStreetsInBox(bbox.Rectangle, type);
		}


		/// <summary>
		/// Queries an assortment of discreet locations for the street that they are on
		/// </summary>
		/// <param name="points">An array of points to be queried</param>
		/// <param name="type">Filter query on road type</param>
		/// <returns>An array of line features</returns>
		[Internal.Unobfuscated]
		internal static Street[] QueryStreets(LatLon[] points, StreetType type)
		{
			// Z levels are stripped from every point before either backend sees them, so both
			// paths match streets on latitude and longitude only. The parameter is reassigned, so
			// the dispatch below always uses the flattened points and never the caller's
			// originals.
			points = ArrayUtils.ConvertAll<LatLon, LatLon>(points, delegate(LatLon point)
			{
				return point.WithNoZLevel;
			});
			if (Repository.UsingGeoStream)
			{
				return DataQueryClient.QueryStreetsAtPoints(points, type);
			}

			return OfflineDataQuery.QueryStreetsAtPoints(points, type);
			
		}


		/// <summary>
		/// Queries the Polygons database for the nearest polygons to a given location
		/// </summary>
		/// <param name="location">User's location</param>
		/// <param name="tableName">Polygon Database</param>
		/// <returns>Nearest Polygons</returns>
        public static Polygon[] FindNearestPolygons(LatLon location, string tableName)
        {
            return FindNearestPolygons(location, tableName, DefaultSimplificationLevel);
        }

		/// <summary>
		/// Queries the Polygons database for the nearest polygons to a given location
		/// </summary>
		/// <param name="location">User's location</param>
		/// <param name="tableName">Polygon Database</param>
		/// <param name="simplificationLevel">
		/// Determines to which level the returned polygons are simplified before being returned.  
		/// The higher the smplification level is set the less simplification will be done, therefore
		/// the lower the simplification level the greater the simplification. In another words if set
		/// to ~5, it will return very accurate polygons. If set to greater the ~500 it may return inaccurate polygons.
		/// </param>
		/// <returns>Nearest Polygons</returns>
		public static Polygon[] FindNearestPolygons(LatLon location, string tableName, double simplificationLevel)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.FindNearestPolygons(location, tableName, simplificationLevel);
			return OfflineDataQuery.FindNearestPolygons(location, tableName, simplificationLevel);
		}

		/// <summary>
		/// Queries the Lines database for the nearest lines to a given location
		/// </summary>
		/// <param name="location">User's location</param>
		/// <param name="tableName">Lines Database</param>
		/// <returns>Nearest Lines</returns>
		public static Line[] FindNearestLines(LatLon location, string tableName)
		{
            return FindNearestLines(location, tableName, DefaultSimplificationLevel);
		}

		///<summary>
        ///Queries the Lines database for the nearest lines to a given location
		///</summary>
		/// <param name="location">User's location</param>
		/// <param name="tableName">Lines Database</param>
		/// <param name="simplificationLevel">
		/// Determines to which level the returned lines are simplified before being returned. The higher the 
		/// smplification level is set the less simplification will be done, therefore the lower the simplification
		/// level the greater the simplification. In another words if set to ~5, it will return very accurate lines. 
		/// If set to greater the ~500 it may return inaccurate line.
		/// </param>
		/// <returns>Nearest Lines</returns>
		public static Line[] FindNearestLines(LatLon location, string tableName, double simplificationLevel)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.FindNearestLines(location, tableName, simplificationLevel);

			return OfflineDataQuery.FindNearestLines(location, tableName, simplificationLevel);
		}

		/// <summary>
        /// Queries the Points database for the nearest points to a given location
		/// </summary>
		/// <param name="location">User's location</param>
        /// <param name="tableName">Points Collection Database</param>
		/// <returns>Nearest Points</returns>
        public static PointFeature[] FindNearestPoints(LatLon location, string tableName)
		{
			if (Repository.UsingGeoStream)
                return DataQueryClient.FindNearestPoints(location, tableName);

            // The on-device point query takes an extra unsigned argument that is fixed at 0u here.
            // The streaming call has no matching argument, so this value has no effect in
            // streaming mode.
            return OfflineDataQuery.FindNearestPoints(location, tableName, 0u);
		}

		/// <summary>
		/// Queries the population database for the nearest address within a given distance.
		/// </summary>
		/// <param name="location">The user's location.</param>
		/// <param name="maxDistanceMeters">The maximum distance to search within.</param>
		/// <param name="minPopulation">The minimum population of the population center to select.</param>
		/// <returns>The nearest Populatio center Address, or null if no population centers are within the given distance.</returns>
		public static Address FindNearbyPopulationCenter(LatLon location, double maxDistanceMeters, uint minPopulation)
		{
			// This overload passes a size factor of 0d to either backend, so it is the same as
			// calling the four-argument overload with sizeFactor set to zero.
			if (Repository.UsingGeoStream)
				return DataQueryClient.FindNearbyPopulationCenter(location, maxDistanceMeters, minPopulation, 0d);

			return OfflineDataQuery.FindNearbyPopulationCenter(location, maxDistanceMeters, minPopulation, 0d);
		}

		/// <summary>
		/// Queries the population database for the nearest address within a given distance.
		/// </summary>
		/// <param name="location">The user's location.</param>
		/// <param name="maxDistanceMeters">The maximum distance to search within.</param>
		/// <param name="minPopulation">The minimum population of the population center to select.</param>
		/// <param name="sizeFactor">
		/// The size factor used in conjunction with population query. 
		/// This is a measurement of distance which has the property that 
		/// one centre twice the distance away with half the population will be preferred over one closer.
		/// </param>
		/// <returns>The nearest Populatio center Address, or null if no population centers are within the given distance.</returns>
		public static Address FindNearbyPopulationCenter(LatLon location, double maxDistanceMeters, uint minPopulation, double sizeFactor)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.FindNearbyPopulationCenter(location, maxDistanceMeters, minPopulation, sizeFactor);

			return OfflineDataQuery.FindNearbyPopulationCenter(location, maxDistanceMeters, minPopulation, sizeFactor);
		}

        /// <summary>
        /// A Query Index Operation is used to pull individual records from tables based on the index values.
        /// It is used to query most of the features in the road network database that hold specific attributes.
        /// 
        /// Let's say we had a table which holds different types of grounds by their id numbers and we wanted 
        /// to get all the ids that are LESS_THAN_OR_EQUAL_TO 5 (&lt;= 5). A query index operation could be done
        /// on the given index file using the following parameters:
        /// 
        /// Parameter       Value
        /// ------------------------------------
        /// filename        id.dbx
        /// condition       QueryType.LESS_THAN_OR_EQUALS
        /// query           5
        /// 
        /// QueryType.EQUALS is a sub of the condition &lt;= 5, so will be made aware of the answers as well.
        /// 
        /// WARNING: Not all table data is mapped to the indexes.  Only the most commonly queried items 
        /// in the table are mapped.  For example a geometry index would be common to search, a height field 
        /// would be rare.  
        /// </summary>
        /// <param name="index">Name of the index to be queried (e.g id.dbx).</param>
        /// <param name="query">Query to be used on the given index (e.g. 5).</param>
        /// <returns>An array of line or polygon objects</returns>
        public static GISObject[] QueryIndex(string index, object query)
        {
            // When no condition is given, an index query is an exact match (QueryType.EQUALS). The
            // table is left null and the default simplification level is used.
            return QueryIndex(index, QueryType.EQUALS, query);
        }

        /// <summary>
        /// A Query Index Operation is used to pull individual records from tables based on the index values.
        /// It is used to query most of the features in the road network database that hold specific attributes.
        /// 
        /// Let's say we had a table which holds different types of grounds by their id numbers and we wanted 
        /// to get all the ids that are LESS_THAN_OR_EQUAL_TO 5 (&lt;= 5). A query index operation could be done
        /// on the given index file using the following parameters:
        /// 
        /// Parameter       Value
        /// ------------------------------------
        /// filename        id.dbx
        /// condition       QueryType.LESS_THAN_OR_EQUALS
        /// query           5
        /// 
        /// QueryType.EQUALS is a sub of the condition &lt;= 5, so will be made aware of the answers as well.
        /// 
        /// WARNING: Not all table data is mapped to the indexes.  Only the most commonly queried items 
        /// in the table are mapped.  For example a geometry index would be common to search, a height field 
        /// would be rare.  
        /// </summary>
        /// <param name="index">Name of the index to be queried (e.g id.dbx).</param>
        /// <param name="table">The name of the geobase table to search within.</param>
        /// <param name="query">Query to be used on the given index (e.g. 5).</param>
        /// <returns>An array of line or polygon objects</returns>
        public static GISObject[] QueryIndex(string index, string table, object query)
        {
            return QueryIndex(index, table, QueryType.EQUALS, query);
        }

        /// <summary>
        /// A Query Index Operation is used to pull individual records from tables based on the index values.
        /// It is used to query most of the features in the road network database that hold specific attributes.
        /// 
        /// Let's say we had a table which holds different types of grounds by their id numbers and we wanted 
        /// to get all the ids that are LESS_THAN_OR_EQUAL_TO 5 (&lt;= 5). A query index operation could be done
        /// on the given index file using the following parameters:
        /// 
        /// Parameter       Value
        /// ------------------------------------
        /// filename        id.dbx
        /// condition       QueryType.LESS_THAN_OR_EQUALS
        /// query           5
        /// 
        /// QueryType.EQUALS is a sub of the condition &lt;= 5, so will be made aware of the answers as well.
        /// 
        /// WARNING: Not all table data is mapped to the indexes.  Only the most commonly queried items 
        /// in the table are mapped.  For example a geometry index would be common to search, a height field 
        /// would be rare.  
        /// </summary>
        /// <param name="index">Name of the index to be queried (e.g id.dbx).</param>
        /// <param name="condition">Type of query (e.g &lt;= 5).</param>
        /// <param name="query">Query to be used on the given index (e.g. 5).</param>
        /// <returns>An array of line or polygon objects</returns>
        public static GISObject[] QueryIndex(string index, QueryType condition, object query)
        {
            // A null table is passed through unchanged to both backends as "no table given". Only
            // the overloads that take a table argument ever supply one.
            return QueryIndex(index, null, condition, query, DefaultSimplificationLevel);
        }

        /// <summary>
        /// A Query Index Operation is used to pull individual records from tables based on the index values.
        /// It is used to query most of the features in the road network database that hold specific attributes.
        /// 
        /// Let's say we had a table which holds different types of grounds by their id numbers and we wanted 
        /// to get all the ids that are LESS_THAN_OR_EQUAL_TO 5 (&lt;= 5). A query index operation could be done
        /// on the given index file using the following parameters:
        /// 
        /// Parameter       Value
        /// ------------------------------------
        /// filename        id.dbx
        /// condition       QueryType.LESS_THAN_OR_EQUALS
        /// query           5
        /// 
        /// QueryType.EQUALS is a sub of the condition &lt;= 5, so will be made aware of the answers as well.
        /// 
        /// WARNING: Not all table data is mapped to the indexes.  Only the most commonly queried items 
        /// in the table are mapped.  For example a geometry index would be common to search, a height field 
        /// would be rare.  
        /// </summary>
        /// <param name="table">The name of the geobase table to search within.</param>
        /// <param name="index">Name of the index to be queried (e.g id.dbx).</param>
        /// <param name="condition">Type of query (e.g &lt;= 5).</param>
        /// <param name="query">Query to be used on the given index (e.g. 5).</param>
        /// <returns>An array of line or polygon objects</returns>
        public static GISObject[] QueryIndex(string index, string table, QueryType condition, object query)
        {
            return QueryIndex(index, table, condition, query, DefaultSimplificationLevel);
        }

        /// <summary>
        /// A Query Index Operation is used to pull individual records from tables based on the index values.
        /// It is used to query most of the features in the road network database that hold specific attributes.
        /// 
        /// Let's say we had a table which holds different types of grounds by their id numbers and we wanted 
        /// to get all the ids that are LESS_THAN_OR_EQUAL_TO 5 (&lt;= 5). A query index operation could be done
        /// on the given index file using the following parameters:
        /// 
        /// Parameter       Value
        /// ------------------------------------
        /// filename        id.dbx
        /// condition       QueryType.LESS_THAN_OR_EQUALS
        /// query           5
        /// 
        /// QueryType.EQUALS is a sub of the condition &lt;= 5, so will be made aware of the answers as well.
        /// 
        /// WARNING: Not all table data is mapped to the indexes.  Only the most commonly queried items 
        /// in the table are mapped.  For example a geometry index would be common to search, a height field 
        /// would be rare.  
        /// </summary>
        /// <param name="index">Name of the index to be queried (e.g id.dbx).</param>
        /// <param name="condition">Type of query (e.g &lt;= 5).</param>
        /// <param name="query">Query to be used on the given index (e.g. 5).</param>
        /// <param name="simplificationLevel">
        /// Determines to which level the returned lines or polygons are simplified before being returned. The higher the simplification level 
        /// is set, the less simplification will be done, therefore the lower the simplification level the greater the simplification. 
        /// In another words if set to ~5, it will return very accurate lines/polygons. If set to greater the ~500 it may return 
        /// inaccurate lines/polygons.
        /// </param>
        /// <returns>An array of line or polygon objects</returns>
        public static GISObject[] QueryIndex(string index, QueryType condition, object query, double simplificationLevel)
        {
            // This overload also passes a null table; only the simplification level comes from the
            // caller.
            return QueryIndex(index, null, condition, query, simplificationLevel);
        }

        /// <summary>
        /// A Query Index Operation is used to pull individual records from tables based on the index values.
        /// It is used to query most of the features in the road network database that hold specific attributes.
        /// 
        /// Let's say we had a table which holds different types of grounds by their id numbers and we wanted 
        /// to get all the ids that are LESS_THAN_OR_EQUAL_TO 5 (&lt;= 5). A query index operation could be done
        /// on the given index file using the following parameters:
        /// 
        /// Parameter       Value
        /// ------------------------------------
        /// filename        id.dbx
        /// condition       QueryType.LESS_THAN_OR_EQUALS
        /// query           5
        /// 
        /// QueryType.EQUALS is a sub of the condition &lt;= 5, so will be made aware of the answers as well.
        /// 
        /// WARNING: Not all table data is mapped to the indexes.  Only the most commonly queried items 
        /// in the table are mapped.  For example a geometry index would be common to search, a height field 
        /// would be rare.  
        /// </summary>
        /// <param name="table">The name of the geobase table to search within.</param>
        /// <param name="index">Name of the index to be queried (e.g id.dbx).</param>
        /// <param name="condition">Type of query (e.g &lt;= 5).</param>
        /// <param name="query">Query to be used on the given index (e.g. 5).</param>
        /// <param name="simplificationLevel">
        /// Determines to which level the returned lines or polygons are simplified before being returned. The higher the simplification level 
        /// is set, the less simplification will be done, therefore the lower the simplification level the greater the simplification. 
        /// In another words if set to ~5, it will return very accurate lines/polygons. If set to greater the ~500 it may return 
        /// inaccurate lines/polygons.
        /// </param>
        /// <returns>An array of line or polygon objects</returns>
        public static GISObject[] QueryIndex(string index, string table, QueryType condition, object query, double simplificationLevel)
        {
			// All index query overloads end here, so this is the only place where index queries
			// choose a backend.
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryIndexOnLayer(index, table, condition, query, simplificationLevel);
			return OfflineDataQuery.QueryIndexOnLayer(index, table, condition, query, simplificationLevel);
        }

        /// <summary>
        /// Queries the Polygons database for the polygons in a given bounding box
        /// </summary>
        /// <param name="bbox">User's location</param>
        /// <param name="tableName">Polygon Database</param>
        /// <returns>Nearest Polygons</returns>
        public static Polygon[] QueryPolygons(BoundingBox bbox, string tableName)
        {
            return QueryPolygons(bbox, tableName, DefaultSimplificationLevel);
        }

        /// <summary>
        /// Queries the Polygons database for the polygons in a given bounding box
        /// </summary>
        /// <param name="bbox">User's location</param>
        /// <param name="tableName">Polygon Database (see the Database enum)</param>
        /// <param name="simplificationLevel">
        /// Determines to which level the returned polygons are simplified before being returned.  
        /// The higher the smplification level is set the less simplification will be done, therefore
        /// the lower the simplification level the greater the simplification. In another words if set
        /// to ~5, it will return very accurate polygons. If set to greater the ~500 it may return 
		/// inaccurate polygons.
        /// </param>
        /// <returns>Polygons in the given BoundingBox</returns>
		public static Polygon[] QueryPolygons(BoundingBox bbox, string tableName, double simplificationLevel)
		{
			
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryPolygons(bbox, tableName, simplificationLevel);
			return OfflineDataQuery.QueryPolygons(bbox, tableName, simplificationLevel);
		}

        /// <summary>
        /// Queries the Polygons database at a given location
        /// </summary>
        /// <param name="loc">User's location</param>
        /// <param name="tableName">Polygon Database (see the Database enum)</param>
        /// <returns>Polygons at the given location</returns>
		public static Polygon[] QueryPolygonsAtPoint(LatLon loc, string tableName)
		{
			return QueryPolygonsAtPoint(loc, tableName, DefaultSimplificationLevel);
		}

		/// <summary>
		/// Queries the Polygons database at a given location
		/// </summary>
		/// <param name="loc">User's location</param>
		/// <param name="tableName">Polygon Database</param>
		/// <param name="simplificationLevel">
		/// Determines to which level the returned polygons are simplified before being returned.  
		/// The higher the smplification level is set the less simplification will be done, therefore
		/// the lower the simplification level the greater the simplification. In another words if set
		/// to ~5, it will return very accurate polygons. If set to greater the ~500 it may return 
		/// inaccurate polygons.
		/// </param>
		/// <returns>Polygons at the given location</returns>
		public static Polygon[] QueryPolygonsAtPoint(LatLon loc, string tableName, double simplificationLevel)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryPolygonsAtPoint(loc, tableName, simplificationLevel);
			return OfflineDataQuery.QueryPolygonsAtPoint(loc, tableName, simplificationLevel);
		}

        /// <summary>
        /// Queries the Point database for points in a given bounding box
        /// </summary>
        /// <param name="bbox">User's location</param>
        /// <param name="tableName">Points Collection Database</param>
        /// <returns>Points in the given BoundingBox</returns>
        public static PointFeature[] QueryPoints(BoundingBox bbox, string tableName)
        {
            if (Repository.UsingGeoStream)
                return DataQueryClient.QueryPoints(bbox, tableName);

            // The fixed 0u mirrors FindNearestPoints: only the on-device query receives this extra
            // argument.
            return OfflineDataQuery.QueryPoints(bbox, tableName, 0u);
        }

		/// <summary>
		/// Queries the Line database for lines in a given bounding box
		/// </summary>
		/// <param name="bbox">User's location</param>
		/// <param name="tableName">Lines Collection Database</param>
		/// <returns>Lines in the given BoundingBox</returns>
		public static Line[] QueryLines(BoundingBox bbox, string tableName, double simplificationLevel)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryLines(bbox, tableName, simplificationLevel);

			return OfflineDataQuery.QueryLines(bbox, tableName, simplificationLevel);
		}

		/// <summary>
		/// Queries the Line database for lines in a given bounding box
		/// </summary>
		/// <param name="bbox">User's location</param>
		/// <param name="tableName">Lines Collection Database</param>
		/// <returns>Lines in the given BoundingBox</returns>
		public static Line[] QueryLines(BoundingBox bbox, string tableName)
		{
			// The simplification level is fixed at 0d, the same value as
			// DefaultSimplificationLevel, but it is written out literally rather than taken from
			// the constant.
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryLines(bbox, tableName, 0d);
			// The on-device path is given the same literal 0d, so both backends receive an
			// identical simplification level.
			return OfflineDataQuery.QueryLines(bbox, tableName, 0d);
		}



        /// <summary>
        /// Queries the Poi(Point Of Interest) database for all the POI records in a given
        /// bounding box.  There is currently no query options available.  QueryPoi() will return
        /// all of the records in the given bounding box
        /// </summary>
        /// <param name="bbox">User's location</param>
        /// <returns>Points Of Interests (POI) in the given BoundingBox</returns>
		public static Poi[] QueryPoi(BoundingBox bbox)
		{
			// A null type array and a null name substring are forwarded as they are. The cast to
			// PoiType[] selects this overload's type parameter for the null.
			return QueryPoi(bbox, (PoiType[])null, null);
		}

        /// <summary>
        /// Queries the Poi(Point Of Interest) database for all the POI records within the range of the query
        /// parameters given. Queries on the name of the given POI.  The "type" of Poi can be filtered using
        /// the Poi.Category sctructure
        /// </summary>
        /// <param name="bbox">User's location</param>
        /// <param name="type">Poi Category type</param>
        /// <param name="nameSubstring">
        /// Poi Record name that the query is based on 
        /// (e.g. "Longitude, Inc." will return the longitude Inc. POI record)
        /// </param>
        /// <returns>Points Of Interests (POI) in the given BoundingBox</returns>
		public static Poi[] QueryPoi(BoundingBox bbox, PoiType[] type, string nameSubstring)
		{
			// The type array and name filter are passed through unchanged, so any null handling is
			// left to the backend that receives them.
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryPoi(bbox, type, nameSubstring);
			return OfflineDataQuery.QueryPoi(bbox, type, nameSubstring);
		}

		/// <summary>
		/// The callback returns one of these values for each Poi. Stop ends the query early.
		/// Continue and Skip are both values the incremental query accepts, and their effect is
		/// decided by OfflineDataQuery. The numeric values are explicit, so keep them fixed if they
		/// are stored or compared as integers.
		/// </summary>
		internal enum PoiCallbackResult
		{
			Continue = 0,
			Stop = 1,
			Skip = 2
		};
		
		/// <summary>
		/// Poi query which allows results to be processed using a callback for each level of simplification.
		/// Callback return value determines whether to continue processing or terminate the query early.
		/// </summary>
		/// <param name="bbox">Defining the BoundBox to search with in</param>
		/// <param name="type">Poi Types</param>
		/// <param name="nameSubstring">Name criteria</param>
		/// <param name="countries">Countries</param>
		/// <param name="resultsCallback">Callback to gather the results - its return value controls how the query proceeds</param>
		/// <param name="maxPoiReturn">The maximum number of Poi which should be returned from the query</param>
		internal static Poi[] QueryPoiIncremental( BoundingBox bbox, PoiType[] type,
			string nameSubstring, Country[] countries, Func<Poi, PoiCallbackResult> resultsCallback, int maxPoiReturn)
		{

            // The incremental callback query exists only for on-device data. In streaming mode it
            // always throws NotSupportedException, before the callback is ever invoked.
            if (Repository.UsingGeoStream)
                throw new NotSupportedException("Calling QueryPoi with an incremental callback is " + 
                    "not supported when using a GeoStreamRepository");

			// The countries filter, the callback and maxPoiReturn are used only on this path; none
			// of them has a streaming counterpart.
			return OfflineDataQuery.QueryPoiIncremental(bbox, type, nameSubstring, countries, resultsCallback, maxPoiReturn);
		}

		/// <summary>
		/// Begins an asynchronous query for Poi's in the given bounding box.
		/// </summary>
		/// <param name="bbox">The bounding box to search within.</param>
		/// <param name="type">The Poi types to search for.</param>
		/// <param name="nameSubstring">Substring to search for within the name of the Poi</param>
		/// <param name="resultsCallback">Callback to be executed once the query results have become available.</param>
		/// <param name="state"> user-provided object that distinguishes this particular asynchronous read request from other requests</param>
        /// <returns>An IAsyncResult that references the asynchronous query operation.</returns>
		public static IAsyncResult BeginQueryPoi(BoundingBox bbox, PoiType[] type, string nameSubstring,
			AsyncCallback resultsCallback, Object state )
		{
			// The callback and state are captured in the result before the search starts, so they
			// are in place even if the search finishes at once.
			PoiAsyncResult result = new PoiAsyncResult( resultsCallback, state);

			// The search is started before the handle is returned. The caller must pass this same
			// object to EndQueryPoi or one of the abort methods.
			result.DoPoiAsyncSearch( bbox, type, nameSubstring );
			// The handle is returned as an IAsyncResult, and EndQueryPoi and the abort methods
			// cast it back to PoiAsyncResult.
			return result;
		}

		/// <summary>
		/// Completes asychronous operations.  If the query is not complete, this function will not
		/// return until the query is done.
		/// </summary>
		/// <param name="handle">The IAsyncResult refereced by the BeginQueryPoi function.</param>
		/// <param name="searchComplete">out value.  Is true if the entire query is complete.  Is false if the query has been aborted early or exceeds the maximum number of poi allow per loop </param>
		/// <returns>
		/// The array of Points of Interest that satisfy the conditions set
		/// in the BeginQueryPoi function.
		/// </returns>
		public static Poi[] EndQueryPoi( IAsyncResult handle, out bool searchComplete)
		{
			// An 'as' cast is used so that a null handle, or an IAsyncResult that did not come
			// from BeginQueryPoi, becomes InvalidAsyncResult instead of InvalidCastException or
			// NullReferenceException.
			PoiAsyncResult args = handle as PoiAsyncResult;
			if (args == null)
			{
				throw new Exceptions.InvalidAsyncResult("IAsyncResult object not a valid Poi query");
			}

            // searchComplete is false when the query was aborted or hit the per-loop Poi limit. In
            // that case the returned array may be only part of the full result.
            Poi[] results = args.GetPoiResults(out searchComplete);

            return results;
		}

		/// <summary>
		/// Aborts the asynchronous query and waits for its completion.  A call to EndQueryPoi must be made as well.
		/// </summary>
		/// <param name="handle">The IAsyncResult refereced by the BeginQueryPoi function.</param>
		public static void AbortQueryPoi( IAsyncResult handle )
		{
			// This is the same handle check as in EndQueryPoi, so that every Poi async entry point
			// rejects foreign handles in the same way.
			PoiAsyncResult args = handle as PoiAsyncResult;
			if (args == null)
			{
				throw new Exceptions.InvalidAsyncResult("IAsyncResult object not a valid Poi query");
			}
            // Passing true makes this call wait for the query to finish aborting. EndQueryPoi must
            // still be called afterwards to collect the results.
            args.AbortQueryPoi(true);
        }

        /// <summary>
        /// Aborts the asynchronous query and returns once the query has been aborted.  A call to EndQueryPoi must be made as well.
        /// </summary>
        /// <param name="handle">The IAsyncResult refereced by the BeginQueryPoi function.</param>
        public static void AbortQueryPoiAsynchronously(IAsyncResult handle)
        {
            PoiAsyncResult args = handle as PoiAsyncResult;
            if (args == null)
            {
                throw new Exceptions.InvalidAsyncResult("IAsyncResult object not a valid Poi query");
            }
            // Passing false is the only difference from AbortQueryPoi. The caller must still call
            // EndQueryPoi, which waits if the query has not yet stopped.
            args.AbortQueryPoi(false);
        }

		/// <summary>
		/// Queries the road network database for all the road segments that make up
		/// logical streets for the given bounding box.
		/// </summary>
		/// <param name="bbox">The bounding box to query within.</param>
		/// <returns>All road segments within the bounding box.</returns>
		public static StreetLink[] QueryLinks(BoundingBox bbox)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryLinks(bbox);

			// As in QueryStreets, the on-device path is given bbox.Rectangle and the streaming
			// path the whole BoundingBox.
			return OfflineDataQuery.QueryLinks(bbox.Rectangle);
		}


		/// <summary>
		/// Queries the road network database for all the road segments that make up
		/// logical streets along the supplied path.
		/// </summary>
		/// <param name="request">
		/// Represents a query for all links on a path.  You can choose to return only links on the path, or only the outlink closest to each node.
		/// </param>
		/// <returns>The road segments within the bounding box.</returns>
		internal static StreetLink[] QueryLinksOnPath(QueryLinksOnPathArgs request)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryLinksOnPath(request);

			// The on-device path unpacks the request into origin, links and search type. Any other
			// fields of the request reach only the streaming client.
			return OfflineDataQuery.QueryLinksOnPath(request.Origin, request.Links, request.Type);
		}

		/// <summary>
		/// Queries the road network database for all the road segments that make up
		/// logical streets along the supplied path.
		/// </summary>
		/// <param name="origin">
		/// The first point of the first link.
		/// </param>
		/// <param name="links">
		/// The Id's of the links to match.  The order is important.
		/// </param>
		/// <returns>
		/// The links in the path, ignoring outlinks.  Therefore the number of return
		/// links may be less than the number passed in.
		/// </returns>
		internal static StreetLink[] QueryLinksOnPath(LatLon origin, ulong[] links)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryLinksOnPathBetween(origin, links);

			// The search type is fixed to SearchPathOnly, so outlinks are dropped and the result
			// can be shorter than the links array. For example, five link ids can come back as
			// four links.
			return OfflineDataQuery.QueryLinksOnPath(origin, links, QueryLinksOnPathArgs.SearchType.SearchPathOnly);
		}

		/// <summary>
		/// Performs a bulk linking query.  Allows the fast linking of bounding boxes.
		/// </summary>
		/// <param name="bboxes">The boxes to search for links.</param>
		/// <returns>
		/// An array of StreetLink's matching those query boxes.  Array lengths will 
		/// match bboxes.Length.
		/// </returns>
		public static StreetLink[][] BulkQueryLinks(BoundingBox[] bboxes)
		{
			// The batch size equals the number of boxes, so everything is sent as a single batch.
			// A null array throws NullReferenceException here, before any backend is chosen.
			return BulkQueryLinks(bboxes, bboxes.Length);
		}

		/// <summary>
		/// Peforms a bulk linking query.  Allows the fast linking of bounding boxes.
		/// </summary>
		/// <param name="bboxes">The boxes to search for links.</param>
		/// <param name="batchSize">
		/// Internally large numbers of bounding boxes are split into batches of smaller
		/// size.  This parameter is the size of those batches.
		/// </param>
		/// <returns>
		/// An array of StreetLink's matching tho those query boxes.  Array lengths will 
		/// match bboxes.Length.
		/// </returns>
		public static StreetLink[][] BulkQueryLinks(BoundingBox[] bboxes, int batchSize)
		{
			// batchSize matters only to the streaming client; the on-device path below does not
			// use it.
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryLinksBatch(bboxes, batchSize);

			// On-device data has no batch call, so each box is queried separately through
			// QueryLinks. The result keeps the order and length of bboxes, so result[i] belongs to
			// bboxes[i].
			return ArrayUtils.ConvertAll<BoundingBox, StreetLink[]>(bboxes, delegate(BoundingBox bbox)
			{
				return DataQuery.QueryLinks(bbox);
			});

		}


		/// <summary>
		/// Queries the given location for nodes higher than thresholdOffezen.
		/// </summary>
		/// <param name="point">Query Point</param>
		/// <returns>Array of nodes in the range of the given point</returns>
		public static ConstraintLinks[] QueryConstraintsAtPoint(LatLon point)
		{
			// Streaming and on-device queries receive the same point unchanged.
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryConstraintsAtPoint(point);

			return OfflineDataQuery.QueryConstraintsAtPoint(point);
		}

		/// <summary>
		/// Queries the given link with a collection of points for all the attached nodes along
		/// the way.
		/// </summary>
		/// <param name="points">Query points for the given link</param>
		/// <param name="linkId">Link Id to be queried</param>
		/// <returns>Array of constraintLinks at each node</returns>
		public static ConstraintLinks[] QueryConstraintsAtLink(LatLon[] points, ulong linkId)
		{
			if (Repository.UsingGeoStream)
				return DataQueryClient.QueryConstraintsAtLink(points, linkId );

			return OfflineDataQuery.QueryConstraintsAtLink(points, linkId);
		}

		/// <summary>
		/// Queries the given link with a int[]. The int[] should be the points of the given link.  This method will query the 
		/// database for all the attached notes along the way.
		/// </summary>
		/// <param name="link">Link to be queried</param>
		/// <returns>Array of constraintLinks along the given Link</returns>
		public static ConstraintLinks[] QueryConstraintsAtLink(StreetLink link)
		{
			// Only the first and last points of the link are sent as query points, so intermediate
			// vertices are not used here.
			return QueryConstraintsAtLink(new LatLon[] { link.FirstPoint, link.LastPoint }, link.LinkId);
		}


		/// <summary>
		/// Queries the given link with a int[]. The int[] should be the points of the given link.  This method will query the 
		/// database for all the attached notes along the way.
		/// </summary>
		/// <param name="link">Link to be queried</param>
		/// <returns>Array of constraintLinks along the given Link</returns>
		public static ConstraintLinks[] QueryConstraintsAtLink(LogicalStreetLink link)
		{
			// The query points are the first point of each sub-link followed by the end point of
			// the logical link. For example, three sub-links give four points, one for each node
			// along the path.
			return QueryConstraintsAtLink(ArrayUtils.Append(ArrayUtils.ConvertAll(link.Links, (StreetLink streetLink) => streetLink.FirstPoint), link.EndPoint), link.LinkId);
		}

		/// <summary>
		/// Queries constraints (negatives turns, oneways, etc) at locations along a
		/// link.  This method is used to find constraints to add to a route that is calculated in the app. This
		/// method is useful if you are computing a route of your own.  You will need to call this method for each
		/// link to figure out what constraints are on that route.
		/// </summary>
		/// <param name="args">The constraint query args.</param>
		/// <returns>
		/// The constraint links that were found along the query link.
		/// </returns>
		public static ConstraintLinks[] QueryConstraintsAtLink(QueryConstraintsArgs args)
		{
			// A single constraint query goes to either backend with no change to its arguments.
			if(Repository.UsingGeoStream)
				return DataQueryClient.QueryConstraintsAtLinkArgs(args);
			return OfflineDataQuery.QueryConstraintsAtLinkArgs(args);
		}


		/// <summary>
		/// Queries constraints (negatives turns, oneways, etc) at locations along a
		/// link.  This method is used to find constraints to add to a route that is calculated in the app. This
		/// method is useful if you are computing a route of your own.  You will need to call this method for each
		/// link to figure out what constraints are on that route.
		/// </summary>
		/// <param name="args">
		/// Arguments to use in determining how the constraints will be queried and returned.
		/// </param>
		/// <returns>
		/// The constraint links that were found along each query link.
		/// </returns>
		public static ConstraintLinks[][] BulkQueryConstraintsAtLink(QueryConstraintsArgs[] args)
		{
			// As in BulkQueryLinks, the batch size defaults to the array length, so a null args
			// array throws here.
			return BulkQueryConstraintsAtLink(args, args.Length);
		}

		/// <summary>
		/// Queries constraints (negatives turns, oneways, etc) at locations along a
		/// link.  This method is used to find constraints to add to a route that is calculated in the app. This
		/// method is useful if you are computing a route of your own.  You will need to call this method for each
		/// link to figure out what constraints are on that route.
		/// </summary>
		/// <param name="batchSize">
		/// The number of links to batch query at once.  Batch queries are for parralel processing.
		/// </param>
		/// <param name="args">The constraint query args.</param>
		/// <returns>
		/// The constraint links that were found along each query link.
		/// </returns>
		public static ConstraintLinks[][] BulkQueryConstraintsAtLink(QueryConstraintsArgs[] args, int batchSize)
		{
			// batchSize is forwarded only to the streaming client.
			if(Repository.UsingGeoStream)
				return DataQueryClient.QueryConstraintsAtLinkBatch(args, batchSize);
			// On-device, each argument set is queried separately in order, and the output index
			// matches the input index. batchSize is not used.
			return ArrayUtils.ConvertAll<QueryConstraintsArgs, ConstraintLinks[]>(args, delegate(QueryConstraintsArgs queryArgs){
				return DataQuery.QueryConstraintsAtLink(queryArgs);
			});
		}
		#endregion
	}
}
