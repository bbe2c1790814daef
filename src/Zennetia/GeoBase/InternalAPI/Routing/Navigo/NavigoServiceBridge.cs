/*
 * Gets Directions for a set of route stops through a RoutingClient, which hands its result back by
 * callback rather than by return value.
 */
namespace Zennetia.GeoBase.InternalAPI.Routing.Navigo
{
	using Zennetia.GeoBase;
	using Zennetia.GeoBase.Routing;

	using System;
	using App.Geocoding;
	
	public class NavigoServiceBridge
	{
		public NavigoServiceBridge()
		{
		}
		
		public static Directions GetDirections(Uri uri, string configID, string password, params RouteStop[] stops)
		{
			// Stays the returned value unless the callback assigns a result before GetDirections
			// returns.
			Directions returnMessage = new Directions();
			
			new RoutingClient(uri).GetDirections(new DirectionsRequest(stops, configID, password, _returnMessage => returnMessage = _returnMessage));

			return returnMessage;
		}
	}
}
