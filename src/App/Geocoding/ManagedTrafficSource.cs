namespace App.Geocoding
{
    using Zennetia.GeoBase.Traffic;

    /// <summary>
    /// A traffic source written in managed code: fills in the speed of each link asked for.
    /// </summary>
    internal unsafe delegate void ManagedTrafficSource(LinkInfo* linkInfos, int numLinkInfos);
}
