/*
 * Loads an XML address-format configuration into shared dictionaries, then uses them to render an
 * address as one line or several. The dictionaries hold compiled format groups, per-group field
 * names and unit name groups, each looked up by country name or culture code. The public Get
 * methods go through FormatSingleLine or FormatAddressLines to TryGetFormat. TryGetFormat picks a
 * format by culture, then by the part after the first '-', then by the address country, then by
 * en-US, and may add a missing area field. FormatLine then fills the {n} placeholders with field
 * values. Fields must be filled before format strings are compiled, and countries are loaded after
 * the groups they name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Util;

namespace App.Geocoding
{
    /// <summary>
    /// Subclasses supply line output, label names, the XML loaders for format groups and countries,
    /// and raw field lookup; this base owns format lookup, fallback, area adjustment and rendering.
    /// </summary>
    internal abstract class AddressFormatterBase : IAddressFormatter
    {
        /// <summary>
        /// Last-resort key, used when no format is found for the given culture, its suffix or the
        /// address country, and when no unit name group is found.
        /// </summary>
        private const string DefaultCultureName = "en-US";

        // Abstract functions
        public abstract IEnumerable<string> GetLines(IAddressData address, string cultureName);
        public abstract IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName);
        public abstract IDictionary<string, string> GetLabelNames(string cultureName);

        // Functions to load configuration
        protected abstract void LoadFormatGroups(System.Xml.XmlDocument document);
        protected abstract void LoadCountries(System.Xml.XmlDocument document);
        /// <summary>
        /// Returns a field's raw value; FormatFieldValue calls it and then blanks certain
        /// placeholder values.
        /// </summary>
        protected abstract string GetFieldValue(IAddressData address, AddressField field);


        // Collections to hold all that configuration
        protected Dictionary<string, AddressFormatGroup> FormatGroups = new Dictionary<string, AddressFormatGroup>();
        /// <summary>
        /// Filled by the country loader and keyed by the country's name attribute; its values are
        /// the same instances held in FormatGroups.
        /// </summary>
        internal Dictionary<string, AddressFormatGroup> FormatGroupsByCountryName = new Dictionary<string, AddressFormatGroup>();
        /// <summary>
        /// Keyed by the country's code attribute; TryGetFormatByCulture searches here first.
        /// </summary>
        internal Dictionary<string, AddressFormatGroup> FormatGroupsByCultureName = new Dictionary<string, AddressFormatGroup>();
        /// <summary>
        /// One map per field group, each seeded with the default names from Fields; countries
        /// without a field-group share the key "".
        /// </summary>
        protected Dictionary<string, Dictionary<AddressField, string>> FieldNamesByGroup = new Dictionary<string, Dictionary<AddressField, string>>();
        /// <summary>
        /// FormatIndex is the number inside each field's "{n}" token, so compiled formats and the
        /// value arrays passed to string.Format both depend on it.
        /// </summary>
        protected Dictionary<AddressField, AddressFieldInfo> Fields = new Dictionary<AddressField, AddressFieldInfo>();
        /// <summary>
        /// Unit name groups keyed by their own name; the country loader indexes this directly, so
        /// an unknown unit-name-group name throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<string, UnitNameGroup> UnitNameGroupsByName = new Dictionary<string, UnitNameGroup>();
        protected Dictionary<string, UnitNameGroup> UnitNameGroupsByCountryName = new Dictionary<string, UnitNameGroup>();
        protected Dictionary<string, UnitNameGroup> UnitNameGroupsByCultureName = new Dictionary<string, UnitNameGroup>();

        /// <summary>
        /// Finds the format and unit names for an address, falling back to en-US, and when the
        /// address has no street or building it may adjust the format so the first populated area
        /// field is shown.
        /// </summary>
        private bool TryGetFormat(IAddressData address, string cultureName, AddressFormatType formatType,
            out CompiledAddressFormat
              format, out UnitNameGroup nameGroup)
        {
            // Only an empty culture selects the country path; a null culture takes the culture
            // path, where Dictionary.TryGetValue throws for a null key.
            var success = cultureName != string.Empty ?
                        TryGetFormat(cultureName, formatType, out format, out nameGroup)
                        :
                        TryGetFormat(address.Country, formatType, out format, out nameGroup);

            // The en-US fallback covers both the culture path and the country path.
            if (!success)
            {
                success = TryGetFormat(DefaultCultureName, formatType, out format, out nameGroup);
            }

            var structuredAddress = address as IStructuredAddressData;

            if (success && structuredAddress != null)
            {
                // No street and no building, and the address was not explicitly modified
                var structuredData = structuredAddress as StructuredAddressData;
                // A null StreetNames counts as no street; the area adjustment is skipped once a
                // StructuredAddressData has isModified set.
                if (ArrayUtils.All(structuredAddress.StreetNames ?? new string[] { }, string.IsNullOrEmpty) && string.IsNullOrEmpty(structuredAddress.Building) &&
                    (structuredData == null || !structuredData.isModified))
                    format = AdjustFormatForArea(address, format);
            }

            return success;
        }

        /// <summary>
        /// Tries the whole culture code, then repeats the search on the part after the first '-':
        /// "en-US" tries "en-US" and then "US", which has no '-', so the search stops and returns
        /// false.
        /// </summary>
        protected bool TryGetFormat(string cultureName, AddressFormatType formatType, out CompiledAddressFormat format, out UnitNameGroup nameGroup)
        {
            if (TryGetFormatByCulture(cultureName, formatType, out format, out nameGroup))
            {
                return true;
            }
            string remainder;
            return TrySplitCultureName(cultureName, out remainder) && TryGetFormat(remainder, formatType, out format, out nameGroup);
        }

        private bool TryGetFormatByCulture(string cultureName, AddressFormatType formatType, out CompiledAddressFormat format, out UnitNameGroup nameGroup)
        {
            AddressFormatGroup result;
            // Both dictionaries must hold the culture; a culture with a format group but no unit
            // name group fails here.
            if (FormatGroupsByCultureName.TryGetValue(cultureName, out result) && UnitNameGroupsByCultureName.TryGetValue(cultureName, out nameGroup))
            {
                format = result[formatType];
                return true;
            }

            format = null;
            nameGroup = null;
            return false;
        }

        protected bool TryGetFormat(Country country, AddressFormatType formatType, out CompiledAddressFormat format, out UnitNameGroup nameGroup)
        {
            AddressFormatGroup formatGroup;
            // The format group is looked up by CountryToString.GetRawName(country) and the unit
            // group by country.ToString(); both must be found for success.
            if (FormatGroupsByCountryName.TryGetValue(CountryToString.GetRawName(country), out formatGroup) &&
                UnitNameGroupsByCountryName.TryGetValue(country.ToString(), out nameGroup))
            {
                format = formatGroup[formatType];
                return true;
            }
            format = null;
            nameGroup = null;
            return false;
        }

        /// <summary>
        /// Unit names alone, with the same suffix walk as TryGetFormat; the en-US fallback is
        /// reached only once the remaining name has no usable '-'.
        /// </summary>
        private bool TryGetUnitNameGroup(string cultureName, out UnitNameGroup nameGroup)
        {
            if (UnitNameGroupsByCultureName.TryGetValue(cultureName, out nameGroup))
            {
                return true;
            }
            string remainder;
            if (TrySplitCultureName(cultureName, out remainder))
            {
                return TryGetUnitNameGroup(remainder, out nameGroup);
            }
            return UnitNameGroupsByCultureName.TryGetValue(DefaultCultureName, out nameGroup);

        }

        /// <summary>
        /// Splits at the first '-' only, and needs at least one character on each side: "en-US"
        /// gives "US"; "-US" and "en-" give false with an empty remainder.
        /// </summary>
        private bool TrySplitCultureName(string cultureName, out string remainder)
        {
            var index = cultureName.IndexOf('-');
            if (index > 0 && index + 1 < cultureName.Length)
            {
                remainder = cultureName.Substring(index + 1);
                return true;
            }
            remainder = string.Empty;
            return false;
        }

        /// <summary>
        /// Falls back to en-US unit names when the country has no entry.
        /// </summary>
        private bool TryGetUnitNameGroup(Country country, out UnitNameGroup nameGroup)
        {
            if (UnitNameGroupsByCountryName.TryGetValue(country.ToString(), out nameGroup))
            {
                return true;
            }
            return UnitNameGroupsByCultureName.TryGetValue(DefaultCultureName, out nameGroup);
        }

        /// <summary>
        /// Used only for addresses without street or building, so that the most local area value
        /// present still appears in the output.
        /// </summary>
        private CompiledAddressFormat AdjustFormatForArea(IAddressData address, CompiledAddressFormat format)
        {
            // Ordered from smallest to largest area; the order decides which field counts as first
            // and where a missing token is inserted.
            var ceiling =
                new[]{
                        AddressField.Suburb, AddressField.City, AddressField.County, AddressField.State, AddressField.Country
                    };
            var firstIndex = FindFirstPopulatedField(address, ceiling);

            // No change when none of these fields has a value, or when the format already contains
            // the first populated one; GetFieldToken needs every field in this array to be present
            // in Fields.
            if (firstIndex >= 0 && !FormatContainsField(format, ceiling[firstIndex]))
            {
                // Find end-point
                return InsertMissingField(ceiling, firstIndex, format);
            }
            return format;
        }

        /// <summary>
        /// Returns the index of the first field whose value is a non-empty string, or -1 when none
        /// is.
        /// </summary>
        private int FindFirstPopulatedField(IAddressData address, AddressField[] fields)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                var CurField = fields[i];
                try
                {
                    var CurFieldStringValue = address.Get<string>(CurField.ToString());
                    if (!string.IsNullOrEmpty(CurFieldStringValue))
                    {
                        return i;
                    }
                }
                // Some address data throws a KeyNotFoundException for a missing field rather than returning null.
                catch (KeyNotFoundException)
                {
                }
            }

            return -1;
        }

        /// <summary>
        /// Scans the fields after index for one the format already contains. For example, if City
        /// is populated but absent and the format has State, the City token goes before the State
        /// entry; if no larger field is present, it goes at the end.
        /// </summary>
        private CompiledAddressFormat InsertMissingField(AddressField[] fields, int index, CompiledAddressFormat format)
        {
            var first = fields[index];
            while ((index = index + 1) < fields.Length)
            {
                if (FormatContainsField(format, fields[index]))
                {
                    return CopyFormatWithField(format, first, fields[index]);
                }
            }
            return CopyFormatWithField(format, first, AddressField.NotSet);
        }

        // Copies the format and inserts the token of a field before the entry holding the next field,
        // or at the end when there is none.
        // Note empty fields are removed on final address formatting.
        private CompiledAddressFormat CopyFormatWithField(CompiledAddressFormat format, AddressField insertField, AddressField nextField)
        {
            // Works on a deep copy so the compiled format held by the group, which other calls
            // reuse, is not changed.
            CompiledAddressFormat result = new CompiledAddressFormat
            {
                LongLineFormat = new List<string>(format.LongLineFormat),
                MultiLineFormat = new List<List<string>>(ArrayUtils.ConvertAll(format.MultiLineFormat, delegate(List<string> line) { return new List<string>(line); }))
            };

            var token = GetFieldToken(insertField);
            // The target is the first long-line entry containing the next field's token, or null
            // when there is no next field, which means append.
            var target = nextField == AddressField.NotSet ? null : result.LongLineFormat.Find(delegate(string entry) { return entry.Contains(GetFieldToken(nextField)); });
            // The wrapper holds the same list instance as result.LongLineFormat, so the insertion
            // lands in the copy.
            InsertFieldToken(new List<List<string>>(new[] {result.LongLineFormat}), true, token, target);
            // The same target string is matched in the multi-line lists; this works because both
            // lists are split from the same tokenised string, so their entries are equal.
            InsertFieldToken(result.MultiLineFormat, false, token, target);

            return result;
        }

        /// <summary>
        /// A null or empty target appends; otherwise the token goes before the entry equal to
        /// target.
        /// </summary>
        private void InsertFieldToken(List<List<string>> lines, bool singleLine, string token, string target)
        {
            if (string.IsNullOrEmpty(target))
            {
                AppendFieldToken(lines, singleLine, token);
                return;
            }
            InsertFieldTokenBefore(lines, singleLine, token, target);
        }

        /// <summary>
        /// The leading space matches the spacing of entries split after ", " in the config; the
        /// text is trimmed when formatted.
        /// </summary>
        private void AppendFieldToken(List<List<string>> lines, bool singleLine,
            string token)
        {
            var entry = ' ' + token;
            if (singleLine)
            {
                // Single-line mode edits the only list; multi-line mode adds a new final line
                // holding just the token.
                lines[0].Add(entry);
                return;
            }
            var line = new List<string> { ' ' + token };
            lines.Add(line);
        }

        /// <summary>
        /// Matches entries by exact equality and inserts before the first match; when nothing
        /// matches, the format is left unchanged.
        /// </summary>
        private void InsertFieldTokenBefore(List<List<string>> lines, bool singleLine,
            string token, string target)
        {
            for (int cnt1 = 0; cnt1 < lines.Count; cnt1++)
            {
                var line = lines[cnt1];
                for (int cnt2 = 0; cnt2 < line.Count; cnt2++)
                {
                    var entry = line[cnt2];
                    if (entry != target) continue;
                    var newEntry = ' ' + token;

                    // In multi-line mode, a target at the start of a line gets a new line above
                    // it, so the inserted field prints on its own line before that line.
                    if (cnt2 == 0 && !singleLine)
                    {
                        var newLine = new List<string> { newEntry };
                        lines.Insert(cnt1, newLine);
                        return;
                    }
                    line.Insert(cnt2, newEntry);
                    return;
                }
            }
        }

        private bool FormatContainsField(CompiledAddressFormat format, AddressField field)
        {
            var token = GetFieldToken(field);
            // Ordinal substring test on the long-line form only; the closing brace keeps "{3}"
            // from matching inside "{13}".
            return format.LongLineFormat.Exists(delegate(string entry) { return entry.IndexOf(token, StringComparison.Ordinal) >= 0; });
        }

        /// <summary>
        /// Returns an empty string when no format, not even en-US, is found.
        /// </summary>
        private string FormatSingleLine(IAddressData address, string cultureName, AddressFormatType formatType)
        {
            CompiledAddressFormat format;
            UnitNameGroup nameGroup;
            if (TryGetFormat(address, cultureName, formatType, out format, out nameGroup))
            {
                var lineFormat = format.LongLineFormat;
                return FormatLine(address, lineFormat, nameGroup);
            }
            return string.Empty;
        }

        /// <summary>
        /// Renders one string per line of the multi-line format and returns an empty list when no
        /// format is found.
        /// </summary>
        protected List<string> FormatAddressLines(IAddressData address, string cultureName, AddressFormatType formatType)
        {
            var lines = new List<string>();
            CompiledAddressFormat format;
            UnitNameGroup nameGroup;
            if (TryGetFormat(address, cultureName, formatType, out format, out nameGroup))
            {
                var multiLineFormat = format.MultiLineFormat;
                foreach (var lineFormat in multiLineFormat)
                {
                    var line = FormatLine(address, lineFormat, nameGroup);
                    // Lines whose fields are all empty are dropped, so the result can have fewer
                    // lines than the format.
                    if (!string.IsNullOrEmpty(line))
                    {
                        lines.Add(line);
                    }
                }
            }
            return lines;
        }

        public string GetLongLineForm(IAddressData address, string cultureName)
        {
            return FormatSingleLine(address, cultureName, AddressFormatType.LongLine);
        }

        public string GetCountryString(Country country, string cultureName)
        {
            // cultureName is not used; the name depends only on the country.
            return CountryToString.ToString(country);
        }

        public string GetLongLineFormWithCountry(IAddressData address, string cultureName)
        {
            return FormatSingleLine(address, cultureName, AddressFormatType.LongLineWithCountry);
        }

        public string GetShortLineForm(IAddressData address, string cultureName)
        {
            return FormatSingleLine(address, cultureName, AddressFormatType.ShortLine);
        }

        public string GetShortLineFormWithCity(IAddressData address, string cultureName)
        {
            return FormatSingleLine(address, cultureName, AddressFormatType.ShortLineWithCity);
        }

        public string GetLocalizedUnitString(AddressUnit[] units, string cultureName)
        {
            UnitNameGroup unitNames;
            // Uses the culture suffix walk and the en-US fallback, and returns empty only when
            // even en-US has no unit names.
            if (TryGetUnitNameGroup(cultureName, out unitNames))
            {
                return FormatUnits(units, unitNames);
            }
            return string.Empty;
        }
        public string GetLocalizedUnitString(AddressUnit[] units, Country country)
        {
            UnitNameGroup unitNames;
            if (TryGetUnitNameGroup(country, out unitNames))
            {
                return FormatUnits(units, unitNames);
            }
            return string.Empty;
        }

        private string FormatUnits(AddressUnit[] units, UnitNameGroup nameGroup)
        {
            // An empty array gives an empty string, so a Units field in a format shows nothing.
            if (units.Length == 0)
            {
                return string.Empty;
            }

            // Each unit is localised with the group's names and the results are joined with ", ",
            // so two units give "A, B".
            var names = ArrayUtils.ConvertAll(units, delegate(AddressUnit unit) { return unit.ToLocalizedString(nameGroup); });

            return string.Join(", ", names);
        }

        internal AddressFormatGroup[] GetFormatGroups()
        {
            // Returns snapshot arrays, so callers cannot add to or remove from the dictionaries.
            return new List<AddressFormatGroup>(FormatGroups.Values).ToArray();
        }

        internal UnitNameGroup[] GetUnitNameGroups()
        {
            return new List<UnitNameGroup>(UnitNameGroupsByName.Values).ToArray();
        }

        internal string[] GetFieldNames()
        {
            return ArrayUtils.ConvertAll(Fields.Keys, delegate(AddressField field) { return Enum.GetName(typeof(AddressField), field); });
        }
        /// <summary>
        /// Lists the long-line format of a culture as field names and literal words in order; it
        /// uses no en-US fallback and no area adjustment, and returns an empty sequence when the
        /// culture is unknown.
        /// </summary>
        public IEnumerable<string> GetOrderedComponents(string cultureName)
        {
            CompiledAddressFormat format;
            UnitNameGroup units;
            if (TryGetFormat(cultureName, AddressFormatType.LongLineWithCountry, out format, out units))
            {
                var components = new List<string>();
                // Indexed by FormatIndex, so formatting "{n}" with this array yields that field's
                // name.
                var fieldNames = new object[Fields.Count];
                foreach (var fieldInfo in Fields.Values)
                {
                    fieldNames[fieldInfo.FormatIndex] = fieldInfo.FieldName;
                }

                foreach (var entry in format.LongLineFormat)
                {
                    // Splitting on spaces and commas gives one part per token or literal word;
                    // repeated separators give empty parts, which are kept.
                    var parts = entry.Trim().Split(new[] { ' ', ',' });
                    foreach (var part in parts)
                    {
                        components.Add(
                              string.Format(part, fieldNames));
                    }
                }
                return components;
            }
            return new string[] { };
        }

        /// <summary>
        /// Order matters: field groups seed from Fields, and the helper LoadCountries(document,
        /// formatType) looks up format and unit name groups by name, so those groups must exist
        /// first.
        /// </summary>
        protected void LoadAllSections(System.Xml.XmlDocument document)
        {
            LoadFormatGroups(document);
            LoadFieldGroups(document);
            LoadUnitNameGroups(document);
            LoadCountries(document);
        }

        protected void LoadConfiguration(string configuration)
        {
            try
            {
                var document = new System.Xml.XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities named in
                // the configuration.
                document.XmlResolver = null;
                document.LoadXml(configuration);
                LoadAllSections(document);
            }
            catch
            {
                // Any failure, whether malformed XML, a missing element or attribute, or a bad
                // enum name, becomes one ConfigurationException; the original exception is not
                // kept.
                throw new ConfigurationException("The Address Formatter configuration is invalid.");
            }

        }

        /// <summary>
        /// For each group under AddressFormats/FormatGroups, compiles the Format element whose type
        /// attribute equals formatType; every child node must be an element, or the cast in foreach
        /// throws.
        /// </summary>
        protected void LoadFormatGroups(XmlDocument document, string formatType)
        {

            foreach (XmlElement CurGroupConfig in document["AddressFormats"]
                                                                                    ["FormatGroups"].ChildNodes)
            {
                var CurGroupName = CurGroupConfig.Attributes["name"].Value;
                var CurFormats = new Dictionary<AddressFormatType, CompiledAddressFormat>();
                // If a group has no Format with this type, this is null and the indexer below
                // throws NullReferenceException.
                var CurTypedData = CurGroupConfig.SelectSingleNode("Format[@type='" + formatType + "']");

                foreach (var CurType in (AddressFormatType[])Enum.GetValues(typeof(AddressFormatType)))
                {
                    // The child element is named after the enum member, such as LongLine; types
                    // without an element are left out of the group.
                    var CurFormat = CurTypedData[Enum.GetName(typeof(AddressFormatType), CurType)];
                    if (CurFormat != null)
                    {
                        // Each format is stored in three forms: the raw text, one flat list of
                        // entries and a list of lines of entries.
                        var rawFormat = CurFormat.InnerText.Trim();

                        CurFormats[CurType] = new CompiledAddressFormat
                        {
                            RawFormat = rawFormat,
                            LongLineFormat = SplitLongLineFormat(rawFormat),
                            MultiLineFormat = SplitMultiLineFormat(rawFormat)
                        };
                    }
                }
                var CurGroup = new AddressFormatGroup(CurGroupName, CurFormats);
                FormatGroups[CurGroupName] = CurGroup;
            }
        }

        /// <summary>
        /// Overrides default field names per group: each child's type attribute is parsed
        /// case-insensitively as an AddressField and mapped to its name attribute.
        /// </summary>
        protected void LoadFieldGroups(XmlDocument document)
        {
            foreach (XmlElement CurGroupConfig in document["AddressFormats"]
                                                                                    ["FieldGroups"].ChildNodes)
            {
                var CurGroupName = CurGroupConfig.Attributes["name"].Value;
                var groupFieldNames = GetOrCreateFieldNames(CurGroupName);

                foreach (XmlElement CurFieldsConfig in CurGroupConfig.ChildNodes)
                {
                    var CurFieldType = (AddressField)Enum.Parse(typeof(AddressField), CurFieldsConfig.Attributes["type"].Value, true);
                    var CurFieldName = CurFieldsConfig.Attributes["name"].Value;

                    groupFieldNames[CurFieldType] = CurFieldName;
                }
            }
        }

        protected void LoadUnitNameGroups(XmlDocument document)
        {
            foreach (XmlElement CurGroupConfig in document["AddressFormats"]
                                                                                    ["UnitNameGroups"].ChildNodes)
            {
                var CurGroupName = CurGroupConfig.Attributes["name"].Value;
                var CurUnits = new Dictionary<UnitType, string>();

                foreach (XmlElement CurUnitsConfig in CurGroupConfig.ChildNodes)
                {
                    // The element's own name is the unit type, parsed case-insensitively, and its
                    // text is the localised unit name.
                    var CurUnitType = (UnitType)Enum.Parse(typeof(UnitType), CurUnitsConfig.Name, true);
                    var CurUnitName = CurUnitsConfig.InnerText;

                    CurUnits[CurUnitType] = CurUnitName;
                }
                UnitNameGroupsByName[CurGroupName] = new UnitNameGroup(CurGroupName, CurUnits);
            }
        }

        /// <summary>
        /// Links each country to its groups and indexes the groups by the country's name and its
        /// code, so later entries with the same name or code replace earlier ones.
        /// </summary>
        protected void LoadCountries(XmlDocument document, string formatType)
        {
            foreach (XmlElement CurCountryConfig in document["AddressFormats"]
                                                                                       ["Countries"].ChildNodes)
            {
                var CurCountryCultureCode = CurCountryConfig.Attributes["code"].Value;
                var CurCountryName = CurCountryConfig.Attributes["name"].Value;

                // Missing attributes default to the "simple" format group and the "en" unit name
                // group; a missing field-group maps to the shared "" entry.
                var CurFormatGroupName = CurCountryConfig.Attributes["format-group"] != null
                                                                                  ? CurCountryConfig
                                                                                        .Attributes["format-group"].Value
                                                                                  : "simple";
                var CurFieldGroupName = CurCountryConfig.Attributes["field-group"] != null
                                                                                 ? CurCountryConfig
                                                                                       .Attributes["field-group"].Value
                                                                                 : null;
                var CurUnitNameGroupName = CurCountryConfig.Attributes["unit-name-group"] != null
                                                                                        ? CurCountryConfig
                                                                                              .Attributes["unit-name-group"].Value
                                                                                        : "en";

                GetOrCreateFieldNames(CurFieldGroupName);
                // Case-sensitive parse, unlike the field and unit parses; an unknown country name
                // throws.
                var CurCountry = (Country)Enum.Parse(typeof(Country), CurCountryName);

                // The group records the code and the country, and both country and culture indexes
                // point to the same group instance.
                FormatGroups[CurFormatGroupName].AddCulture(CurCountryCultureCode);
                FormatGroups[CurFormatGroupName].AddCountry(CurCountry);
                FormatGroupsByCountryName[CurCountryName] = FormatGroups[CurFormatGroupName];
                FormatGroupsByCultureName[CurCountryCultureCode] = FormatGroups[CurFormatGroupName];

                UnitNameGroupsByName[CurUnitNameGroupName].AddCulture(CurCountryCultureCode);
                UnitNameGroupsByName[CurUnitNameGroupName].AddCountry(CurCountry);
                UnitNameGroupsByCountryName[CurCountryName] = UnitNameGroupsByName[CurUnitNameGroupName];
                UnitNameGroupsByCultureName[CurCountryCultureCode] = UnitNameGroupsByName[CurUnitNameGroupName];
            }
        }

        // Functions to convert the config strings into something directly usable in code
        protected List<string> SplitLongLineFormat(string rawFormat)
        {
            // Turns line breaks into entry separators, so the long line holds every entry of every
            // line in order.
            var builder = new StringBuilder(rawFormat);
            builder.Replace('|', ',');

            var result = new List<string>();
            // For example, if Number, Street, City and State had indexes 0 to 3, "Number
            // Street|City, State" becomes "{0} {1}", "{2}", " {3}".
            result.AddRange(ReplaceFieldNamesWithTokens(builder).Split(new[] { ',' }));
            return result;
        }

        protected List<List<string>> SplitMultiLineFormat(string rawFormat)
        {
            var result = new List<List<string>>();
            var builder = new StringBuilder(rawFormat);
            // Splits on '|' into lines and then on ',' into entries; the same example gives ["{0}
            // {1}"] and ["{2}", " {3}"].
            var lineFormats = ReplaceFieldNamesWithTokens(builder).Split(new[] { '|' });
            foreach (var lineFormat in lineFormats)
            {
                var entries = new List<string>();
                entries.AddRange(lineFormat.Split(new[] { ',' }));
                result.Add(entries);
            }
            return result;
        }

        /// <summary>
        /// Plain substring replacement of each enum name by its token, in Fields.Keys order; the
        /// builder is changed in place. If Fields is empty, no names are replaced.
        /// </summary>
        protected string ReplaceFieldNamesWithTokens(StringBuilder format)
        {
            foreach (var field in Fields.Keys)
            {
                format = format.Replace(field.ToString(), GetFieldToken(field));
            }
            return format.ToString();
        }

        /// <summary>
        /// Builds the composite-format placeholder; throws KeyNotFoundException for a field not in
        /// Fields.
        /// </summary>
        private string GetFieldToken(AddressField field)
        {
            return "{" + Fields[field].FormatIndex + "}";
        }

        private Dictionary<AddressField, string> GetOrCreateFieldNames(string groupName)
        {
            // A null group name is stored under "".
            var key = groupName ?? string.Empty;
            Dictionary<AddressField, string> result;
            if (!FieldNamesByGroup.TryGetValue(key, out result))
            {
                var defaults = new Dictionary<AddressField, string>();
                // A new group starts with every field's default FieldName, which LoadFieldGroups
                // then overrides.
                foreach (var field in Fields.Keys)
                {
                    defaults.Add(field, Fields[field].FieldName);
                }

                result = new Dictionary<AddressField, string>(defaults);
                FieldNamesByGroup.Add(key, result);
            }
            return result;
        }

        protected string FormatFieldValue(IAddressData address, AddressField field, UnitNameGroup nameGroup)
        {
            // Units are rendered from StructuredAddressData.Units through the unit name group;
            // other address types fall through to the normal lookup.
            if (field == AddressField.Units)
            {
                var structuredAddress = address as StructuredAddressData;
                if (structuredAddress != null)
                {
                    return FormatUnits(structuredAddress.Units, nameGroup);
                }
            }
            var value = GetFieldValue(address, Fields[field].AddressField);

            if (field == AddressField.Number)
            {
                // The values "0" and "-1" are blanked for Number, and "00000" for PostCode, so
                // they do not appear in the output.
                if (value == "0" || value == "-1")
                {
                    value = string.Empty;
                }
            }

            if (field == AddressField.PostCode && value == "00000")
            {
                value = string.Empty;
            }

            return value;
        }

        protected string[] FormatAllFieldValues(IAddressData address, UnitNameGroup nameGroup)
        {
            // Values are in Fields.Keys order while placeholders use FormatIndex, so FormatLine
            // puts the right value in each "{n}" only when these two orders match.
            return ArrayUtils.ConvertAll(Fields.Keys, delegate(AddressField field) { return FormatFieldValue(address, field, nameGroup); });
        }

        private string FormatLine(IAddressData address, List<string> lineFormat, UnitNameGroup nameGroup)
        {
            // All field values are computed again for every line.
            var values = FormatAllFieldValues(address, nameGroup);
            var entries = new List<string>();
            foreach (var entry in lineFormat)
            {
                if (!string.IsNullOrEmpty(entry))
                {
                    // An entry like " {3} {4}" with values "Springfield" and "" becomes
                    // "Springfield" after trimming.
                    entries.Add(string.Format(entry, values).Trim());
                }
            }
            // Passes the entries through StringUtil.RemoveDuplicates, drops the ones left empty by
            // blank fields, and joins the rest with ", ".
            IEnumerable<string> parts = StringUtil.RemoveDuplicates(entries);
            parts = ArrayUtils.FindAll(parts, delegate(string part) { return !string.IsNullOrEmpty(part); });
            return string.Join(", ", new List<string>(parts).ToArray());
        }
    }
}
