namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// A country geocoder that knows when two address tokens (street types, directions) mean the same.
    /// </summary>
    public interface ITokenComparator
    {
        bool AreEqual(string tokenKind, string token1, string token2);
    }
}
