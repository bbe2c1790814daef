namespace Zennetia.GeoBase
{
    using System.Drawing;
    using Zennetia.GeoBase.Geocoding;

    /// <summary>
    /// Contract for a map view: rendering, conversion between screen pixels and coordinates, zoom,
    /// scale and style.
    /// </summary>
    public interface IMap
    {
        // Perspective
        MapPerspective Perspective {get; set;}

        // Asynchronous map rendering
        Image GetMap();
        /// <summary>
        /// done is an out parameter, so it is assigned on every normal return, whether or not
        /// isAsync is set.
        /// </summary>
        Image GetMap(bool isAsync, MapProgress progressDelegate, out bool done); // For GB3 compatibility
        /// <summary>
        /// Busy and CancelAsync go with the asynchronous GetMap overload.
        /// </summary>
        bool Busy { get; }
        void CancelAsync();

        // Projecting between Lat/lon and x,y screen coordinates;
        void LatLontoXY(out int x, out int y, LatLon loc);
        LatLon XYtoLatLon(int x, int y);

        /// <summary>
        /// Takes two pixel corners and returns the coordinate box they span.
        /// </summary>
        BoundingBox XYtoBoundingBox(int x1, int y1, int x2, int y2);
        BoundingBox GetBoundingBox();
        double Heading {get; set;}
        bool RenderLabels {get; set;}
        LatLon Center { get; set; }
        Size Size { get; set; }
        bool Projected { get; set; }
        bool Contains(LatLon aPoint);
        void ZoomToBoundingBox(BoundingBox abox, int buffer);
        /// <summary>
        /// Same as the int overload, but the margin is given as a MapBuffer.
        /// </summary>
        void ZoomToBoundingBox(BoundingBox abox, MapBuffer buffer);
        double Zoom {get; set;}

        /// <summary>
        /// Gets pixel size in miles/(500 pixels).
        /// </summary>
        double PixelSizeMiles{get;}

        /// <summary>
        /// Gets pixel size in meters/(500 pixels).
        /// </summary>
        double PixelSizeMeters { get;  }
        int DisplayScale {get;}

        double MapScale {get;}

        // Set any properties that may or may not be supported by this map renderer
        bool SetProperty(string name, object prop_value);

        // Set the map renderer to use for drawing 
        IMapRenderer Renderer { get;set; }
        bool Satellite {get;set;}
        string SatelliteLayerName {get;set;}
        MapQuality MapQuality { get; set; }

        /// <summary>
        /// Style and StyleName are two separate properties for setting the map style.
        /// </summary>
        MapStyle Style {get;set;}
        string StyleName { get; set; }
        /// <summary>
        /// Set's the minimum allowed zoom level (zoomed in) as allowed in miles.
        /// </summary>
        /// <remarks>Values less than half the pixel size are ignored.</remarks>
        double MinZoom { get; set; }

        /// <summary>
        /// Set's the maximum allowed zoom level (zoomed out) as allowed in miles.
        /// </summary>
        /// <remarks>Values less than half the pixel size are ignored.</remarks>
        double MaxZoom { get; set; }
    }
}
