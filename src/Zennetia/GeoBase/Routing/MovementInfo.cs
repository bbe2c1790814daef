using System;
using Zennetia.GeoBase.Net;

namespace Zennetia.GeoBase.Routing {
	/// <summary>
	/// Contains information on the movement of a route segment.
	/// 
	/// This info includes speed limit, entry and exit headings, and country location
	/// </summary>
	public class MovementInfo {
		/// <summary>
		/// Gets or sets the country in which the segment is located.
		/// </summary>
		/// <value>The country.</value>
		public Country Country;

		/// <summary>
		/// The street on which you exit this segment.
		/// </summary>
		public string ExitStreet = string.Empty;

		/// <summary>
		/// The city in which this segment is located.
		/// 
		/// Only filled in if reverse geocoding is enabled.
		/// </summary>
		public string City = string.Empty;

		/// <summary>
		/// The region in which this segment is located.
		/// 
		/// Only filled in if reverse geocoding is enabled.
		/// </summary>
		public string Region = string.Empty;

		/// <summary>
		/// The heading entering this segment.
		/// 
		/// Only filled in if direction calculating is enabled.
		/// Set to -1 if direction calculating is disabled.
		/// </summary>
		public float EntryHeading = -1;

		/// <summary>
		/// The heading exiting this segment.
		/// 
		/// Only filled in if direction calculating is enabled.
		/// Set to -1 if direction calculating is disabled.
		/// </summary>
		public float ExitHeading = -1;

		/// <summary>
		/// The limit defaults to 35 in LimitUnit until SetSpeedLimit is called, so GetSpeedLimit
		/// always has a value to convert.
		/// </summary>
		private int speedLimit = 35;
		/// <summary>
		/// Always the unit the stored limit was given in; GetSpeedLimit converts from it.
		/// </summary>
		internal SpeedUnit LimitUnit = SpeedUnit.MilesPerHour;

		/// <summary>
		/// Set the speed limit for this segments
		/// </summary>
		/// <param name="speedLimit">The speed limit for this segment</param>
		/// <param name="unit">The units in which this speed limit is measured in</param>
		/// <exception cref="ArgumentOutOfRangeException">SpeedLimit must be greater than 0</exception>
		/// <exception cref="ArgumentOutOfRangeException">Unit must be a sensible value</exception>
		public void SetSpeedLimit(int speedLimit, SpeedUnit unit) {
			// Zero and negative limits are rejected.
			if(speedLimit > 0) {
				this.speedLimit = speedLimit;
			} else {
				throw new ArgumentOutOfRangeException("Speed limit must be set to a positive non-zero value");
			}

			// Unknown is rejected because the stored unit is the source unit for every later
			// conversion.
			if(unit != SpeedUnit.Unknown) {
				LimitUnit = unit;
			} else {
				throw new ArgumentOutOfRangeException("Speed unit must be set to a sensible unit");
			}
		}

		/// <summary>
		/// Get the speed limit of a segment
		/// </summary>
		/// <param name="unit">The unit in which to return the speed limit</param>
		/// <returns>The speedlimit in the specified speed unit</returns>
		public int GetSpeedLimit(SpeedUnit unit) {
			// The cast drops any fraction rather than rounding, so a converted value of 56.3 comes
			// back as 56. Callers asking in a different unit can get a slightly lower limit than
			// the true one.
			return (int)MathUtil.ConvertUnits(speedLimit, LimitUnit, unit);
		}
	}
}
