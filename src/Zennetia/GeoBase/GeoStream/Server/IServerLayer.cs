namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A layer the server offers by name (external imagery or a renderer layer).
    /// </summary>
    public interface IServerLayer
    {
        string Name { get; }
    }
}
