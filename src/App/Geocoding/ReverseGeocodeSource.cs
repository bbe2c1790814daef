#region Imports

using System.Text.RegularExpressions;
using Zennetia.GeoBase.Geocoding;

#endregion

namespace App.Geocoding
{
    /// <summary>
    /// A Location Search source that handles queries made of a lat/lon pair and returns
    /// reverse geocode results for them.
    /// </summary>
    internal class ReverseGeocodeSource : LocationSearchSource
    {
		#region Fields

		/// <summary>
		/// Matches "lat, lon" with optional minus signs, decimals and spaces; it accepts
		/// out-of-range numbers, which fail later on IsValid.
		/// </summary>
		private static Regex LatLonRegex = new Regex( @"^\s*-?\d+(\.\d*)?\s*,\s*-?\d+(\.\d*)?\s*$" );

		#endregion

		#region Methods

		public override LocationSearchOperation CreateSearchOperation( LocationSearchArgs args )
		{
			return new ReverseGeocodeOperation( args );
		}

        public override bool IsApplicableToSearch( LocationSearchArgs args )
        {
            return LatLonRegex.Match( args.Query ).Success;
        }

        public override LocationSearch.ResultType HandledResultTypes
        {
            get { return LocationSearch.ResultType.ReverseGeocode; }
        }

        public override int PriorityForSearch( LocationSearchArgs args )
        {
            // Priority 90 ranks above relative POI at 70 and local POI at 60.
            return 90;
        }

		// Reverse geocoding can yield irrelavent results to other results, for example "73.473294, 144.934283" will also return
		// POIs and cities that are 170km away, as "near".
		public override LocationSearch.ResultType GetIgnoredTypesForMatchingSearches( LocationSearchArgs args )
		{
			return LocationSearch.ResultType.Any ^ LocationSearch.ResultType.ReverseGeocode;
		}
		#endregion

		public override string Name
		{
			get { return "ReverseGeocode"; }
		}
	}
}
