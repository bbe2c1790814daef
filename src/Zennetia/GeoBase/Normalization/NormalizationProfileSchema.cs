namespace Zennetia.GeoBase.Normalization
{
    /// <summary>
    /// The SQLite schema of normalization_profile.gbd and the statements that read it. Rows with a
    /// NULL country apply to every country. Enum values are stored by name.
    /// </summary>
    internal static class NormalizationProfileSchema
    {
        /// <summary>
        /// settings names: postcode_regex, cross_street_regex, address_format (AddressFormatFlags
        /// names, comma separated) and country_region_level. substitutes.type is a SubstituteType,
        /// position a WordPosition, component_position a ComponentPosition, kind SubstituteKind
        /// names (NULL for Default3). One statement per entry.
        /// </summary>
        internal static readonly string[] Create =
        {
            "CREATE TABLE settings (country TEXT, name TEXT NOT NULL, value TEXT NOT NULL)",
            "CREATE TABLE substitutes (id INTEGER PRIMARY KEY, country TEXT, type TEXT NOT NULL, position TEXT NOT NULL DEFAULT 'WholeWord', " +
            "substitute TEXT NOT NULL, unidirectional INTEGER NOT NULL DEFAULT 0, component_position TEXT NOT NULL DEFAULT 'Whole', " +
            "kind TEXT, region_mask INTEGER NOT NULL DEFAULT 65535, language TEXT)",
            "CREATE TABLE substitute_values (substitute_id INTEGER NOT NULL REFERENCES substitutes(id), value TEXT NOT NULL, component INTEGER NOT NULL DEFAULT 0)",
            "CREATE TABLE unit_words (country TEXT, word TEXT NOT NULL, unit_type TEXT NOT NULL)",
            "CREATE TABLE exclusion_regexes (country TEXT, pattern TEXT NOT NULL, word_musts INTEGER NOT NULL DEFAULT 0, token_musts INTEGER NOT NULL DEFAULT 0)"
        };

        internal const string SelectSettings =
            "SELECT name, value FROM settings WHERE country IS NULL OR country = @country";

        internal const string SelectSubstitutes =
            "SELECT s.id, s.type, s.position, s.substitute, s.unidirectional, s.component_position, s.kind, s.region_mask, s.language, v.value, v.component " +
            "FROM substitutes s JOIN substitute_values v ON v.substitute_id = s.id WHERE s.country IS NULL OR s.country = @country ORDER BY s.id, v.rowid";

        internal const string SelectUnitWords =
            "SELECT word, unit_type FROM unit_words WHERE country IS NULL OR country = @country";

        internal const string SelectExclusionRegexes =
            "SELECT pattern, word_musts, token_musts FROM exclusion_regexes WHERE country IS NULL OR country = @country";
    }
}
