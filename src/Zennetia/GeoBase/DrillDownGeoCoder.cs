namespace Zennetia.GeoBase
{
    /// <summary>
    /// The region drill-down geocoder.
    /// </summary>
    internal class DrillDownGeoCoder
    {
        /// <summary>
        /// The characters that separate the words of a name.
        /// </summary>
        internal static readonly char[] SplitChars = { ' ', '\t', '-', '.', '/' };
    }
}
