using System.Collections.Generic;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// The compiled formats of one format group, shared by the countries and cultures using it.
    /// </summary>
    internal class AddressFormatGroup : FormattingGroup
    {
        private readonly Dictionary<AddressFormatType, CompiledAddressFormat> formats;

        public AddressFormatGroup(string name, Dictionary<AddressFormatType, CompiledAddressFormat> formats)
            : base(name)
        {
            this.formats = formats;
        }

        public CompiledAddressFormat this[AddressFormatType type]
        {
            get { return formats[type]; }
        }
    }
}
