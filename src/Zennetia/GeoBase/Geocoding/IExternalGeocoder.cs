namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// A geocoder from a plug-in assembly, made with its settings (a Dictionary&lt;string, string&gt;).
    /// </summary>
    public interface IExternalGeocoder
    {
    }
}
