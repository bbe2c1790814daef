namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Engine callback of a user repository: answer the query for the features nearest to center
    /// within distance, which the callee may change.
    /// </summary>
    internal unsafe delegate void NearestQueryHandler(NativeTableQuery* query, LatLon center, ref double distance);
}
