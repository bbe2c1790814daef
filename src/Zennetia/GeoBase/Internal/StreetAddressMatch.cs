namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// One reading of an address: the street parts the parser split out, where it lies, and (once
    /// found) the address it matched with its confidence.
    /// </summary>
    public class StreetAddressMatch
    {
        public int number;
        public int original_number;
        public string prefix;
        public string bf_type;
        public string name;
        public string original_name;
        public string af_type;
        public string suffix;
        public string city;
        public string region;
        public string[] subregion;
        public string postcode;
        public StreetAddressMatch[] cross_street;
        public bool probably_street;
        public int highway_number;
        public int highway_type;
        public bool backup;
        public bool dupe;
        public int fileNo = -1;
        public SEARCH_TYPE found_by;
        public GeocodeAddress addr;
        public Confidence confidence;
        public double DistanceFromRequestedCity;

        public StreetAddressMatch()
        {
        }

        public StreetAddressMatch(StreetAddressMatch other)
        {
            number = other.number;
            original_number = other.original_number;
            prefix = other.prefix;
            bf_type = other.bf_type;
            name = other.name;
            original_name = other.original_name;
            af_type = other.af_type;
            suffix = other.suffix;
            city = other.city;
            region = other.region;
            subregion = other.subregion == null ? null : (string[])other.subregion.Clone();
            postcode = other.postcode;
            cross_street = other.cross_street;
            probably_street = other.probably_street;
            highway_number = other.highway_number;
            highway_type = other.highway_type;
            backup = other.backup;
            dupe = other.dupe;
            fileNo = other.fileNo;
            found_by = other.found_by;
            addr = other.addr;
            confidence = other.confidence;
            DistanceFromRequestedCity = other.DistanceFromRequestedCity;
        }
    }
}
