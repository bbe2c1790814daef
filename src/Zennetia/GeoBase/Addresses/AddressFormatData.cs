/*
 * Serializable container for address formatting tables: localized unit-name groups, address format
 * groups and field names, each settable only within the assembly.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Serialization;
using Zennetia.GeoBase.Internal;
namespace Zennetia.GeoBase.Addresses
{
    [JSONSerializable]
    [Unobfuscated]
    internal class AddressFormatData
    {
        public AddressFormatData()
        {
        }

        [Serialize]
        public UnitNameGroup[] UnitNameGroups { get; internal set; }
        [Serialize]
        public AddressFormatGroup[] AddressFormatGroups { get; internal set; }
        [Serialize]
        public String[] FieldNames { get; internal set; }
    }
}
