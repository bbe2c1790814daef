/*
 * Event data for one calculated row: its slot number, location and Cost array, all fixed at
 * construction.
 */
namespace Zennetia.GeoBase.InternalAPI.Routing
{
	using Internal.Routing.ContractionHierarchy;
	using System;
	public class RowCalculatedEventArgs : EventArgs
	{
		public readonly int SlotNo;
		public readonly LatLon Location;
		public readonly Cost[] Costs;
		internal RowCalculatedEventArgs(int slotno, LatLon pos, Cost[] costs)
		{
			SlotNo = slotno;
			Location = pos;
			// Keeps the caller's array reference, not a copy.
			Costs = costs;
		}
	}
}
