namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Whether instructions name streets by their full name or their primary name.
    /// </summary>
    public enum DisplayNameMode
    {
        FullName,
        PrimaryName
    }
}
