/*
 * Models one address entry as a street number, an optional min–max number range and a list of
 * typed units, and picks which unit stands in for the street number. Units are added through
 * TryAddUnit, which keeps one unit per type and caps unit numbers. The primary unit index and its
 * parsed number are computed lazily and cached, with int.MinValue meaning not yet computed.
 * Setting StreetNumber or adding a unit through TryAddUnit resets both caches. PrimaryUnit,
 * SecondaryUnits and ToDisplayString all read that cached index, and ParseLeadingNumber turns
 * leading digits into an int for the street number and the units.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using App.Geocoding;
using Zennetia.GeoBase;

namespace App.Geocoding
{
	internal class AddressRange
	{
		private const int MaxUnitNumber = 9999;
		private const int MaxFloorNumber = 999;
		/// <summary>
		/// Anchored at the start, so only digits before any other character count: "12B" gives 12,
		/// while "B12" does not match.
		/// </summary>
		private static readonly Regex LeadingNumberRegex = new Regex("^(?<number>[0-9]+)", RegexOptions.Compiled);

		private string streetNumber;

		public AddressRange()
		{
			MinNumber = null;
			MaxNumber = null;
			StreetNumber = null;
			Units = new List<Zennetia.GeoBase.Addresses.AddressUnit>();
			StreetNumberAsInt = -1;
		}

		public AddressRange(AddressRange address)
		{
			MinNumber = address.MinNumber;
			MaxNumber = address.MaxNumber;
			StreetNumber = address.StreetNumber;
			// A new list holding the same unit objects, so adding units to the copy leaves the
			// source's list unchanged.
			Units = new List<Zennetia.GeoBase.Addresses.AddressUnit>(address.Units);
			StreetNumberAsInt = address.StreetNumberAsInt;
		}

		public override bool Equals(object obj)
		{
			AddressRange other = obj as AddressRange;

			if (other == null)
			{
				return false;
			}

			return MinNumber == other.MinNumber && MaxNumber == other.MaxNumber && StreetNumber == other.StreetNumber && ArrayUtils.AreEqual(Units, other.Units);
		}

		/// <summary>
		/// XOR combines the parts, so reordering the units does not change the hash.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = StreetNumber != null ? StreetNumber.GetHashCode() : 0;

			foreach (Zennetia.GeoBase.Addresses.AddressUnit unit in Units)
			{
				hash = hash ^ unit.GetHashCode();
			}

			if (MinNumber != null)
			{
				hash = hash ^ MinNumber.GetHashCode();
			}

			if (MaxNumber != null)
			{
				hash = hash ^ MaxNumber.GetHashCode();
			}

			return hash;
		}

		public string MinNumber { get; set; }
		public string MaxNumber { get; set; }

		public string StreetNumber
		{
			get
			{
				return streetNumber;
			}
			set
			{
				// Both caches are reset because a primary unit is only looked for when there is no
				// street number.
				primaryUnitIndex = int.MinValue;
				primaryUnitNumber = int.MinValue;
				streetNumber = value;
				UpdateStreetNumberAsInt();
			}
		}

		public List<Zennetia.GeoBase.Addresses.AddressUnit> Units { get; private set; }

		private int streetNumberAsInt = 0;

		public int StreetNumberAsInt
		{
			get
			{
				return streetNumberAsInt;
			}
			private set
			{
				streetNumberAsInt = value;
			}
		}

		public bool TryAddUnit(Zennetia.GeoBase.Addresses.AddressUnit candidate)
		{
			// A candidate whose unit type is already present is refused.
			if (!Units.Exists(existing => existing.UnitType == candidate.UnitType))
			{
				int unitNumber = ParseLeadingNumber(candidate.Unit);

				// Text without leading digits parses to -1 and passes; a Floor of "1200" is
				// refused by the 999 cap even though it is under 9999.
				if (unitNumber > MaxUnitNumber || (candidate.UnitType == Zennetia.GeoBase.Addresses.UnitType.Floor && unitNumber > MaxFloorNumber))
				{
					return false;
				}

				this.primaryUnitIndex = int.MinValue;
				this.primaryUnitNumber = int.MinValue;

				Units.Add(candidate);
				return true;
			}

			return false;
		}

		public string PrimaryUnit
		{
			get
			{
				FindPrimaryUnitIndex();

				if (primaryUnitIndex < 0)
				{
					return StreetNumber;
				}

				return Units[primaryUnitIndex].Unit;
			}
		}

		private int primaryUnitNumber = int.MinValue;

		public int PrimaryUnitNumber
		{
			get
			{
				if (primaryUnitNumber == int.MinValue || primaryUnitIndex == int.MinValue)
				{
					string primaryUnit = PrimaryUnit;
					primaryUnitNumber = primaryUnit != null ? ParseLeadingNumber(primaryUnit) : -1;
				}

				return primaryUnitNumber;
			}
		}

		public List<Zennetia.GeoBase.Addresses.AddressUnit> SecondaryUnits
		{
			get
			{
				FindPrimaryUnitIndex();

				// With no primary unit the Units list itself is returned, otherwise a copy without
				// the primary unit.
				if (primaryUnitIndex < 0)
				{
					return Units;
				}

				List<Zennetia.GeoBase.Addresses.AddressUnit> address = new List<Zennetia.GeoBase.Addresses.AddressUnit>(Units);
				address.RemoveAt(primaryUnitIndex);

				return address;
			}
		}

		private int primaryUnitIndex = int.MinValue;

		/// <summary>
		/// With a street number the index is -1; without one the last unit of type Unit wins, since
		/// the loop does not stop at the first match.
		/// </summary>
		private void FindPrimaryUnitIndex()
		{
			if (this.primaryUnitIndex == int.MinValue)
			{
				this.primaryUnitIndex = -1;

				if (this.StreetNumber == null)
				{
					for (int i = 0; i < Units.Count; i++)
					{
						if (Units[i].UnitType == Zennetia.GeoBase.Addresses.UnitType.Unit)
						{
							this.primaryUnitIndex = i;
						}
					}
				}
			}
		}

		private void UpdateStreetNumberAsInt()
		{
			StreetNumberAsInt = ParseLeadingNumber(streetNumber);
		}

		/// <summary>
		/// Returns -1 for null, for text without leading digits, and for digit runs too large for
		/// an int.
		/// </summary>
		internal static int ParseLeadingNumber(string text)
		{
			if (text != null)
			{
				int streetNumberAsInt;
				Match match = LeadingNumberRegex.Match(text);

				if (int.TryParse(match.Groups["number"].Value, out streetNumberAsInt))
				{
					return streetNumberAsInt;
				}
			}

			return -1;
		}

		internal string ToDisplayString()
		{
			FindPrimaryUnitIndex();

			if (primaryUnitIndex >= 0)
			{
				return PrimaryUnit;
			}

			else if (MinNumber != null && MaxNumber != null)
			{
				// Used only when both bounds are set, e.g. MinNumber "10" and MaxNumber "20" give
				// "10-20".
				return string.Format("{0}-{1}", MinNumber, MaxNumber);
			}

			return StreetNumber;
		}
	}
}
