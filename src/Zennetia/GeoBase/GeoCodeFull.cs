namespace Zennetia.GeoBase
{
    /// <summary>
    /// A reverse geocode: the address at a location, the street link it lies on, and the point of
    /// that link nearest the location.
    /// </summary>
    public class GeoCodeFull
    {
        internal GeoCodeFull(Address address, StreetLink streetLink, LatLon intersection)
        {
            Address = address;
            StreetLink = streetLink;
            Intersection = intersection;
        }

        public Address Address { get; private set; }

        public StreetLink StreetLink { get; private set; }

        public LatLon Intersection { get; private set; }

        /// <summary>
        /// The time zone at the location; null when the map data gives none.
        /// </summary>
        public TimeZone? TimeZone { get; internal set; }

        private StreetLink crossStreet;
        private bool crossStreetRead;

        /// <summary>
        /// A street link of another name meeting StreetLink at its end nearest the location; null when none.
        /// </summary>
        public StreetLink CrossStreet
        {
            get
            {
                if (!crossStreetRead && StreetLink != null && StreetLink.Points != null && StreetLink.Points.Length > 0)
                {
                    LatLon[] ends = { StreetLink.FirstPoint, StreetLink.LastPoint };
                    if (ends[1].DistanceTo(Intersection, DistanceUnit.KILOMETERS) < ends[0].DistanceTo(Intersection, DistanceUnit.KILOMETERS))
                        ends = new[] { ends[1], ends[0] };
                    var names = new System.Collections.Generic.List<string>(StreetLink.Names ?? new string[0]);
                    foreach (var end in ends)
                    {
                        foreach (var street in DataQuery.QueryStreets(new[] { end }, StreetType.ALL))
                        {
                            foreach (var link in street.Links)
                            {
                                if (crossStreet == null && link.Names != null && link.Names.Length > 0
                                    && !System.Array.Exists(link.Names, names.Contains))
                                    crossStreet = link;
                            }
                        }
                        if (crossStreet != null)
                            break;
                    }
                }
                crossStreetRead = true;
                return crossStreet;
            }
        }
    }
}
