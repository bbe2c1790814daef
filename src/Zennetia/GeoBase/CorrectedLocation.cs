namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A location moved onto the street that best matches the address given with it.
    /// </summary>
    [JSONSerializable]
    public class CorrectedLocation
    {
        /// <summary>The corrected location of the address.</summary>
        [Serialize]
        public LatLon Location { get; set; }

        /// <summary>The point of the street nearest to the location given.</summary>
        [Serialize]
        public LatLon Intersection { get; set; }

        /// <summary>The street number at the corrected location.</summary>
        [Serialize]
        public int StreetNumber { get; set; }

        /// <summary>The name of the street matched, or null when no name was given.</summary>
        [Serialize]
        public string StreetName { get; set; }
    }
}
