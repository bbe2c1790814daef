using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// An intersection a route passes: the link it arrives by, the other links there, the turn it
    /// makes (degrees, negative to the left) and the street it leaves by; next is the following one.
    /// </summary>
    public class IntersectionDescription
    {
        public LatLon loc;

        public IntersectionDescription next;

        public MovementLink inbound = new MovementLink();

        public List<StreetLink> OtherLinks = new List<StreetLink>();

        public double MovementDegrees;

        public bool EndOfStreet;

        public string ExitStreetName = string.Empty;

        public string PrimaryExitStreetName = string.Empty;

        /// <summary>
        /// Whether link starts or ends here, so a driver can take it from this intersection.
        /// </summary>
        public bool LinkCanBeTraversedFromHere(StreetLink link)
        {
            return link.FirstPoint == loc || link.LastPoint == loc;
        }
    }
}
