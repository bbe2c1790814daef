/*
 * Reads two numeric sources as numerator and denominator, building on the rolling window of the
 * RollingSampler base.
 */
using System;

namespace App.Geocoding
{
	internal class RatioStatistic : RollingSampler
	{
		readonly Func<double> valueFunction, totalValueFunction;

		public RatioStatistic(TimeSpan bufferPeriod, TimeSpan totalPeriod,
								Func<double> valueFunction, Func<double> totalValueFunction)
			: base(bufferPeriod, totalPeriod)
		{
			this.valueFunction = valueFunction;
			this.totalValueFunction = totalValueFunction;
		}

		internal override double ReadValue()
		{
			var value = valueFunction();
			var totalValue = totalValueFunction();

			// A zero total gives 0 instead of dividing: 3 over 0 reads 0, and 3 over 12 reads
			// 0.25.
			return totalValue == 0 ? 0d : value/totalValue;
		}

		protected override ISample CreateSample()
		{
			var value = valueFunction();
			var totalValue = totalValueFunction();
			var time = DateTime.UtcNow;

			// Stores both raw values and the UTC time instead of the ratio itself.
			return new RatioSample {Time = time, Value = value, Total = totalValue};
		}

		private struct RatioSample : ISample
		{
			public DateTime Time { get; set; }

			public double Value { get; set; }

			public double Total { get; set; }
		}
	}
}
