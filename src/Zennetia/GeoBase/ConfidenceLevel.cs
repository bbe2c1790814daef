namespace Zennetia.GeoBase
{
    /// <summary>
    /// Represents the quality of a geocode match based on factors like 
    /// how well the query string matched or how many fields were guessed.
    /// Indicates the strictness with which a confidence threshold is enforced.
    /// </summary>
    public enum ConfidenceLevel
    {
        /// <summary>
        /// No filtering.
        /// </summary>
        None   = 0,
        /// <summary>
        /// Filters out matches with lower-than-normal confidence.
        /// </summary>
        Low    = 1,
        /// <summary>
        /// Filters out matches with lower-than-high confidence.
        /// </summary>
        Medium = 2,
        /// <summary>
        /// Filters out anything that isn't a very exact match; eg. a guessed street number.
        /// </summary>
        High   = 3
    }
}
