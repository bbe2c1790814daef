namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// The condition of an index query (see DataQuery.QueryIndex).
    /// </summary>
    [Unobfuscated]
    public enum QueryType
    {
        EQUALS = 0
    }
}
