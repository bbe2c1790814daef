namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// An illegal U-turn a route made, kept so that later calculations avoid it.
    /// </summary>
    internal class RememberedUTurn
    {
        public RememberedUTurn(LatLon startLocation)
        {
            StartLocation = startLocation;
        }

        public LatLon StartLocation { get; private set; }
    }
}
