using System.Globalization;

namespace App.Geocoding
{
    /// <summary>
    /// Finds the TMC locations a traffic feed's road and point codes name.
    /// </summary>
    internal static class TmcLinkTable
    {
        /// <summary>
        /// How a traffic feed is read.
        /// </summary>
        internal class FeedOptions
        {
            public FeedOptions()
            {
                UnitSystem = Utils.UnitOfMeasure.Imperial;
            }

            /// <summary>The unit system of the traffic source the speeds are written to.</summary>
            public Utils.UnitOfMeasure UnitSystem { get; set; }
        }

        /// <summary>
        /// The location pointCode in the country and table of the road linkId ("C13+00491"), in
        /// the queue direction quality ('+' or '-'; the road's own when missing); null when they
        /// name no location.
        /// </summary>
        internal static TmcLocation[] FindLocations(string linkId, string pointCode, string quality)
        {
            TmcLocation road;
            int code;
            if (!TmcLocation.TryParse(linkId, out road) || pointCode == null
                || !int.TryParse(pointCode, NumberStyles.None, CultureInfo.InvariantCulture, out code) || code > ushort.MaxValue)
                return null;
            char direction = quality == "+" || quality == "-" ? quality[0] : road.Direction;
            return new[] { new TmcLocation(road.CountryCode, road.TableNumber, direction, code) };
        }
    }
}
