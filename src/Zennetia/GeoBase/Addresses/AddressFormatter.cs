using System.Collections.Generic;
using System.Xml;
using App.Geocoding;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Formats address data with the formats of the "AddressFormats" configuration.
    /// </summary>
    internal class AddressFormatter : AddressFormatterBase
    {
        private const string FormatType = "default";
        private const string DefaultCultureName = "en-US";

        private static AddressFormatter defaultFormatter;
        private readonly Dictionary<string, string> fieldGroupsByCultureName = new Dictionary<string, string>();

        /// <summary>
        /// Gets the formatter loaded with the configuration shipped with the library.
        /// </summary>
        public static AddressFormatter Default
        {
            get { return defaultFormatter ?? (defaultFormatter = new AddressFormatter(AddressFormats.Default)); }
        }

        internal AddressFormatter(string configuration)
        {
            // FormatIndex must equal the position in Fields, and the field names are the ones the
            // address data classes answer Get with.
            AddField(AddressField.Building, "Building");
            AddField(AddressField.Units, "Units");
            AddField(AddressField.Number, "StreetNumber");
            AddField(AddressField.Street, "StreetNames");
            AddField(AddressField.Suburb, "Suburb");
            AddField(AddressField.City, "City");
            AddField(AddressField.County, "County");
            AddField(AddressField.State, "State");
            AddField(AddressField.PostCode, "PostCode");
            AddField(AddressField.Country, "Country");
            LoadConfiguration(configuration);
        }

        private void AddField(AddressField field, string fieldName)
        {
            Fields.Add(field, new AddressFieldInfo(field, fieldName, Fields.Count));
        }

        public override IEnumerable<string> GetLines(IAddressData address, string cultureName)
        {
            return FormatAddressLines(address, cultureName, AddressFormatType.LongLine);
        }

        public override IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName)
        {
            return FormatAddressLines(address, cultureName, AddressFormatType.LongLineWithCountry);
        }

        /// <summary>
        /// Maps each field name to its label in the culture, trying "en-US", then "US", then the
        /// default culture.
        /// </summary>
        public override IDictionary<string, string> GetLabelNames(string cultureName)
        {
            string groupName = null;
            for (var name = cultureName; groupName == null && !string.IsNullOrEmpty(name); )
            {
                if (!fieldGroupsByCultureName.TryGetValue(name, out groupName))
                {
                    var index = name.IndexOf('-');
                    name = index >= 0 ? name.Substring(index + 1) : null;
                }
            }
            if (groupName == null)
            {
                fieldGroupsByCultureName.TryGetValue(DefaultCultureName, out groupName);
            }

            var labels = new Dictionary<string, string>();
            foreach (var pair in FieldNamesByGroup[groupName ?? string.Empty])
            {
                labels[Fields[pair.Key].FieldName] = pair.Value;
            }
            return labels;
        }

        protected override void LoadFormatGroups(XmlDocument document)
        {
            LoadFormatGroups(document, FormatType);
        }

        protected override void LoadCountries(XmlDocument document)
        {
            LoadCountries(document, FormatType);
            foreach (XmlElement country in document["AddressFormats"]["Countries"].ChildNodes)
            {
                // A missing field-group attribute gives "", the key the base uses for the defaults.
                fieldGroupsByCultureName[country.GetAttribute("code")] = country.GetAttribute("field-group");
            }
        }

        protected override string GetFieldValue(IAddressData address, AddressField field)
        {
            switch (field)
            {
                case AddressField.Street:
                    var structured = address as IStructuredAddressData;
                    if (structured != null)
                    {
                        // The first non-empty street name is the primary one; the others are aliases.
                        foreach (var name in structured.StreetNames ?? new string[0])
                        {
                            if (!string.IsNullOrEmpty(name))
                            {
                                return name;
                            }
                        }
                        return string.Empty;
                    }
                    return GetValue(address, "StreetAddress") ?? GetValue(address, "FullAddress") ?? string.Empty;
                case AddressField.Number:
                    var number = GetValue(address, "StreetNumber");
                    var min = GetValue(address, "MinStreetNumber");
                    var max = GetValue(address, "MaxStreetNumber");
                    // Without a street number, a number range is shown as "min-max".
                    if (string.IsNullOrEmpty(number) && !string.IsNullOrEmpty(min) && !string.IsNullOrEmpty(max))
                    {
                        return min == max ? min : min + "-" + max;
                    }
                    return number ?? string.Empty;
                case AddressField.Country:
                    return address.Country == Country.Unknown ? string.Empty : GetCountryString(address.Country, string.Empty);
                default:
                    return GetValue(address, Fields[field].FieldName) ?? string.Empty;
            }
        }

        /// <summary>
        /// Returns null for a field the address data does not have.
        /// </summary>
        private static string GetValue(IAddressData address, string fieldName)
        {
            foreach (var name in address.Fields)
            {
                if (name == fieldName)
                {
                    return address.Get<string>(fieldName);
                }
            }
            return null;
        }
    }
}
