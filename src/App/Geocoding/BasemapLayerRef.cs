/*
 * Pairs a BasemapLayer with integer X and Y values.
 */
namespace App.Geocoding
{
    using Zennetia.GeoBase;

    internal struct BasemapLayerRef
    {
        internal int X;
        internal int Y;
        internal BasemapLayer Layer;
    }
}
