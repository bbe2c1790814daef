namespace Zennetia.GeoBase.InternalAPI.Routing
{
	using System;
	using Zennetia.GeoBase.Routing;

	/// <summary>
	/// Calculates the cost rows of a stop matrix, raising RowCalculated as each row arrives.
	/// </summary>
	public interface IRowCalculator
	{
		event EventHandler<RowCalculatedEventArgs> RowCalculated;

		void Calculate(RouteStop[] destinations, uint timezoneOverrideShortNameId, uint timezoneOverrideLongNameId, uint timezoneOverrideOffset);
	}
}
