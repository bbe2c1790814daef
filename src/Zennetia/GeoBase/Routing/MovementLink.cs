namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// A street link a movement drives along: its points and names, and whether it is off the
    /// street network (a ramp or car park) or just left one at an access point.
    /// </summary>
    public class MovementLink
    {
        public LatLon[] points = new LatLon[0];

        public bool OffStreet;

        public bool JustOffStreetAP;

        public StreetNameDetails DetailedStreetName;

        /// <summary>
        /// The short form of the street's name for display.
        /// </summary>
        public string GetShortLineForm(string cultureId)
        {
            return DetailedStreetName == null ? string.Empty : DetailedStreetName.GetPrimaryNameWithNumber(cultureId);
        }
    }
}
