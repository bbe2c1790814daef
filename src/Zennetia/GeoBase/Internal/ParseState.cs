namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// The city, state and zip found so far while parsing one address; Hold keeps a part set aside.
    /// </summary>
    internal struct ParseState
    {
        public string City;
        public string State;
        public int Zip;
        public string Hold;
    }
}
