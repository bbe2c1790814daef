namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Engine callback of a user repository: answer the query for the features in the rectangle.
    /// </summary>
    internal unsafe delegate void RectangleQueryHandler(NativeTableQuery* query, ref Rectangle box);
}
