namespace App.Geocoding
{
    /// <summary>
    /// How a postcode or region text matched. A lower value is a better match; Exact is the default,
    /// Mismatch to Unmatched are postcode errors and Valid is what two Unset links combine to.
    /// Several names are synonyms of one kind.
    /// </summary>
    internal enum PostCodeMatchKind
    {
        Exact = 0,
        ExactMatch = Exact,
        Complete = 1,
        LocalityMatch = 2,
        Partial = 3,
        PartialMatch = Partial,
        NearExact = 4,
        PrefixMatch = 5,
        Misspelt = 6,
        MisspeltPrefix = 7,
        CommonPrefix = 8,
        Near = 9,
        Nearby = Near,
        NearbyMatch = Near,
        RegionMatch = 10,
        Unverified = 11,
        Skipped = 12,
        NotSpecified = 13,
        Unset = NotSpecified,
        Unknown = NotSpecified,
        NoMatch = 14,
        Mismatch = 15,
        Unmatched = 16,
        Valid = 17
    }
}
