namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
    /// <summary>
    /// How a routing network encodes traffic penalties.
    /// </summary>
    public enum PenaltyTranscoderType
    {
        None,
        ApproximatedHistoricalTraffic
    }
}
