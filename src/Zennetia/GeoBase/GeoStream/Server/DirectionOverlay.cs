/*
 * Serves one overlay tile that draws a single stop from a route cached in the ASP.NET cache.
 * DoRequest reads the route key and stop number from the request and loads the route through
 * GetSavedRoute. It then builds a DirectionsStopRenderer for that stop, has the base class render
 * a super tile with it, and writes the requested tile from that super tile as a GIF. A missing
 * route parameter ends the request with no output, and an unknown route redirects.
 */
using System;
using System.Drawing;
using System.Web;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream.Server.Backend;
using Zennetia.GeoBase.IO;
using Zennetia.GeoBase.Routing;
using System.Drawing.Imaging;
using Zennetia.GeoBase.GeoStream.GeoStreamAnalytics;
using Zennetia.GeoBase.Mapping;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.GeoStream.Common;
using Zennetia.GeoBase.Internal;
using System.Collections.Generic;
using Zennetia.GeoBase.GeoStream.Common.Geometry;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.GeoStream.Authentication;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Draws a route's symbols and lines over a transparent background
    /// </summary>
    public class DirectionOverlay : NoUserTileBase
    {
        public DirectionOverlay()
        {
        }

        /// <summary>
        /// Attempts to load a route from the cache using the passed in key.
        /// </summary>
        private Route GetSavedRoute( Guid routeGuid )
        {
            // Retrieve the stored route object
            Route route = HttpRuntime.Cache[routeGuid.ToString()] as Route;
            // The entry is null if it expired or was never stored, and the `as` cast also gives
            // null when the cached object is not a Route.
            if( route == null )
            {
                throw new GeoBaseInternalException( InternalExceptions.RouteNonExistantRouteGuid );
            }

            return route;
        }

        protected override void DoRequest( AuthenticatedUser user, TileParams p, bool debug )
        {
            Logger.Trace( "Started Serving DirectionOverlay Request" );
            try
            {
                if( InternalRequest["route"] == null )
                    return;

                Route route = null;

                try
                {
                    // A malformed key makes the Guid constructor throw; the catch below treats
                    // that the same as a missing route.
                    route = GetSavedRoute( new Guid( InternalRequest["route"] ) );
                }
                catch( Exception )
                {
                    InternalResponse.Redirect( "routenotfound.aspx", true );
                    return;
                }

                // The route is shared through the cache, so this lock keeps concurrent tile
                // requests for the same route from running this first GetDirections call at once.
                lock( route )
                {
                    route.GetDirections();
                }

                // This sits outside the inner catch, so a missing or non-numeric stop throws out
                // of DoRequest rather than redirecting.
                int stop = int.Parse( InternalRequest["stop"] );

                IMapRenderer stopRenderer = new DirectionsStopRenderer(route.GetDirections(), stop);

                TileCacheSettings settings = new TileCacheSettings();
                settings.Key = GetCacheKey( p );
                SuperTile overlayTile = GenerateSuperTile( p, (MapStyle)null, (Dictionary<string, float>)null, TileRequestType.GBMap, "", MapType.MapOverlay, stopRenderer, settings );

                bool flip;
                // The modulo turns global tile coordinates into a position inside the super tile,
                // e.g. X = 10 with 4 tiles per super tile gives column 2.
                ITileImage image = overlayTile.GetTile( p.X % p.TilesPerSuperTile, p.Y % p.TilesPerSuperTile, out flip );

                RasterImage bit = image as RasterImage;
                // Only raster images are written; any other image type leaves the response body
                // empty.
                if( bit != null )
                {
                    bit.WriteToResponseAsGif( InternalResponse, Color.Black );
                }
            }
            finally
            {
                Logger.Trace( "Finished Serving DirectionOverlay Request" );
            }
        }
    }
}
