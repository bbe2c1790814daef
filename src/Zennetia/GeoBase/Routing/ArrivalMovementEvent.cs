namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Arriving at the destination, with its full and primary names.
    /// </summary>
    public class ArrivalMovementEvent : MovementEvent
    {
        public string DestinationName = string.Empty;

        public string DestinationPrimaryName = string.Empty;
    }
}
