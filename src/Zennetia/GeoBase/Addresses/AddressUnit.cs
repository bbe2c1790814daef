/*
 * Represents one typed address unit whose text is normalised when constructed with a value, and
 * which round-trips through a JSON object under the keys "ut" and "u".
 */
using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Addresses
{
	[JSONSerializable]
	public class AddressUnit
	{
		internal AddressUnit() { }

		public AddressUnit(UnitType unitType, string unit)
		{
			UnitType = unitType;
			Unit = FormatUnit(unit);
		}

		[Serialize(StartAtVersion = "4.30")]
		public UnitType UnitType { get; set; }

		[Serialize(StartAtVersion = "4.30")]
		public string Unit { get; set; }

		private string FormatUnit(string unit)
		{
			// A leading letter is capitalised and the rest lowercased, so "APT 4B" becomes "Apt
			// 4b"; text starting with a non-letter is lowercased whole, so "4B" becomes "4b", and
			// null stays null.
			return string.IsNullOrEmpty(unit) || !char.IsLetter(unit[0]) ? unit?.ToLower() : char.ToUpper(unit[0]) + (unit.Length > 1 ? unit.Substring(1).ToLower() : string.Empty);
		}

		public override bool Equals(object other)
		{
			var otherUnit = other as AddressUnit;

			if (otherUnit == null)
				return false;

			return UnitType == otherUnit.UnitType && Unit == otherUnit.Unit;
		}

		public override int GetHashCode()
		{
			// Unit may be null, which the constructor allows.
			return UnitType.GetHashCode() ^ (Unit?.GetHashCode() ?? 0);
		}

		public override string ToString()
		{
			return UnitType + " " + Unit;
		}

		internal string ToLocalizedString(UnitNameGroup localizedUnitTypes)
		{
			return localizedUnitTypes[UnitType] + " " + Unit;
		}

		internal JSONObject ToJSON()
		{
			var json = new JSONObject
			{
				{"ut", UnitType.ToString()},
				{"u", Unit}
			};

			return json;
		}

		internal void FromJSON(JSONObject source)
		{
			UnitType val;
			// A type name that Enum.TryParse rejects falls back to UnitType.Unit.
			var unitType = source.Get("ut", UnitType.Unit.ToString());

			if (Enum.TryParse(unitType, out val))
				UnitType = val;
			else
				UnitType = UnitType.Unit;

			// The text read back is not passed through FormatUnit.
			Unit = source.Get("u", String.Empty);
		}
	}
}
