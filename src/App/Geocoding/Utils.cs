namespace App.Geocoding
{
    /// <summary>
    /// Small shared definitions.
    /// </summary>
    internal static class Utils
    {
        internal enum UnitOfMeasure
        {
            Imperial,
            Metric
        }
    }
}
