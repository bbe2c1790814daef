namespace Zennetia.GeoBase
{
    /// <summary>
    /// Optional kinds of data a data file can announce in the features element of its manifest.
    /// No kind is defined yet, so a manifest's entries there are ignored.
    /// </summary>
    internal enum Feature
    {
    }
}
