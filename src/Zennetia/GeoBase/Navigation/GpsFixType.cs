namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// The kind of fix a GPS has: none (position lost) or a three-dimensional one.
    /// </summary>
    public enum GpsFixType
    {
        FixNone,
        FixType3d
    }
}
