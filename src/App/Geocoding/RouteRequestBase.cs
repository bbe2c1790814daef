namespace App.Geocoding
{
    /// <summary>
    /// Base of the requests a RoutingClient sends to the remote truck-routing service.
    /// </summary>
    internal abstract class RouteRequestBase
    {
    }
}
