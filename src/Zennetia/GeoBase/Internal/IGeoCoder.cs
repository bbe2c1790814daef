namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// A geocoder for one country, such as one a data file brings as an extension (compiled in another
    /// assembly, hence public); a repository keeps one per country.
    /// </summary>
    public interface IGeoCoder
    {
        Country Country { get; }
    }
}
