namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// The minimum street type a street query returns; passed to the engine as an int.
    /// </summary>
    [Unobfuscated]
    public enum StreetType
    {
        ALL = 0
    }
}
