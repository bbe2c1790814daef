using System;
using System.Globalization;

namespace App.Geocoding
{
    /// <summary>
    /// A TMC location: EBU country code (one hex digit), location table number, direction ('+'
    /// or '-') and location code, written like "C13+06130".
    /// </summary>
    internal class TmcLocation
    {
        public TmcLocation(char countryCode, int tableNumber, char direction, int locationCode)
        {
            if (!Uri.IsHexDigit(countryCode) || tableNumber < 0 || tableNumber > 63 || (direction != '+' && direction != '-')
                || locationCode < 0 || locationCode > ushort.MaxValue)
                throw new ArgumentException(string.Format("Not a TMC location: {0}{1}{2}{3}", countryCode, tableNumber, direction, locationCode));
            CountryCode = char.ToUpperInvariant(countryCode);
            TableNumber = tableNumber;
            Direction = direction;
            LocationCode = locationCode;
        }

        public char CountryCode { get; private set; }

        public int TableNumber { get; private set; }

        public char Direction { get; private set; }

        public int LocationCode { get; private set; }

        /// <summary>
        /// Reads "C13+06130"; false for any other text.
        /// </summary>
        public static bool TryParse(string text, out TmcLocation location)
        {
            location = null;
            int sign = text == null ? -1 : text.IndexOfAny(new[] { '+', '-' }, 1);
            int table, code;
            if (sign < 2 || !int.TryParse(text.Substring(1, sign - 1), NumberStyles.None, CultureInfo.InvariantCulture, out table)
                || !int.TryParse(text.Substring(sign + 1), NumberStyles.None, CultureInfo.InvariantCulture, out code)
                || !Uri.IsHexDigit(text[0]) || table > 63 || code > ushort.MaxValue)
                return false;
            location = new TmcLocation(text[0], table, text[sign], code);
            return true;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1:00}{2}{3:00000}", CountryCode, TableNumber, Direction, LocationCode);
        }
    }
}
