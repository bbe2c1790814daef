namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// The outcome of one route search, as the engine and its path callbacks report it.
    /// </summary>
    public enum RunResult
    {
        FoundRoute = 0,
        NoRoutesFound = 1,
        NoRoutesPossible = 2,
        ReachedMaxCost = 3
    }
}
