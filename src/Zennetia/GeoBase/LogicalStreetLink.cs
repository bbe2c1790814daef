namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A run of street links that together make one logical street link, in driving order.
    /// </summary>
    [JSONSerializable]
    public class LogicalStreetLink
    {
        public LogicalStreetLink()
        {
        }

        public LogicalStreetLink(StreetLink[] links)
        {
            Links = links;
        }

        [Serialize]
        public StreetLink[] Links { get; set; }

        [Serialize, OptionalMember]
        public Country Country { get; set; }

        /// <summary>The id of the first link.</summary>
        public ulong LinkId
        {
            get { return Links[0].LinkId; }
        }

        /// <summary>The last point of the last link.</summary>
        public LatLon EndPoint
        {
            get { return Links[Links.Length - 1].LastPoint; }
        }
    }
}
