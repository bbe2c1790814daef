/*
 * Holds per-country settings as public mutable fields, covering units, driving side, speed limits,
 * routing profile and address formatting. Only Convention, which starts as Unknown, and
 * HeadingNames, which starts as an empty dictionary, have initial values, and every other field
 * keeps its type's default until it is set.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
	internal class ProfileSettings
	{
		public bool UseKilometres;
		public Country Country;
		public UnitSystem Units;
		public SpeedUnit SpeedUnits;
		public DrivingSide Side;
		public SpeedLimitTable SpeedLimits;
		public RoutingProfile Profile;
		public AddressFormat LocaleFormat;
		public Regex PostalCodePattern;
		public AddressConvention Convention = AddressConvention.Unknown;
		public Dictionary<AddressEx.HeadingEnum, string> HeadingNames = new Dictionary<AddressEx.HeadingEnum, string>();

		public ProfileSettings()
		{
		}
	}
}
