/*
 * Decides when the local point-of-interest search applies and hands each applicable search to a
 * new PoiSearchOperation.
 */
#region Imports

using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;

#endregion

namespace App.Geocoding
{
    /// <summary>
    /// A Location Search source for points of interest near the search's location hint.
    /// </summary>
    internal class PoiSearchSource : LocationSearchSource
    {
		private const int MinQueryLength = 3;

		public PoiSearchSource()
		{
		}

		public override LocationSearchOperation CreateSearchOperation( LocationSearchArgs args )
		{
			return new PoiSearchOperation( args );
		}

		public override bool IsApplicableToSearch( LocationSearchArgs args )
		{
			// Needs a real location hint and at least 3 characters after trimming; "  ab " trims
			// to "ab", so it is rejected.
			return args.LocationHint != LatLon.Empty && args.Query.Trim().Length >= MinQueryLength;
		}

		public override LocationSearch.ResultType HandledResultTypes
		{
			get { return LocationSearch.ResultType.IndividualPointOfInterest; }
		}

		public override int PriorityForSearch( LocationSearchArgs args )
		{
			// Fixed priority, whatever the args, below RelativeSource's 70 and
			// ReverseGeocodeSource's 90.
			return 60;
		}

		public override string Name
		{
			get { return "LocalPOI"; }
		}
    }
}
