using Zennetia.GeoBase;

namespace App.Geocoding
{
    /// <summary>
    /// A point of a street-name segment; Empty (no point) has IsEmpty set.
    /// </summary>
    internal struct SegmentEntry
    {
        public static readonly SegmentEntry Empty = new SegmentEntry();

        public readonly LatLon Location;
        public readonly bool HasLocation;

        public SegmentEntry(LatLon location)
        {
            Location = location;
            HasLocation = true;
        }

        public bool IsEmpty
        {
            get { return !HasLocation; }
        }
    }
}
