namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// A street found for one half of a cross street query, with a street crossing it.
    /// </summary>
    internal class MatchedCrossStreet
    {
        public MatchedCrossStreet(StreetAddressMatch match, CrossStreetData crossStreet)
        {
            Match = match;
            CrossStreet = crossStreet;
        }

        public StreetAddressMatch Match { get; private set; }

        public CrossStreetData CrossStreet { get; private set; }
    }
}
