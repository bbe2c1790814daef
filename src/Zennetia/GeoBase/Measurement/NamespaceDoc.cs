namespace Zennetia.GeoBase.Measurement
{
    // Named by `using` in CachedStreetData.RTreeEntry; its one type, Distance, is declared in Zennetia.GeoBase.
}
