/*
 * A formatting group that maps each UnitType to a display name, which
 * AddressUnit.ToLocalizedString places before the unit label.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Serialization;
using Zennetia.GeoBase.Internal;
namespace Zennetia.GeoBase.Addresses
{
    [JSONSerializable]
    [Unobfuscated]
    internal class UnitNameGroup : FormattingGroup
    {
        private Dictionary<UnitType, String> _unitTypes;
        /// <summary>
        /// Keeps the caller's dictionary rather than a copy, so changes made through the indexer
        /// are visible to the caller.
        /// </summary>
        public
        UnitNameGroup(String name, Dictionary<UnitType, String> unitTypes) : base(name)
        {
            _unitTypes = unitTypes;
        }

        public String this[UnitType type]
        {
            // Reading a type with no name throws KeyNotFoundException; writing adds or replaces
            // the entry.
            get { return _unitTypes[type]; }
            set { _unitTypes[type] = value; }
        }

        [Serialize]
        internal Dictionary<String, String> UnitNames
        {
            get
            {
                // Serialized view keyed by enum name, built fresh on each read; for example,
                // UnitType.Floor becomes "Floor".
                var unitNames = new Dictionary<String, String>();
                foreach (UnitType type in _unitTypes.Keys)
                {
                    unitNames[Enum.GetName(typeof(UnitType), type)] = _unitTypes[type];
                }
                return unitNames;
            }
        }
    }
}
