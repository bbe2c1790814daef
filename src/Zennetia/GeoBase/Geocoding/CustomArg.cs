namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// A search argument that a search source defines for itself.
    /// </summary>
    public class CustomArg
    {
    }
}
