namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// A country geocoder with its own way of scoring matches.
    /// </summary>
    public interface IConfidenceProfileProvider
    {
        IConfidenceProfile ConfidenceProfile { get; }
    }
}
