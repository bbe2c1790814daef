namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// How a found postcode compares with the searched one.
    /// </summary>
    internal enum PostcodeResult
    {
        PostcodeEmpty,
        PrefixExact,
        Exact
    }
}
