namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// The outcome of comparing two address parts; Undefined when one is absent and absence counts.
    /// </summary>
    internal enum Result
    {
        No,
        Yes,
        Undefined
    }
}
