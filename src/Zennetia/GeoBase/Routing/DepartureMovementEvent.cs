namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Leaving the start; InterDesc is where the route joins the street network.
    /// </summary>
    public class DepartureMovementEvent : MovementEvent
    {
        public IntersectionDescription InterDesc = new IntersectionDescription();
    }
}
