namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// A highway name taken apart: "n i-95a" has prefix "n", marker "i", number 95, split "a".
    /// </summary>
    internal struct HighwayComponents
    {
        public string prefix;
        public string marker;
        public int number;
        public string split;
        public string banner;
    }
}
