/*
 * RollingSampler keeps a queue of timed samples covering a sliding window and reports a weighted
 * average over it. Create builds a sampler and registers it. Samplers that share a period share
 * one timer, whose callback records a sample on each of them. Record and GetAverage both prune
 * samples older than the window first.
 */
using System;
using System.Collections.Generic;
using static Zennetia.GeoBase.GeoStream.GeoStreamSettings;
using Zennetia.GeoBase.Util;

namespace App.Geocoding
{
	class RollingSampler
	{
		/// <summary>
		/// Each list doubles as the state object of its period's timer, so every tick walks exactly
		/// the samplers registered for that period.
		/// </summary>
		static Dictionary<TimeSpan, List<RollingSampler>> sSamplersByPeriod;
		/// <summary>
		/// Holding the timers in a static list keeps them referenced, so they are not garbage
		/// collected and go on firing.
		/// </summary>
		static List<System.Threading.Timer> sTimers;
		readonly TimeSpan mSampleWindow;
		readonly TimeSpan mSamplePeriod;
		readonly Queue<ISample> mSamples;
		readonly Function<double> mValueFunc;

		static RollingSampler()
		{
			sTimers = new List<System.Threading.Timer>();
			sSamplersByPeriod = new Dictionary<TimeSpan, List<RollingSampler>>();
		}

		readonly object mLock = new object();

		RollingSampler(TimeSpan samplePeriod, TimeSpan sampleWindow, Function<double> valueFunc)
		{
			mSamplePeriod = samplePeriod;
			mSampleWindow = sampleWindow;
			mValueFunc = valueFunc;

			mSamples = new Queue<ISample>();
		}

		/// <summary>
		/// This constructor leaves mValueFunc unset, so sample values must come from an override of
		/// ReadValue or CreateSample.
		/// </summary>
		internal RollingSampler(TimeSpan samplePeriod, TimeSpan sampleWindow)
		{
			mSamplePeriod = samplePeriod;
			mSampleWindow = sampleWindow;

			mSamples = new Queue<ISample>();
		}

		public static RollingSampler Create(TimeSpan samplePeriod, TimeSpan sampleWindow, Function<double> valueFunc)
		{
			var lStatPeriodicAverageCalculator = new RollingSampler(samplePeriod, sampleWindow, valueFunc);
			lStatPeriodicAverageCalculator.Register();
			
			return lStatPeriodicAverageCalculator;
		}

		public static RollingSampler Create(TimeSpan samplePeriod, TimeSpan sampleWindow, Func<double> numeratorFunc, Func<double> denominatorFunc)
		{
			var lAverageCorrectionCalculator = new RatioStatistic(samplePeriod, sampleWindow, numeratorFunc, denominatorFunc);
			lAverageCorrectionCalculator.Register();

			return lAverageCorrectionCalculator;
		}
    
		protected void Register()
		{
			List<RollingSampler> list;

			// Only the first sampler for a period creates its list and timer. That timer first
			// fires one period after creation.
			lock (sSamplersByPeriod)
			{
				if (!sSamplersByPeriod.TryGetValue(mSamplePeriod, out list))
				{
					list = new List<RollingSampler>();
					sSamplersByPeriod.Add(mSamplePeriod, list);

					var lTimer = new System.Threading.Timer(_ => RecordAll(_ as List<RollingSampler>), list, mSamplePeriod, mSamplePeriod);

					sTimers.Add(lTimer);
				}
			}

			// The list is locked because RecordAll enumerates it under the same lock, so adding
			// during a tick would break the enumeration.
			lock (list) list.Add(this);
		}
		
		static void RecordAll(List<RollingSampler> samplers)
		{
			if (samplers == null)
				return;

			lock (samplers)
			{
				foreach (var lStatPeriodicCalc in samplers)
				{
					// An exception from one sampler is logged and does not stop the rest of the
					// list from recording.
					try
					{
						lStatPeriodicCalc.Record();
					}
					catch (Exception e)
					{
						GeoStreamLog.LogException(e);
					}
				}
			}
		}

		internal virtual double ReadValue()
		{
			return mValueFunc.Invoke();
		}

		public void Record()
		{
			Prune();
			var lSampleValue = CreateSample();

			lock (mLock)
			{
				mSamples.Enqueue(lSampleValue);
			}
		}

		protected virtual ISample CreateSample()
		{
			double lStatValue = ReadValue();
			var lNewTime = DateTime.UtcNow;
			return new Sample { Value = lStatValue, Time = lNewTime };
		}

		public virtual double GetAverage(TimeSpan? maxAge = null)
		{
			Prune();
			double lTotal = 0, lValue = 0;
			// For example, a maxAge of 30 seconds counts only samples newer than now minus 30
			// seconds, while null counts everything still in the window.
			var lCutOffTime = maxAge.HasValue ? (DateTime.UtcNow - maxAge.Value) : DateTime.MinValue;
			
			lock (mLock)
			{
				if (mSamples.Count > 0)
				{
					foreach (var e in mSamples)
					{
						if (e.Time > lCutOffTime)
						{
							lValue += e.Value;
							lTotal += e.Total;
						}
					}
				}

				// For example, values 2, 4 and 6, each with total 1, give 12 / 3 = 4. With no
				// counted samples the result is 0.
				return lTotal == 0 ? 0 : lValue / lTotal;
			}
		}

		internal virtual void Prune()
		{
			var lCutOffTime = DateTime.UtcNow - mSampleWindow;
			
			lock (mLock)
			{
				// Samples are enqueued in time order, so pruning stops at the first one inside the
				// window.
				while (mSamples.Count > 0 && mSamples.Peek().Time < lCutOffTime)
					mSamples.Dequeue();
			}
		}

		struct Sample : ISample
		{
			DateTime mTime;
			public DateTime Time
			{
				get { return mTime; }
				set { mTime = value; }
			}

			double mValue;
			public double Value
			{
				get { return mValue; }
				set { mValue = value; }
			}

			/// <summary>
			/// A fixed total of 1 makes GetAverage a plain mean of the values.
			/// </summary>
			public double Total
			{
				get { return 1; }
			}
		}

		protected interface ISample
		{
			DateTime Time { get; set; }
			double Value { get; }
			double Total { get; }
		}
	}
}
