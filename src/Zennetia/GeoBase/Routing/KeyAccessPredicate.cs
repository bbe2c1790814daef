namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Asked by the router whether a custom routing access key opens a link; non-zero means yes.
    /// </summary>
    internal delegate int KeyAccessPredicate(uint accessKey);
}
