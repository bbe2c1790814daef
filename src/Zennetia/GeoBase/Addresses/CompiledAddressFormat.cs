using System.Collections.Generic;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// A format text split into entries of string.Format placeholders, as one line and as lines.
    /// </summary>
    internal class CompiledAddressFormat
    {
        public string RawFormat;
        public List<string> LongLineFormat;
        public List<List<string>> MultiLineFormat;
    }
}
