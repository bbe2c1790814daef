/*
 * Exposes queries on the DataQuery.ashx handler as typed static methods. Each method packs its
 * parameters into an object array in parameter order and passes it, with the handler name and a
 * method name, to Invoke on the repository bound to the calling thread. It then casts the untyped
 * result back: single objects are cast directly, and arrays are cast to object[] and converted
 * element by element with ArrayUtils.ConvertAll. The two batch methods call ExecuteBatch with a
 * chunk index and argument columns, then unpack each JSONResponse result into its own typed array.
 * No state is kept between calls.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;

namespace App.Geocoding
{
    /// <summary>
    /// Has only static members and no fields. Because every argument array is handed to Invoke in
    /// parameter order, reordering items in any of them changes what is sent.
    /// </summary>
    internal class DataQueryClient
    {
        /// <summary>
        /// Read afresh on every call rather than cached, so each query uses whichever repository is
        /// bound to the thread making it. The cast throws InvalidCastException if that repository
        /// is not a GeoStreamRepository; if none is bound, the cast yields null and the following
        /// Invoke throws NullReferenceException.
        /// </summary>
        private static GeoStreamRepository CurrentThreadRepository
        {
            get { return (GeoStreamRepository)Repository.CurrentThreadRepository; }
        }
        public static SpeedLimit QuerySpeedLimit( LatLon start, double radius, Zennetia.GeoBase.Routing.VehicleSpec vehicleSpec, DateTime date )
        {
            // ToUniversalTime treats a DateTime of Unspecified kind as local time and leaves a Utc
            // one unchanged. The invariant culture keeps the digits and separators fixed whatever
            // the thread culture is, T and Z are written literally, and fractional seconds are
            // dropped.
            var dateString = date.ToUniversalTime().ToString( "yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture );
            // The date is sent as the formatted string rather than as a DateTime, and the single
            // result is cast straight to SpeedLimit.
            return (SpeedLimit)CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QuerySpeedLimit", new object[]{start, radius, vehicleSpec, dateString});
        }
        public static Street[] QueryStreetsInBox( Zennetia.GeoBase.BoundingBox bbox, Zennetia.GeoBase.StreetType streetType )
        {
            // The method name QueryStreets is shared with QueryStreetsAtPoints. The two calls
            // differ only in whether the first argument is a BoundingBox or a LatLon array.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryStreets", new object[]{bbox, streetType});
            // The cast to object[] throws if the result is not a reference-type array. Each
            // element is then cast to Street, so an element of any other type throws
            // InvalidCastException partway through the conversion.
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.Street, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.Street)x;
            }));
        }
        public static StreetLink[] QueryStreetLinks( LatLon[] points )
        {
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryStreetLinks", new object[]{points});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.StreetLink, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.StreetLink)x;
            }));
        }
        public static Street[] QueryStreetsAtPoints( LatLon[] points, Zennetia.GeoBase.StreetType streetType )
        {
            // Same method name as QueryStreetsInBox, but the first argument is an array of points
            // instead of a box.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryStreets", new object[]{points, streetType});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.Street, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.Street)x;
            }));
        }
        public static Polygon[] FindNearestPolygons( LatLon point, string tableName, double radius )
        {
            // FindNearestPolygons and QueryPolygonsAtPoint send identical argument lists and
            // differ only in the method name.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "FindNearestPolygons", new object[]{point, tableName, radius});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.Polygon, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.Polygon)x;
            }));
        }
        /// <summary>
        /// Returns a list of polygons within a radus of a given point.
        /// </summary>
        public static Polygon[] QueryPolygonsAtPoint( LatLon point, string tableName, double radius )
        {
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryPolygonsAtPoint", new object[]{point, tableName, radius});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.Polygon, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.Polygon)x;
            }));
        }
        public static Line[] FindNearestLines( LatLon point, string tableName, double radius )
        {
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "FindNearestLines", new object[]{point, tableName, radius});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.Line, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.Line)x;
            }));
        }
        /// <summary>
        /// <p>Find points closest to a given point.</p>
        /// </summary>
        public static PointFeature[] FindNearestPoints( LatLon point, string tableName )
        {
            // Unlike the line and polygon lookups, no radius is sent here, only the point and the
            // table name.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "FindNearestPoints", new object[]{point, tableName});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.PointFeature, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.PointFeature)x;
            }));
        }
        public static Address FindNearbyPopulationCenter( LatLon point, double radius, uint minimumReferrals, double minimumReferralPercent )
        {
            // minimumReferrals is a uint, so a negative count cannot be passed. The result is cast
            // directly to Address with no array conversion.
            return (Address)CurrentThreadRepository.Invoke( "DataQuery.ashx",  "FindNearbyPopulationCenter", new object[]{point, radius, minimumReferrals, minimumReferralPercent});
        }
        public static PointAddress[] QueryPointAddress( ulong street )
        {
            // The street is sent as a bare ulong identifier. QueryPointAddressInBox uses the same
            // method name with a BoundingBox instead.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryPointAddress", new object[]{street});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.PointAddress, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.PointAddress)x;
            }));
        }
        /// <summary>
        /// Returns a list of point addresses in a given area.
        /// </summary>
        public static PointAddress[] QueryPointAddressInBox( Zennetia.GeoBase.BoundingBox bounds )
        {
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryPointAddress", new object[]{bounds});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.PointAddress, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.PointAddress)x;
            }));
        }
        public static GISObject[] QueryIndex( string indexTableName, Zennetia.GeoBase.QueryType queryType, object queryValue, double radius )
        {
            // queryValue is passed through as whatever object the caller supplies, with no
            // conversion.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryIndex", new object[]{indexTableName, queryType, queryValue, radius});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.GISObject, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.GISObject)x;
            }));
        }
        public static GISObject[] QueryIndexOnLayer( string indexTableName, string indexColumnName, Zennetia.GeoBase.QueryType queryType, object queryValue, double radius )
        {
            // Uses the same QueryIndex method name as QueryIndex, with five arguments instead of
            // four: the column name is inserted second, ahead of the query type.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryIndex", new object[]{indexTableName, indexColumnName, queryType, queryValue, radius});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.GISObject, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.GISObject)x;
            }));
        }
        public static Polygon[] QueryPolygons( Zennetia.GeoBase.BoundingBox bbox, string tableName, double radius )
        {
            // QueryPolygons and QueryLines take the same box, table name and radius, in that
            // order, and differ only in the method name and element type.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryPolygons", new object[]{bbox, tableName, radius});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.Polygon, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.Polygon)x;
            }));
        }
        public static Line[] QueryLines( Zennetia.GeoBase.BoundingBox bbox, string tableName, double radius )
        {
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryLines", new object[]{bbox, tableName, radius});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.Line, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.Line)x;
            }));
        }
        /// <summary>
        /// <p>Find points within a bounding box.</p>
        /// </summary>
        public static PointFeature[] QueryPoints( Zennetia.GeoBase.BoundingBox bbox, string tableName )
        {
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryPoints", new object[]{bbox, tableName});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.PointFeature, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.PointFeature)x;
            }));
        }
        public static Poi[] QueryPoi( Zennetia.GeoBase.BoundingBox bbox, Zennetia.GeoBase.PoiType[] types, string boundingPoly )
        {
            // The PoiType array and the boundingPoly string are passed as given, after the box.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryPoi", new object[]{bbox, types, boundingPoly});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.Poi, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.Poi)x;
            }));
        }
        /// <summary>
        /// Get a list of all the links touching a bounding box.
        /// </summary>
        public static StreetLink[] QueryLinks( Zennetia.GeoBase.BoundingBox bounds )
        {
            // QueryLinksBatch sends the same method name once per batch entry.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryLinks", new object[]{bounds});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.StreetLink, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.StreetLink)x;
            }));
        }
        public static StreetLink[][] QueryLinksBatch( Zennetia.GeoBase.BoundingBox[] bbox, int chunkIndex )
        {
            // The outer object[][] holds a single column, the array of boxes, so each batch entry
            // takes one box as its only argument. chunkIndex is passed through to ExecuteBatch
            // unchanged.
            object[] result = 
            ArrayUtils.ConvertAll((JSONResponse[])CurrentThreadRepository.ExecuteBatch( "DataQuery.ashx",  "QueryLinks", chunkIndex, new object[][]{bbox}), 
            new Function<object, JSONResponse>(delegate(JSONResponse response)
            {
                // Only the result of each response is kept; the rest of the JSONResponse is
                // discarded at this step.
                return response.result;
            }));
            
            // Each result is cast to object[] and its elements to StreetLink. This gives one
            // StreetLink array per response, in the order ExecuteBatch returned them.
            return ArrayUtils.ConvertAll( result, new Function<StreetLink[], object>(delegate(object chunk)
            {
                return ArrayUtils.ConvertAll( (object[])chunk, new Function<Zennetia.GeoBase.StreetLink, object>(delegate(object item)
                {
                    return (Zennetia.GeoBase.StreetLink)item;
                })); 
            }) );
        }
        /// <summary>
        /// Returns all the StreetLinks on a path.
        /// </summary>
        public static StreetLink[] QueryLinksOnPath( Zennetia.GeoBase.QueryLinksOnPathArgs args )
        {
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryLinksOnPath", new object[]{args});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.StreetLink, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.StreetLink)x;
            }));
        }
        /// <summary>
        /// Returns all the StreetLinks on a path.
        /// </summary>
        public static StreetLink[] QueryLinksOnPathBetween( LatLon startPoint, ulong[] linkIds )
        {
            // Wraps the point and link IDs in a QueryLinksOnPathArgs and delegates, so both path
            // methods reach the same QueryLinksOnPath call.
            var args = new Zennetia.GeoBase.QueryLinksOnPathArgs(startPoint, linkIds); return QueryLinksOnPath(args);
        }
        public static Zennetia.GeoBase.Routing.ConstraintLinks[] QueryConstraintsAtPoint( LatLon point )
        {
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryConstraintsAtPoint", new object[]{point});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.Routing.ConstraintLinks, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.Routing.ConstraintLinks)x;
            }));
        }
        public static Zennetia.GeoBase.Routing.ConstraintLinks[] QueryConstraintsAtLink( LatLon[] points, ulong linkId )
        {
            // Points first, then link ID. QueryConstraintsAtLinkArgs and the batch form keep this
            // same order.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryConstraintsAtLink", new object[]{points, linkId});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.Routing.ConstraintLinks, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.Routing.ConstraintLinks)x;
            }));
        }
        public static Zennetia.GeoBase.Routing.ConstraintLinks[] QueryConstraintsAtLinkArgs( Zennetia.GeoBase.QueryConstraintsArgs args )
        {
            // Unpacks the args object into the two separate arguments, so the call sent is
            // identical to QueryConstraintsAtLink.
            object result = CurrentThreadRepository.Invoke( "DataQuery.ashx",  "QueryConstraintsAtLink", new object[]{args.Points, args.LinkId});
            return ArrayUtils.ConvertAll( (object[])result, new Function<Zennetia.GeoBase.Routing.ConstraintLinks, object>(delegate(object x)
            {
                return (Zennetia.GeoBase.Routing.ConstraintLinks)x;
            }));
        }
        public static Zennetia.GeoBase.Routing.ConstraintLinks[][] QueryConstraintsAtLinkBatch( Zennetia.GeoBase.QueryConstraintsArgs[] args, int chunkIndex )
        {
            // Builds two parallel columns from args: the point arrays first, then the link IDs.
            // Entry i of each column comes from args[i], mirroring the two-argument form of a
            // single call.
            return ArrayUtils.ConvertAll( (JSONResponse[])CurrentThreadRepository.ExecuteBatch( "DataQuery.ashx",  "QueryConstraintsAtLink", chunkIndex, new object[][]{ArrayUtils.ConvertAll(args, new Function<LatLon[], Zennetia.GeoBase.QueryConstraintsArgs>(delegate(Zennetia.GeoBase.QueryConstraintsArgs item)
            {
                return item.Points;
            })), ArrayUtils.ConvertAll(args, new Function<object, Zennetia.GeoBase.QueryConstraintsArgs>(delegate(Zennetia.GeoBase.QueryConstraintsArgs item)
            {
                // The ulong LinkId is boxed here because this column is typed as object.
                return item.LinkId;
            }))}), 
            new Function<Zennetia.GeoBase.Routing.ConstraintLinks[], JSONResponse>(delegate(JSONResponse response)
            {
                // Each response result becomes its own ConstraintLinks array, so the outer array
                // has one entry per response returned by ExecuteBatch.
                return ArrayUtils.ConvertAll( (object[])response.result, new Function<Zennetia.GeoBase.Routing.ConstraintLinks, object>(delegate(object item)
                {
                    return (Zennetia.GeoBase.Routing.ConstraintLinks)item;
                })); 
            }) );
        }
        /// <summary>
        /// getCorrectedLocation - takes any point and returns one on a street link.
        /// </summary>
        public static CorrectedLocation GetCorrectedLocation( LatLon point, string radius )
        {
            // Both radius values are strings and are sent unparsed. This two-argument form and the
            // three-argument form below call the same GetCorrectedLocation method.
            return (CorrectedLocation)CurrentThreadRepository.Invoke( "DataQuery.ashx",  "GetCorrectedLocation", new object[]{point, radius});
        }
        public static CorrectedLocation GetCorrectedLocationWithHint( LatLon point, string radius, string maxRadius )
        {
            // Appends maxRadius as a third argument. Otherwise it matches GetCorrectedLocation,
            // and its result is cast the same way to CorrectedLocation.
            return (CorrectedLocation)CurrentThreadRepository.Invoke( "DataQuery.ashx",  "GetCorrectedLocation", new object[]{point, radius, maxRadius});
        }
    }
}
