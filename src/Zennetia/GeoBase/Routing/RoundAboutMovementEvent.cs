namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Driving through a roundabout from the intersection Entry to the exit numbered ExitNumber (at inter).
    /// </summary>
    public class RoundAboutMovementEvent : MovementEvent
    {
        public IntersectionDescription Entry;

        public int ExitNumber;
    }
}
