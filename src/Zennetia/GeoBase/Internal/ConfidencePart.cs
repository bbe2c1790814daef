namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// The parts of an address a confidence scores separately.
    /// </summary>
    public enum ConfidencePart
    {
        num,
        pref,
        bf,
        name,
        af,
        suff,
        city,
        subregion,
        region,
        postcode
    }
}
