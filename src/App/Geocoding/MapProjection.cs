using System.Drawing;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    /// <summary>
    /// Conversion between view pixels and coordinates for a view of a given size and heading.
    /// </summary>
    internal interface MapProjection
    {
        double Heading { get; set; }

        Size ViewSize { get; set; }

        double ViewMetersPerPixel { get; }

        double MetersPerPixel { get; }

        void LatLonToPixel(out int x, out int y, LatLon location);

        LatLon PixelToLatLon(int x, int y);
    }
}
