namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// The names of a street, the primary one first.
    /// </summary>
    public class StreetNameDetails
    {
        public StreetNameDetails(params string[] names)
        {
            Names = names ?? new string[0];
        }

        public string[] Names { get; private set; }

        /// <summary>
        /// All names, separated by slashes.
        /// </summary>
        public string ConcatenatedName
        {
            get { return string.Join(" / ", Names); }
        }

        /// <summary>
        /// The primary name (with its route number when it is one), or empty.
        /// </summary>
        public string GetPrimaryNameWithNumber(string cultureId)
        {
            return Names.Length > 0 ? Names[0] : string.Empty;
        }
    }
}
