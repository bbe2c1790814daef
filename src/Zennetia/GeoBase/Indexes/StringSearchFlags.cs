namespace Zennetia.GeoBase.Indexes
{
    /// <summary>
    /// How a string B-tree search compares keys: by prefix (None), whole key, or every key.
    /// </summary>
    internal enum StringSearchFlags
    {
        None = 0,
        ExactMatch = 1,
        MatchAll = 2
    }
}
