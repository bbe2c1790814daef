namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Identity of the machine a GeoStream server runs on.
    /// </summary>
    public interface IServer
    {
        string Hostname { get; }
        string UniqueIdentifier { get; }
        string Region { get; }
    }
}
