namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// A geocoder that knows the state names of its country and their abbreviations.
    /// </summary>
    internal interface IStateMapProvider
    {
        /// <summary>
        /// The abbreviation of a lower-case state name; throws ArgumentOutOfRangeException for
        /// a name it does not know.
        /// </summary>
        string GetAbbrevState(string state);

        /// <summary>
        /// The full name of a lower-case abbreviation; throws ArgumentOutOfRangeException or
        /// StateNotFoundException for one it does not know.
        /// </summary>
        string GetLongState(string state);
    }
}
