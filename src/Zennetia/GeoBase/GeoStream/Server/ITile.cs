using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Web;
using App.Geocoding;
using Zennetia.GeoBase;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The page a tile request answers: its request, response and the super tiles it renders.
    /// </summary>
    public interface ITile
    {
        HttpRequest Request { get; }
        HttpResponse Response { get; }
        NameValueCollection RequestParams { get; }
        bool ResponseIsClientConnected { get; }
        int StatusCode { get; set; }

        void SetCacheability(HttpCacheability cacheability);
        void SetMaxAge(TimeSpan responseMaxAge);
        void RespondErrorMessage(string message, HttpStatusCode httpStatusCode);

        SuperTile GenerateSuperTile(TileParams tileParams, MapStyle style, Dictionary<string, float> parameters, TileRequestType reqT,
            string wmsLayer, MapType mapType, IMapRenderer renderer, TileCacheSettings cacheSettings);
        SuperTile GenerateSuperTile(MapStyle style, TileCacheSettings cacheSettings, params SuperTile[] superTiles);
    }
}
