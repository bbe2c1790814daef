namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// One step of a route description: its length (radians) and time (seconds), its first and
    /// last links, the intersection it ends at and the street it heads for.
    /// </summary>
    public class MovementEvent
    {
        public double distance;

        public double Time;

        public MovementLink FirstLink = new MovementLink();

        public MovementLink LastLink = new MovementLink();

        public IntersectionDescription inter = new IntersectionDescription();

        public string TargetStreet = string.Empty;
    }
}
