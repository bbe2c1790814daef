namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// How requests to an external layer are authorised beyond the cookie and basic credentials.
    /// </summary>
    public enum AuthType
    {
        None,
        Baron
    }
}
