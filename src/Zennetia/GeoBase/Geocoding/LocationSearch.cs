using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// A location search over the registered search sources; plug-in sources are added at start-up.
    /// </summary>
    public class LocationSearch
    {
        [Flags]
        public enum ResultType
        {
            None = 0,
            Street = 1,
            StreetNumber = 2,
            City = 4,
            IndividualPointOfInterest = 8,
            IndividualLocalPointOfInterest = 16,
            RelativePointOfInterest = 32,
            RelativeLocalPointOfInterest = 64,
            ReverseGeocode = 128,
            Any = Street | StreetNumber | City | IndividualPointOfInterest | IndividualLocalPointOfInterest |
                  RelativePointOfInterest | RelativeLocalPointOfInterest | ReverseGeocode
        }

        private static readonly List<LocationSearchSource> searchSources = new List<LocationSearchSource>();

        /// <summary>
        /// Registers a source for every later search; a source already registered is not added twice.
        /// </summary>
        public static void AddSearchSource(LocationSearchSource source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            lock (searchSources)
            {
                if (!searchSources.Contains(source))
                    searchSources.Add(source);
            }
        }
    }
}
