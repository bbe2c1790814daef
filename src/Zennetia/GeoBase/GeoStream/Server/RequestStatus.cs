namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// What a worker pool task is doing at the moment.
    /// </summary>
    public enum RequestStatus
    {
        None,
        Processing,
        GettingFallbackTile,
        FetchingExternalImagery
    }
}
