using System;
using System.Collections.Generic;
using System.Threading;

namespace Zennetia.GeoBase.Navigation
{
	/// <summary>A simulated GPS unit.</summary>
	public class SimulatedGps : ISimulatedGps, IGps, IDisposable
	{
		/// <summary>Creates a SimulatedGps instance from a starting location.</summary>
		/// <param name="startLocation">The starting location.</param>
		public SimulatedGps(LatLon startLocation) : this(SimulationMode.Automatic, startLocation, null, new LatLon[0]) { }

		/// <summary>Creates a SimulatedGps instance from a starting location.</summary>
		/// <param name="startLocation">The starting location.</param>
		/// <param name="query">The query, using which more information can be obtained about the starting location.</param>
		internal SimulatedGps(LatLon startLocation, SpeedProvider query) : this(SimulationMode.Automatic, startLocation, query, new LatLon[0]) { }

		/// <summary>Creates a SimulatedGps instance from a path.</summary>
		/// <remarks>The speed calculator used by this instance uses the implied speed limit of the street, or 15 mph where none is found.</remarks>
		/// <param name="path">A path to be followed by the simulated GPS. The start location is the first point on the path.</param>
		public SimulatedGps(LatLon[] path) : this(SimulationMode.Automatic, path[0], null, path) { }

		/// <summary>Creates a SimulatedGps instance from a starting location, and a path.</summary>
		/// <remarks>The speed calculator used by this instance uses the implied speed limit of the street, or 15 mph where none is found.</remarks>
		/// <param name="startLocation">The starting location.</param>
		/// <param name="path">A path to be followed by the simulated GPS.</param>
		public SimulatedGps(LatLon startLocation, LatLon[] path) : this(SimulationMode.Automatic, startLocation, null, path) { }

		/// <summary>Creates a SimulatedGps instance from a tickRate, and a path.</summary>
		/// <remarks>The speed calculator used by this instance uses the implied speed limit of the street, or 15 mph where none is found.</remarks>
		/// <param name="tickRate">The tickrate at which the GPS is updated.</param>
		/// <param name="path">A path to be followed by the simulated GPS.</param>
		public SimulatedGps(double tickRate, LatLon[] path) : this(SimulationMode.Manual, path[0], null, path) { this.TickRate = tickRate; this.Mode = SimulationMode.Automatic; }

		/// <summary>Creates a SimulatedGps instance from a mode, and a starting location.</summary>
		/// <remarks>The speed calculator used by this instance uses the implied speed limit of the street, or 15 mph where none is found.</remarks>
		/// <param name="mode">The mode.</param>
		/// <param name="startLocation">the starting location.</param>
		public SimulatedGps(SimulationMode mode, LatLon startLocation) : this(mode, startLocation, null, new LatLon[0]) { }

		/// <summary>Creates a SimulatedGps instance from a mode, and a path.</summary>
		/// <remarks>The speed calculator used by this instance uses the implied speed limit of the street, or 15 mph where none is found.</remarks>
		/// <param name="mode">The mode.</param>
		/// <param name="path">A path to be followed by the SimulatedGps.</param>
		public SimulatedGps(SimulationMode mode, params LatLon[] path) : this(mode, path[0], null, path) { }

		/// <summary>
		/// Returns meters per second for a location and heading.
		/// </summary>
		internal delegate double SpeedProvider(LatLon loc, double heading);

		/// <summary>
		/// 15 mph is about 6.7 m/s.
		/// </summary>
		static readonly double RANDOM_SPEED = MathUtil.ConvertUnits(15.0, SpeedUnit.MilesPerHour, SpeedUnit.MetersPerSecond);

		private double speedMultiplier = 1.0, timeMultiplier = 1.0;
		private bool poweredUp = true;

		private readonly AutoResetEvent threadWakeUpEvent;
		private int count;
		private DateTime time;
		private LatLon location;
		private double location_heading;
		private double segmentHeading;
		private double speed;
		/// <summary>
		/// Fraction 0..1 along path[0] to path[1].
		/// </summary>
		private double progress_current_segment;
		private double tickRate;
		/// <summary>
		/// Meters; 0 turns off corner smoothing.
		/// </summary>
		private double turningRadius;
		private List<LatLon> path;
		private TimeSpan pause;
		private SimulationMode mode;
		/// <summary>
		/// The thread that owns ticking; null when none should run.
		/// </summary>
		private Thread autoThread;
		private Position position;
		private readonly SpeedProvider speedCalculator;

		private SimulatedGps(SimulationMode mode, LatLon startLocation, SpeedProvider speedCalculator, params LatLon[] path)
		{
			this.location = startLocation;
			this.time = DateTime.Now;
			this.path = new List<LatLon>(path);
			// Auto-reset, so each Set releases a single wait.
			threadWakeUpEvent = new AutoResetEvent(false);
			this.tickRate = 1.0;

			this.mode = mode;

			// A null provider means the street speed limit lookup is used.
			this.speedCalculator = speedCalculator == null ? new SpeedProvider(GetImpliedSpeedLimit) : speedCalculator;

			// This needs speedCalculator assigned above.
			this.NavigationEnded();

			// This must exist before the first Step, which derives the next TickCount from the
			// previous position.
			this.position = new Position
							{
								TickCount = Environment.TickCount,
								time = this.time,
								quality = new GpsQuality
								{
									indicators = GpsQualityIndicators.NumSats | GpsQualityIndicators.Mode,
									NumSats = 0,
									Mode = GpsFixType.FixNone,
								},
								units = SpeedUnit.MilesPerHour,
							};
			// A zero step reports the start without advancing time.
			this.Step(TimeSpan.Zero);

			// This runs last, so a ticker thread only starts once the state is complete.
			this.AutoThreadProvider();
		}

		/// <summary>Looks up the implied speed limit of the street at a location, in meters per second.</summary>
		/// <param name="loc">The location.</param>
		/// <param name="heading">The heading at the location.</param>
		/// <returns>The speed limit, or 15 mph if no street is found.</returns>
		private static double GetImpliedSpeedLimit(LatLon loc, double heading)
		{
			double result;
			GeoCodeFull full = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(loc) { Heading = heading });
			if (full != null && full.StreetLink != null)
			{
				var flags = full.StreetLink.Flags;
				// This converts from the street's own units to the meters per second used for
				// distance stepping.
				result = MathUtil.ConvertUnits(flags.ImpliedSpeedLimit, flags.SPEED_UNITS, SpeedUnit.MetersPerSecond);
			}
			else
			{
				result = RANDOM_SPEED;
			}
			return result;
		}


		#region Destructor

		~SimulatedGps()
		{
			// With disposing false, nothing is done; the ticker thread is only stopped through
			// Dispose().
			this.Dispose(false);
		}

		/// <summary>Releases the resources used by this <see cref="T:SimulatedGps"/>.</summary>
		/// <remarks>Calling <see cref="Dispose()"/> signals that this object will no longer be needed. This will prevent from being updated in the future.</remarks>
		public void Dispose()
		{
			this.Dispose(true);

			// Cancels the finalize (destructor) operation, if it hasn't started running already.
			GC.SuppressFinalize(this);
		}

		/// <summary>Releases the resources used by this <see cref="T:SimulatedGps"/>.</summary>
		/// <remarks>Calling <see cref="Dispose(Boolean)"/> signals that this object will no longer be needed. This will prevent from being updated in the future.</remarks>
		/// <param name="disposing">Specifies whether this method call was from the user, or from the destructor.</param>
		protected void Dispose(bool disposing)
		{
			Thread threadTerminate = null;

			lock(this)
			{
				if(disposing)
				{
					//Don't want new code executing that may try to access any native resources.
					if(autoThread != null)
					{
						threadTerminate = autoThread;
						autoThread      = null;
						// This wakes the thread from its wait so it exits without waiting out a
						// full tick.
						threadWakeUpEvent.Set();
					}
				}
			}

			// Join runs outside the lock, because the thread must take the lock to see that
			// autoThread was cleared.
			if(threadTerminate != null) threadTerminate.Join();
		}
		#endregion

		/// <summary>The path being followed by this simulated GPS. (not read-only).</summary>
		/// <remarks>Using this property is equivalent to calling <see cref="SetPath"/> or <see cref="ClearPath"/> to change the path.</remarks>
		public IList<LatLon> Path
		{
			get { lock(this) return new List<LatLon>(path); } // Returns a copy of the list to avoid memory corruption.
			set { lock(this) SetPath(value); }
		}

		/// <summary>Whether a path is currently loaded.</summary>
		public bool HasPath
		{
			get { lock(this) return path.Count > 0; }
		}

		/// <summary>The amount of time for which to pause.</summary>
		/// <remarks>Pause only applies when <see cref="Path" /> as at least 2 points.</remarks>
		public TimeSpan Pause
		{
			get { lock(this) return pause; }
			// Step counts this down by each duration and reports speed 0 while it is positive.
			set { lock(this) pause = value; }
		}

		/// <summary>The <see cref="SimulationMode" /> being used.</summary>
		public SimulationMode Mode
		{
			get { lock(this) return mode; }
			set
			{
				lock(this) mode = value;
				// This is outside the lock because it may Join the old thread.
				this.AutoThreadProvider();
			}
		}

		/// <summary>Sets the location of this GPS instance.</summary>
		/// <remarks>
		/// This method also clears the <see cref="Path">path</see> at hand, since it will not make sense to follow
		/// the path, with the current location being a totally different location.
		/// </remarks>
		/// <param name="location">The location to set this instance to.</param>
		public void SetLocation(LatLon location)
		{
			// This keeps the currently reported heading.
			this.SetLocation(location, this.Position.heading);
		}

		/// <summary>Sets the location of this GPS instance.</summary>
		/// <remarks>
		/// This method also clears the <see cref="Path">path</see> at hand, since it will not make sense to follow
		/// the path, with the current location being a totally different location.
		/// </remarks>
		/// <param name="location">The location to set this instance to.</param>
		/// <param name="heading">The heading with which to start the simulated GPS.</param>
		public void SetLocation(LatLon location, double heading)
		{
			lock(this)
			{
				this.ClearPath();
				this.location = location;
				this.segmentHeading = this.location_heading = heading;
				this.NavigationEnded();
				
				// The path was cleared, so this step reports speed 0 at the new location and
				// heading.
				this.Step(TimeSpan.Zero);
			}
		}

		/// <summary>Clears the <see cref="Path"/> list associated with this simulated GPS instance.</summary>
		public void ClearPath()
		{
			lock (this)
				this.path = new List<LatLon>();
		}

		/// <summary>Sets the <see cref="Path"/> list, by clearning the existing points in it, and replacing them with those from the specified input.</summary>
		/// <param name="path">A path to be followed.</param>
		public void SetPath(IEnumerable<LatLon> path)
		{
			lock(this)
			{
				this.path = new List<LatLon>(path);
				this.progress_current_segment = 0;
				if(this.path.Count > 0)
				{
					// The location snaps to the first point and the speed is looked up there.
					this.location = this.path[0];
					this.NavigationEnded();

					//The heading for the very first segment translates to the location_heading,
					//and hence this.segmentHeading.
					foreach(var p in this.path)
					{
						// Points equal to the start are skipped; if all are, the previous heading
						// is kept.
						if(p != this.location)
						{ 
							this.segmentHeading = this.location_heading = MathUtil.GetHeading(this.location, p);
							break;
						}
					}
				}
				
				// With an empty path, this step reports speed 0.
				this.Step(TimeSpan.Zero);
			}
		}

		/// <summary>Simulates the behaviour of an actual GPS unit. Use if also <see cref="SimulationMode.FollowNavigation" />.</summary>
		/// <remarks>
		/// This method does nothing if the <see cref="Mode" /> does not require this method to be called.
		/// <para>
		/// Only the route position of <paramref name="path" /> is considered.
		/// </para>
		/// </remarks>
		/// <param name="path">The path being followed by navigation.</param>
		public void BeginNavigation(IEnumerable<LatLon> path)
		{
			if((this.mode & SimulationMode.FollowNavigation) != 0)
				this.SetPath(path);
		}

		/// <summary>Simulates the behaviour of an actual GPS unit. Use if also <see cref="SimulationMode.FollowNavigation" />.</summary>
		/// <remarks>This method does nothing if the <see cref="Mode" /> does not require this method to be called.</remarks>
		public void EndNavigation()
		{
			if((this.mode & SimulationMode.FollowNavigation) != 0)
				this.ClearPath();
		}

		/// <summary>The time of the simulation. (not read-only).</summary>
		/// <remarks>
		/// Think of this output time as a 'clock-on-the-wall' time, not the real time the code takes to run.
		/// </remarks>
		public DateTime Time
		{
			get { lock(this) return time; }
			set { lock(this) time = value; }
		}

		/// <summary>A multiplier applied to the speed.</summary>
		public double SpeedMultiplier
		{
			get { lock(this) return speedMultiplier; }
			// This takes effect only when speed is next recomputed in NavigationEnded, at a
			// segment end, pause end, SetPath or SetLocation.
			set { lock(this) speedMultiplier = value; }
		}

		/// <summary>A multiplier applied to the rate at which the time moves forward.</summary>
		public double TimeMultiplier
		{
			get { lock(this) return timeMultiplier; }
			// Only the automatic ticker uses this; direct Step calls ignore it.
			set { lock(this) timeMultiplier = value; }
		}

		/// <summary>A multiplier of timeMultiplier/second.  This should be a positive number or zero.</summary>
		public double TickRate
		{
			get { lock(this) return tickRate; }
			set
			{
				lock(this)
				{
					// An unchanged rate returns early, without waking or restarting the thread.
					if (tickRate == value)
						return;
					this.tickRate = value;
				}

				// This is outside the lock because it may Join the old thread.
				this.AutoThreadProvider();
			}
		}

		private void AutoThreadProvider()
		{
			Thread threadTerminate = null;

			lock (this)
			{
				// Ticking needs all three: a positive rate, power, and the TickAutomatically flag.
				bool shouldAutoTick = tickRate > 0 && this.poweredUp && 
										(this.mode & SimulationMode.TickAutomatically) != 0;

				bool alreadyAutoTicking = this.autoThread != null;


				if (alreadyAutoTicking)
				{
					//We dont need the thread as we dont need to automatically tick
					if (!shouldAutoTick)
					{
						// Clearing autoThread is the stop signal that the thread's ownership check
						// reads.
						threadTerminate = autoThread;
						autoThread = null;
					}

					// If we don't need it then we don't want it.
					// If autoTick gets turned off, autoThread is set to null
					// The thread in question then terminates as soon it can (possibly after using very little time)
				}
				//We're not auto ticking, but we should be...
				else if (shouldAutoTick)
				{
					// The new thread blocks on the lock until this method releases it.
					autoThread = GBThread.CreateThread(new ThreadStart(AutoTickerThread), Repositories.Repository.Persist, "SimulatedGps Thread", ThreadPriority.Normal);
					autoThread.Start();
				}

				//As the thread have changed, lets force the thread to wake up.
				threadWakeUpEvent.Set();
			}

			// Trying to Join() inside the lock will cause a deadlock as that leaves the lock, and tries to lock again.
			if(threadTerminate != null)
				threadTerminate.Join();
		}

		/// <summary>The body of the thread that steps the simulation forward at the
		/// <see cref="TickRate">tickrate</see>.
		/// </summary>
		private void AutoTickerThread()
		{
			while (true)
			{
				int ms;
				double fSeconds;
				lock (this)
				{
					// Ownership check: a thread that has been replaced, or cleared by Dispose or
					// AutoThreadProvider, leaves the loop.
					if (autoThread != Thread.CurrentThread)
						break;

					if (tickRate > 0)
					{
						// With tickRate 2 the wait is 500 ms and each tick advances
						// timeMultiplier/2 seconds. With a timeMultiplier of 4, that is 2
						// simulated seconds per half real second. The cast truncates, so tickRate
						// 3 waits 333 ms while stepping a full third of a second.
						ms = (int)(1000.0 / tickRate);
						fSeconds = timeMultiplier/tickRate;
					}
					else
					{
						ms = -1;
						fSeconds = 0;
					}
				}

				// WaitOne returns true when signalled by a settings change or a stop, and the loop
				// then starts over to re-read them without stepping. It returns false on timeout,
				// which is a real tick.
				if(!threadWakeUpEvent.WaitOne(ms, false))
				{
					if(fSeconds > 0)
					{
						lock(this)
						{
							// The stop may have come while waiting, so ownership is checked again
							// before stepping.
							if(autoThread != Thread.CurrentThread)
								break;
						}

						//We're not exiting out due to a signal being sent,
						//however time has passed anyway... lets move forward in time.
						this.Step(TimeSpan.FromSeconds(fSeconds));
					}
				}
			}
		}

		/// <summary>Steps forward the specified time duration.</summary>
		/// <remarks>TimeMultiplier is NOT taken into consideration.</remarks>
		public void Step(TimeSpan duration)
		{
			// The handler is captured under the lock and invoked after it is released, so
			// subscribers never run while holding it.
			EventHandler finalHandler= null;
			lock(this)
			{
				// While powered down, Step changes nothing and raises no event.
				if (!poweredUp)
					return;

				// While the pause stays positive, the duration passes through unchanged. On the
				// step that ends it, only the time past the pause remains: a 1 s pause and a 3 s
				// step leave 2 s.
				duration = UpdatePausing(duration);

				//Are we currently on a pause, or do we have a path (or both)...
				if (path.Count > 0 && pause <= TimeSpan.Zero)
					UpdateFollowingPath(duration);
				else
					speed = 0;

				UpdateNoise(duration); // Updates the clock and the reported position.

				finalHandler = Update;
			}
			if (finalHandler != null)
				finalHandler(this, null);
		}



		/// <summary>Called by Step, and Step is Called by <see cref="AutoTickerThread"/> at the rate defined by <see cref="TickRate"/>.</summary>
		/// <param name="duration"></param>
		private void UpdateNoise(TimeSpan duration)
		{
			this.time += duration;
			// Each report gets the next sequence number, so the constructor's step is number 1.
			// TickCount advances by simulated milliseconds, not the real clock. Speed is converted
			// from m/s to the reported mph.
			this.position = new Position(++count)
							{
								heading = location_heading,
								location = location,
								speed = MathUtil.ConvertUnits(speed, SpeedUnit.MetersPerSecond, SpeedUnit.MilesPerHour),
								units = SpeedUnit.MilesPerHour,
								TickCount = this.position.TickCount + (int)duration.TotalMilliseconds,
								time = this.time,
								quality = new GpsQuality
										  {
										  	indicators = GpsQualityIndicators.NumSats | GpsQualityIndicators.Mode,
                                			NumSats = 10,
								  			Mode = GpsFixType.FixType3d,
										  }
							};
		}

		/// <summary>During Step. Updates the pause time.</summary>
		/// <param name="duration"></param>
		private TimeSpan UpdatePausing(TimeSpan duration)
		{

			if (pause > TimeSpan.Zero)
			{
				pause -= duration;
				if (pause <= TimeSpan.Zero)
				{
					// Pause is now zero or negative, so its negation is the overshoot.
					duration = TimeSpan.Zero - pause;
					pause = TimeSpan.Zero;
					// Speed was held at 0 during the pause and is looked up again here.
					NavigationEnded();
				}
			}
			return duration;
		}

		/// <summary>A step in UpdatePosition when we have a path, and are not in a "pausing".</summary>
		/// <param name="duration">The amount of the timeline to be stepped through.</param>
		private void UpdateFollowingPath(TimeSpan duration)
		{
			// Meters to move, as seconds times meters per second. 10 s at 6.7 m/s gives 67 m.
			double distanceRemaining = (duration.TotalSeconds * speed);
			
			while(path.Count > 1)
			{
				var distanceThisSegment = path[0].DistanceTo(path[1], DistanceUnit.METERS);
				// Zero-length segments are dropped here, before the division below.
				if (distanceThisSegment <= 0)
				{
					//Same start point as end point, no distance to move, just move to next path segment.
					path.RemoveAt(0);
					continue;
				}
				//Progress is how far this last segment we've moved. (0..1) 
				progress_current_segment += distanceRemaining/distanceThisSegment;

				if(progress_current_segment < 1)
				{
					location = MathUtil.Interpolate(path[0], path[1], progress_current_segment);
					CalculateHeading();
					return;
				}

				// We've read the end of a path segment, it is possible we've read have path to read...
				NavigationEnded();
				// Overshoot is carried into the next segment: progress 1.3 on a 100 m segment
				// carries 30 m.
				distanceRemaining = distanceThisSegment * (progress_current_segment - 1);

				// Setup if we find another valid path.
				progress_current_segment = 0;
				// The finished segment's heading becomes the start of the next corner blend in
				// CalculateHeading.
				segmentHeading = MathUtil.GetHeading(path[0], path[1]);

				// Move to next part of the path
				path.RemoveAt(0);
				location = path[0];

				// We've read the last point in our path
				if(path.Count == 1)
				{
					// Reaching the last point discards any leftover distance; later steps report
					// speed 0.
					path.Clear();
					return;
				}
			}

			// A single remaining point is the end of the path.
			path.Clear();
		}

		/// <summary>Given the current location and heading, uses the current path to estimate the future locations of the entity.</summary>
		/// <remarks>
		/// The heading of the simulated GPS entity does not math the heading of the
		/// line between the point associated with it's location, and the one ahead of it (in the
		/// current path). This method estimates the location of the future points by assuming the instance
		/// takes a semi-circular turn between the current heading, and the heading of the line ahead of it,
		/// and behind it.
		/// </remarks>
		private void CalculateHeading()
		{
			// The turning radius defaults to 0, so neither corner branch can be taken and the
			// division by 2 * turningRadius never runs with zero.
			var turningRadius = this.turningRadius;

			var distance_to_next_node = location.DistanceTo(path[1], DistanceUnit.METERS);
			var distance_to_nearest_node = location.DistanceTo(path[0], DistanceUnit.METERS);

			var path_heading = MathUtil.GetHeading(path[0], path[1]);

			// If we're close to the end of the current segment, then we can calculate the heading as
			// though we're travelling around a corner.
			if (distance_to_nearest_node < turningRadius)
			{
				// Before the corner node the heading blends from the previous segment. With radius
				// 20 m and 10 m past the node, (10 + 20) / 40 = 0.75 of the turn is applied, and
				// exactly half at the node itself.
				double heading_diff = MathUtil.HeadingDiff(this.segmentHeading, path_heading);
				this.location_heading = this.segmentHeading +
					heading_diff * ((distance_to_nearest_node + turningRadius) / (2 * turningRadius));
			}
			// Likewise, if we're close to the end of a segment, then calculate the heading
			// in the same fashion as above.
			else if (distance_to_next_node < turningRadius && path.Count > 2)
			{
				var next_segment_heading = MathUtil.GetHeading(path[1], path[2]);
				double heading_diff = MathUtil.HeadingDiff(path_heading, next_segment_heading);
				// After the segment, the blend runs from 0 at radius distance to half the turn at
				// the node. With radius 20 m and 5 m to go, that is 15 / 40 = 0.375. Count > 2
				// guarantees path[2].
				this.location_heading = path_heading + heading_diff * ((turningRadius - distance_to_next_node) / (2 * turningRadius));
			}
			else
			{
				this.location_heading = path_heading;
			}
		}

		/// <summary>Set the turning radius in a given unit.</summary>
		/// <param name="value">The turning radius.</param>
		/// <param name="units">The unit in which the turning radius is specified.</param>
		public void SetTurningRadius(double value, DistanceUnit units)
		{
			this.turningRadius = MathUtil.ConvertUnits(value, units, DistanceUnit.METERS);
		}

		/// <summary>Get the turning radius in a given unit.</summary>
		/// <param name="units">The unit in which the turning radius is specified.</param>
		/// <returns>The turning radius.</returns>
		public double GetTurningRadius(DistanceUnit units)
		{
			return MathUtil.ConvertUnits(this.turningRadius, DistanceUnit.METERS, units);
		}

		/// <summary>Recalculates the speed at the current location and heading.</summary>
		private void NavigationEnded()
		{
			// The result is in meters per second; with the default provider, each call is a
			// reverse geocode.
			this.speed = speedCalculator(location, location_heading) * speedMultiplier;
		}

		/// <summary>Makes the simulation active, and performs simulation.</summary>
		public void PowerUp()
		{
			lock (this)
				this.poweredUp = true;

			this.AutoThreadProvider();
		}

		/// <summary>Puts the simulation to "sleep".</summary>
		public void PowerDown()
		{
			lock (this)
				this.poweredUp = false;
			this.AutoThreadProvider();
		}

		/// <summary>Whether or not the simulation is awake, and simulating.</summary>
		public bool PoweredUp
		{
			get { return this.poweredUp; }
		}


		/// <summary>A combination of all data relating to GPS information.</summary>
		public Position Position
		{
			get { lock (this) return position; }
		}

		/// <summary>An event fired when the location object has been updated.</summary>
		public event EventHandler Update;

		/// <summary>The event fired when any exceptions occur in a worker thread of Active GPS.</summary>
		public event Action<Exception> GPSException { add {} remove {} } // Not used.
	}
}
