namespace Zennetia.GeoBase.Traffic
{
    /// <summary>
    /// A traffic feed of a GeoStream server, named by the identifier the server maps a traffic type to.
    /// </summary>
    internal class GeostreamTraffic
    {
        public GeostreamTraffic(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; private set; }
    }
}
