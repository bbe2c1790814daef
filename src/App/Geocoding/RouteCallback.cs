namespace App.Geocoding
{
    /// <summary>
    /// Polled by a running route or routing-server request to learn whether it should stop.
    /// </summary>
    internal abstract class RouteCallback
    {
        public abstract bool IsCancellationRequested { get; }
    }
}
