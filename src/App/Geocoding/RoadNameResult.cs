namespace App.Geocoding
{
    /// <summary>
    /// How a road name matched the typed name.
    /// </summary>
    internal static class RoadNameResult
    {
        /// <summary>The kinds from StartingWithSuffix on are affix matches.</summary>
        internal enum MatchType
        {
            Exact,
            StartingWithSuffix
        }
    }
}
