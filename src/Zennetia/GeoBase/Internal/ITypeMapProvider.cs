namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// A country geocoder whose data files map street types to one normalized form, so types are compared normalized.
    /// </summary>
    public interface ITypeMapProvider
    {
    }
}
