namespace Zennetia.GeoBase.Internal
{
    using System;

    /// <summary>
    /// Options of the one-line geocoder.
    /// </summary>
    [Flags]
    internal enum ParsingBehaviour
    {
        Default = 0,
        /// <summary>Never search streets by name alone (without a city or postcode).</summary>
        NoStreetFreeSearch = 1
    }
}
