/*
 * Turns a WMS layer and a padded base map into a set of WMS image requests that together cover the
 * map inside the padding margin. GetImagePartRequests cuts that area into chunks no larger than
 * the layer's MaxTileSize. Each chunk becomes a WmsImagePartRequest whose URL carries its pixel
 * size and bounding box in the layer's SRS, plus StitchParams telling the stitcher where the chunk
 * lands. Each request asks for a few extra pixels on every side, and the stitch source rectangle
 * crops them off again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.GeoStream.Server.ExternalMapFetchers;
using Zennetia.GeoBase.Internal;

namespace App.Geocoding
{
    class WmsRequestProvider : IImagePartRequestSource
    {
        /// <summary>
        /// Pixels added on each side of every request and cropped by the stitch source rectangle,
        /// so each request is 4 pixels wider and taller than the area it fills.
        /// </summary>
        private const int _maxRequestExcessDistance = 2;
        private readonly Map _baseMap;
        private readonly int _padding;
        private readonly WmsLayer _layerConfig;

        public WmsRequestProvider(WmsLayer _layerConfig, Map _baseMap, int _padding)
        {
            this._baseMap = _baseMap;
            this._padding = _padding;
            this._layerConfig = _layerConfig;
        }

        /// <summary>
        /// Pixel size and geographic corners of one WMS request, including the extra border.
        /// </summary>
        private class RequestDimensions
        {
            public Size PixelSize;
            public LatLon TopLeft;
            public LatLon BottomRight;
        }

        /// <summary>
        /// The URL is rebuilt each time FullRequestUrl is read, from the SRS and dimensions set by
        /// GetImagePartRequests.
        /// </summary>
        private class WmsImagePartRequest : ImagePartRequest
        {
            private SRS _srs;
            private RequestDimensions _dimensions;

            #region Properties

            // The URI for the request
            public override string FullRequestUrl
            {
                get
                {
                    var uri = new StringBuilder();
                    // Parameters are appended with "&", so the layer URL is expected to already
                    // hold a query string with the other WMS parameters, including the SRS.
                    uri.Append(LayerInfo.Url.OriginalString);
                    uri.AppendFormat(CultureInfo.InvariantCulture, "&width={0}&height={1}", _dimensions.PixelSize.Width, _dimensions.PixelSize.Height);

                    LatLon topLeft = _dimensions.TopLeft, btmRight = _dimensions.BottomRight;
                    double minLong, minLat, maxLong, maxLat;
                    // EPSG:4326 uses the degrees directly; EPSG:3857 and EPSG:3395 convert each
                    // corner to projected coordinates first.
                    switch(_srs)
                    {
                        case SRS.EPSG4326:
                            minLong = topLeft.Lon;
                            minLat = topLeft.Lat;
                            maxLong = btmRight.Lon;
                            maxLat = btmRight.Lat;
                            break;

                        case SRS.EPSG3857:
                            MathUtil.LatLonToEPSG3857(topLeft, out minLong, out minLat);
                            MathUtil.LatLonToEPSG3857(btmRight, out maxLong, out maxLat);
                            break;

                        case SRS.EPSG3395:
                            MathUtil.LatLonToEPSG3395(topLeft, out minLong, out minLat);
                            MathUtil.LatLonToEPSG3395(btmRight, out maxLong, out maxLat);
                            break;

                        // Any other SRS value is logged and rejected, so no request is sent with a
                        // box in unknown units.
                        default:
                            var message = string.Format("SRS should have been specified in the layer URL (Name {0})", LayerInfo.Name);
                            GeoStreamSettings.WMSLogger.Error(message);
                            throw new GeoBaseInternalException(message, InternalExceptions.InvalidWmsRequest);
                    }

                    // The BBOX order is min x, min y, max x, max y; the invariant culture keeps
                    // "." as the decimal point whatever the server locale.
                    uri.AppendFormat(CultureInfo.InvariantCulture, "&BBOX={0},{1},{2},{3}", minLong, minLat, maxLong, maxLat);
                    // Authentication values are added only after the box is in place.
                    InjectUrlAuthenticationValues(uri);
                    return uri.ToString();
                }
            }

            public SRS SRS
            {
                get { return _srs; }
                set { _srs = value; }
            }

            public RequestDimensions Dimensions
            {
                get { return _dimensions; }
                set { _dimensions = value; }
            }

            #endregion Properties
        }

        /// <summary>
        /// Example: a 512x512 map with padding 50 leaves pixels 50 to 462 (412 wide); with
        /// MaxTileSize 256, each axis splits into 256 and 156, giving four requests of 260x260,
        /// 160x260, 260x160 and 160x160 pixels.
        /// </summary>
        public List<ImagePartRequest> GetImagePartRequests()
        {
            // calculate how much images we need
            var xStart = _padding;
            var yStart = _padding;
            var xEnd = _baseMap.Size.Width - _padding;
            var yEnd = _baseMap.Size.Height - _padding;
            var tileWidth = Math.Min(_layerConfig.MaxTileSize, xEnd - xStart);
            var tileHeight = Math.Min(_layerConfig.MaxTileSize, yEnd - yStart);

            var requests = new List<ImagePartRequest>();
            // for each row and column
            for(var xi = yStart; xi < yEnd; xi += tileHeight)
            {
                for(var yi = xStart; yi < xEnd; yi += tileWidth)
                {
                    // Chunks in the last row and column are clipped to the end of the padded area.
                    var thisTileWidth = Math.Min(tileWidth, xEnd - yi);
                    var thisTileHeight = Math.Min(tileHeight, yEnd - xi);
                    // Corners are taken both at the chunk edge and 2 pixels beyond it, so the
                    // combined box has the same extra border as the requested pixel size.
                    var botLeft = _baseMap.XYtoLatLon(yi, xi + thisTileHeight);
                    var extraBotLeft = _baseMap.XYtoLatLon(yi - _maxRequestExcessDistance, xi + thisTileHeight + _maxRequestExcessDistance);
                    var topRight = _baseMap.XYtoLatLon(yi + thisTileWidth, xi);
                    var extraTopRight = _baseMap.XYtoLatLon(yi + thisTileWidth + _maxRequestExcessDistance, xi - _maxRequestExcessDistance);
                    // topLeft takes the smaller lat and lon of the two corners and botRight the
                    // larger, matching the min and max values of the BBOX.
                    var topLeft = new LatLon(Math.Min(botLeft.Lat, extraBotLeft.Lat), Math.Min(botLeft.Lon, extraBotLeft.Lon));
                    var botRight = new LatLon(Math.Max(topRight.Lat, extraTopRight.Lat), Math.Max(topRight.Lon, extraTopRight.Lon));

                    var dimensions = new RequestDimensions
                                         {
                                             TopLeft = topLeft,
                                             BottomRight = botRight,
                                             PixelSize = new Size(thisTileWidth + _maxRequestExcessDistance + _maxRequestExcessDistance,
                                                                  thisTileHeight + _maxRequestExcessDistance + _maxRequestExcessDistance)
                                         };

                    // The chunk fills its exact area on the base map; the source rectangle starts
                    // 2 pixels in to skip the fetched image's extra border.
                    var fetcherArgs = new StitchParams
                                         {
                                             DestinationRect = new System.Drawing.Rectangle(yi, xi, thisTileWidth, thisTileHeight),
                                             SourceRect = new System.Drawing.Rectangle(_maxRequestExcessDistance, _maxRequestExcessDistance, thisTileWidth, thisTileHeight),
                                         };

                    var request = new WmsImagePartRequest
                                      {
                                          Dimensions = dimensions,
                                          SRS = _layerConfig.SRS,
                                          StitcherParams = fetcherArgs
                                      };

                    requests.Add(request);
                }
            }

            return requests;
        }

        /// <summary>
        /// Blank output is never forced for WMS layers.
        /// </summary>
        public bool ShouldForceBlankResponse
        {
            get
            {
                return false;
            }
        }
    }
}
