namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// A formattable field: the address data field it reads and its placeholder index in a format.
    /// </summary>
    internal class AddressFieldInfo
    {
        public AddressFieldInfo(AddressField addressField, string fieldName, int formatIndex)
        {
            AddressField = addressField;
            FieldName = fieldName;
            FormatIndex = formatIndex;
        }

        public AddressField AddressField { get; private set; }
        public string FieldName { get; private set; }
        public int FormatIndex { get; private set; }
    }
}
