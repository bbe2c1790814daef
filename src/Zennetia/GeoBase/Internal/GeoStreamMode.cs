namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Which kind of server work a GeoStream call asks for; NotSpecified leaves it to the server,
    /// whose default is routing.
    /// </summary>
    public enum GeoStreamMode
    {
        NotSpecified,
        Route,
        Geocode,
    }
}
