/*
 * Exposes geocoding and reverse geocoding through the IGeoCoderService interface by forwarding
 * each call unchanged to the static GeoCoder. The service keeps no state of its own, so every
 * instance behaves the same and returns exactly what GeoCoder returns.
 */
using Zennetia.GeoBase;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Remoting;
using Zennetia.GeoBase.Remoting.Protocol;
using Zennetia.GeoBase.Util;

namespace App.Geocoding
{
	internal class GeoCoderService : IGeoCoderService
	{
		public GeoCoderService()
		{
		}

		public GeocodeAddress[] GeocodeBatch(LatLon[] locations,
				Country country)
		{
			return GeoCoder.GeocodeBatch(locations, country);
		}

		public GeoCodeFull[] ReverseGeocodeBatchFull(ReverseGeoCodeArgs[] argsList)
		{
			return GeoCoder.BulkReverseGeoCodeFull(argsList);
		}

		public Address ReverseGeocode(LatLon location)
		{
			return GeoCoder.ReverseGeoCode(location);
		}

		public GeoCodeFull ReverseGeocodeFull(ReverseGeoCodeArgs args)
		{
			return GeoCoder.ReverseGeoCodeFull(args);
		}

		/// <summary>
		/// Overload for a bare location, with no extra reverse geocoding arguments.
		/// </summary>
		public GeoCodeFull ReverseGeocodeFull(LatLon location)
		{
			return GeoCoder.ReverseGeoCodeFull(location);
		}

		public LogicalStreetLink ReverseGeocodeToLink(ReverseGeoCodeArgs args)
		{
			return GeoCoder.ReverseGeoCodeToLink(args);
		}
	}
}
