namespace Zennetia.GeoBase.Navigation {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;
	using System.Windows.Forms;

	using App.Geocoding;
	using Zennetia.GeoBase;
	using Zennetia.GeoBase.Collections.Generic;
	using Zennetia.GeoBase.Diagnostics;
	using Zennetia.GeoBase.Exceptions;
	using Zennetia.GeoBase.GeoStream;
	using Zennetia.GeoBase.Internal;
	using Zennetia.GeoBase.Internationalization;
	using Zennetia.GeoBase.Navigation.Announcements;
	using Zennetia.GeoBase.Repositories;
	using Zennetia.GeoBase.Routing;

	public class NavigationManager : IMapRenderer, IMapMouseHandler, IDisposable { 
		private event EventHandler ArriveEvent;
		private event EventHandler RequestDirectionsEvent;

		public event EventHandler Arrive {
			// Lock-free add: the CompareExchange loop retries until no other thread changed the
			// delegate between read and write.
			add { EventHandler oldValue, offValue;
				do {
					oldValue = ArriveEvent;
					offValue = (EventHandler)Delegate.Combine(oldValue, value);
				} while(oldValue != Interlocked.CompareExchange(ref ArriveEvent, offValue, oldValue));
			}
			remove { EventHandler oldValue, offValue;
				do {
					oldValue = ArriveEvent;
					offValue = (EventHandler)Delegate.Remove(oldValue, value);
				} while(oldValue != Interlocked.CompareExchange(ref ArriveEvent, offValue, oldValue));
			}
		}
		public event EventHandler RequestDirections {
			add { EventHandler oldValue, offValue;
				do {
					oldValue = RequestDirectionsEvent;
					offValue = (EventHandler)Delegate.Combine(oldValue, value);
				} while(oldValue != Interlocked.CompareExchange(ref RequestDirectionsEvent, offValue, oldValue));
			}
			remove { EventHandler oldValue, offValue;
				do {
					oldValue = RequestDirectionsEvent;
					offValue = (EventHandler)Delegate.Remove(oldValue, value);
				} while(oldValue != Interlocked.CompareExchange(ref RequestDirectionsEvent, offValue, oldValue));
			}
		}

		#region Public Enumerations

		/// <summary>
		/// The method by which the NavigationManager changes the map zoom level.
		/// </summary>
		public enum MapMode {
			/// <summary>
			/// The NavigationManager uses the zoom speed thresholds to set the map
			/// zoom level.
			/// </summary>
			CrossoverZoom,
			/// <summary>
			/// The NavigationManager cycles through the fixed zoom levels provided,
			/// which are also useful for the manual zoom mode. 
			/// </summary>
			FixedZooms,
			/// <summary>
			/// The NavigationManager zooms at the current speed, following distance or
			/// limits set by the Turn Instructions. Defaults can be set using
			/// DynamicZoomSettings.
			/// </summary>
			DynamicZooms,
			/// <summary>
			/// The NavigationManager does not set the map zoom - probably because the
			/// zoom controls have been provided by the application using the
			/// NavigationManager.
			/// </summary>
			ManualZoom
		}

		#endregion
		#region Private Fields

		private const string eyecandy = "\t\t/|\\|";

		/// <summary>The map mode.</summary>
		private MapMode mapControlMode = MapMode.CrossoverZoom;
		/// <summary>The last status string.</summary>
		private string lastStatus;
		/// <summary>Whether the status text is user-entered.</summary>
		private bool statusIsPhrase;
		/// <summary>Whether to show the Gps type in the map.</summary>
		private bool showGpsType = false;
		private bool freeLook;
		private bool showMemoryStats;
		private bool forceAnnouncement;

		private Navigator navigator;
		private IAnnouncer announcer;
		private UnitSystem units;
		private MessagesBundle messagesBundle;
		private VehicleMarker vehicleIcon;
		private HorizonRenderer horizonRenderer;
		private INavigationStatus statusProvider;

		private bool enable = false;
		private LatLon lastGeocodeLocation;
		private GeoCodeFull lastGeoCode;
		private TimeSpan lastMapTime;
		private System.Nullable<MapPerspective> mapPerspective = null;
		private AutoResetEvent pumpAutoResetEvent;
		private bool debugMode;
		private string langPath;
		private string cultureName;
		internal MapCtrl mapControl;
		private DynamicZoomer dynamicZoomSettings;
		private SpeedZoomer dynamicSpeedBasedZoom;
		private DistanceZoomer dynamicDistanceBasedZoom;
		[Unobfuscated]
		internal AutoResetEvent PumpedEvent = new AutoResetEvent(false);
		[DllImport("coredll", EntryPoint="SystemIdleTimerReset")]
		private static extern void SystemIdleTimerReset();
		private DateTime gpsResetTime = DateTime.MinValue;
		private readonly object controlsLocker = new object();

		IntersectionLabeller intersectionLabeller = new IntersectionLabeller{Font = new Font(FontFamily.GenericSansSerif, 10)};
		Font statFont = new Font("Tahoma", 12, FontStyle.Regular);
		Brush statBrush = Brushes.Red;
		Brush statBackgroundBrush = new SolidBrush(Color.FromArgb(128, Color.White));
		MovementRenderer movementArrow = new MovementRenderer();
		private bool showMovementArrow = true;

		private bool renderHorizon = true;
		private const double intialSlowZoomMapScaleInM = 1.3;
		private const double initialFastZoomMapScaleInM = 1.5;

		private const double initialSlowZoom = 0.2;
		private const double initialFastZoom = 0.3;
		private double slowZoom = initialSlowZoom;
		private double fastZoom = initialFastZoom;
		private int twoDRecentreBorderSize = int.MaxValue;
		private double crossoverSpeedKilometersPerHour = 50.0;
		private MapOrientation orientation = MapOrientation.VehicleHeading;
		private bool announcerEnabled = true;

		// each zoom level has a threshold indicating the top level (medium zoom) speed for that zoom
		internal SortedList<double, ZoomLevel> zoomLevels = new SortedList<double, ZoomLevel>();
		/// <summary>The zoom level.</summary>
		private int zoomLevel = -1;
		private bool continueRunning = true;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the NavigationManager class.
		/// </summary>
		/// <param name="map">The map to use for rendering.</param>
		/// <param name="langPath">The path to the directory containing language files.</param>
		/// <param name="cultureName">The culture name used for localization.</param>
		public NavigationManager(MapCtrl map, string langPath, string cultureName) : this(map, langPath, cultureName, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the NavigationManager class.
		/// </summary>
		/// <param name="map">The map to use for rendering.</param>
		/// <param name="langPath">The path to the directory containing language files.</param>
		/// <param name="culture">The culture used for localization.</param>
		public NavigationManager(MapCtrl map, string langPath, CultureInfo culture) : this(map, langPath, culture.Name)
		{
		}

		/// <summary>
		/// Initializes a new instance of the NavigationManager class.
		/// </summary>
		/// <param name="map">The map to use for rendering.</param>
		/// <param name="langPath">The path to the directory containing language files.</param>
		/// <param name="culture">The culture used for localization.</param>
		/// <param name="debugMode">Whether to make debug entries in the language files.</param>
		public NavigationManager(MapCtrl map, string langPath, CultureInfo culture, bool debugMode) : this(map, langPath, culture.Name, debugMode)
		{
		}

		/// <summary>
		/// Initializes a new instance of the NavigationManager class.
		/// </summary>
		/// <param name="map">The map to use for rendering.</param>
		/// <param name="langPath">The path to the directory containing language files.</param>
		/// <param name="cultureName">The culture name used for localization.</param>
		/// <param name="debugMode">Whether to make debug entries in the language files.</param>
		public NavigationManager(MapCtrl map, string langPath, string cultureName, bool debugMode)
		{
			// The bundle is created before the navigator because the navigator's turn texts come
			// from it.
			DirectoryMessagesBundle messagesBundle = new DirectoryMessagesBundle(langPath, "lang.xml", cultureName, debugMode);

			// StaticGps is only a starting source until SetGps supplies a real one.
			// AutoRaiseEvents is off so events are raised by the pump thread after AddPoint.
			this.navigator = new Navigator(new StaticGps(34, -118), messagesBundle) {
				AutoRaiseEvents = false
			};
			this.messagesBundle = messagesBundle;

			this.langPath = langPath;
			this.cultureName = cultureName;
			this.debugMode = debugMode;

			this.mapControl = map;
			// The map starts at the slow zoom so the first frame matches crossover mode's value at
			// standstill.
			this.mapControl.Zoom = initialSlowZoom;
			pumpAutoResetEvent = new AutoResetEvent(false);

			this.vehicleIcon = new VehicleMarker(navigator);

			this.horizonRenderer = new HorizonRenderer();

			Units = UnitSystem.Metric;

			// Event handlers:

			navigator.RouteCalculating += delegate { InvalidateControls(); };
			navigator.RouteChanged += delegate { InvalidateControls(); };

			this.navigator.Arrived += RaiseArriveEvent;

			#region Navigator config
			navigator.AddNotification(new DepartureNotification(Announce));

			// Announce 3, 8 and 20 seconds out for entrance ramps, turns etc.
			this.navigator.AddNotification(new BeforeTurnTimeNotification(TimeSpan.FromSeconds(3), TimeSpan.Zero, Announce));
			this.navigator.AddNotification(new BeforeTurnTimeNotification(TimeSpan.FromSeconds(8), TimeSpan.Zero, Announce));
			this.navigator.AddNotification(new BeforeTurnTimeNotification(TimeSpan.FromSeconds(20), TimeSpan.Zero, Announce));

			// Announce at 750, 2000m for exits, ramps etc.
			this.navigator.AddNotification(new BeforeTurnDistanceNotification(750, 450, DistanceUnit.METERS, Announce));
			this.navigator.AddNotification(new BeforeTurnDistanceNotification(2000, 1750, DistanceUnit.METERS, Announce));
			// Exit the roundabout beep
			this.navigator.AddNotification(new RoundaboutExitNotification(QuickBeep));
			#endregion

			ShowGpsType = false;

			// Setup dynamic zoom mechanism
			dynamicSpeedBasedZoom = new SpeedZoomer();
			dynamicDistanceBasedZoom = new DistanceZoomer();
			// DynamicZoomSettings must be created after the two zoomers it reaches into.
			DynamicZoomSettings = new DynamicZoomer(this);
			this.dynamicSpeedBasedZoom.AddZoomLevel(120, 45, TimeSpan.FromSeconds(3));
			this.dynamicSpeedBasedZoom.AddZoomLevel(140, 65, TimeSpan.FromSeconds(3));
			this.dynamicSpeedBasedZoom.AddZoomLevel(160, 85, TimeSpan.FromSeconds(3));
			this.dynamicDistanceBasedZoom.AddZoomLevel(75, 150, TimeSpan.FromSeconds(3));

			// Levels are added in rising zoom order; the first call sets Zoom to 0, the 2.5D
			// vehicle-heading level.
			AddZoomLevel(new ZoomLevel(initialSlowZoom, MapPerspective.TwoPointFiveD, MapOrientation.VehicleHeading));
			AddZoomLevel(new ZoomLevel(initialFastZoomMapScaleInM, MapPerspective.TwoD, MapOrientation.VehicleHeading));
			AddZoomLevel(new ZoomLevel(25, MapPerspective.TwoD, MapOrientation.North));

			// Resume subscribes to Navigator.Update before the pump thread starts, so no update is
			// lost.
			Resume();

			Thread thrd = GBThread.CreateThread(this.ThreadMethod, Repository.CurrentRepository, "Navigator Pump Thread", ThreadPriority.Normal);
			thrd.Start();
		}

		#endregion

		public RenderMode RequiredRendermodes {
			get {
				// Uses the same lock as Render so the set of renderers can't change between this
				// query and the draw.
				lock (this) {
					RenderMode required = navigator.RequiredRendermodes | horizonRenderer.RequiredRendermodes;

					if (intersectionLabeller != null) {
						required |= intersectionLabeller.RequiredRendermodes;
					}

					if (statusProvider != null) {
						required |= statusProvider.RequiredRendermodes;
					}

					if (VehicleIcon != null) {
						required |= VehicleIcon.RequiredRendermodes;
					}

					return required;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show a movement
		/// arrow at the next turn along the route.
		/// </summary>
		public bool ShowMovementArrow {
			get { return showMovementArrow; }
			set {
				showMovementArrow = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets the movement arrow.
		/// </summary>
		public MovementRenderer MovementArrow {
			get { return movementArrow; }
		}

		public void Render(Graphics graphics, RenderContext rc)
		{
			lock (this) {
				// Draw the Turn Instructions:
				if (navigator.Destination != null) {
					if ((rc.Mode & navigator.RequiredRendermodes) != 0)
						navigator.Render(graphics, rc);
					if (ShowMovementArrow && navigator.Directions != null && navigator.CurrentNavigationEvent != null && (rc.Mode & movementArrow.RequiredRendermodes) != 0) {
						movementArrow.Movement = navigator.CurrentNavigationEvent.Dir;
						movementArrow.Render(graphics, rc);
					}
				}

				if (RenderHorizon && (rc.Mode & horizonRenderer.RequiredRendermodes) != 0) {
					horizonRenderer.Render(graphics, rc);
				}

				if (!rc.Map.RenderLabels && (rc.Mode & intersectionLabeller.RequiredRendermodes) != 0) {
					// Only while suspended does the labeller follow the map centre and heading;
					// while enabled its position is left as it is.
					if (!enable)
						intersectionLabeller.UpdatePosition(rc.Map.Center, rc.Map.Heading);
					intersectionLabeller.Render(graphics, rc);
				}

				if (statusProvider != null && (rc.Mode & statusProvider.RequiredRendermodes) != 0) {
					statusProvider.Render(graphics, rc);
				}

				if (VehicleIcon != null && (rc.Mode & VehicleIcon.RequiredRendermodes) != 0) {
					VehicleIcon.Render(graphics, rc);
				}

				if (ShowMemoryStats && rc.Mode == RenderMode.PostLabelling) {
					string mem = getMemoryStats();
					SizeF memSize = graphics.MeasureString(mem, statFont);
					graphics.FillRectangle(statBackgroundBrush, 0, 0, memSize.Width, memSize.Height);
					graphics.DrawString(mem, statFont, statBrush, 0, 0);

				}

				// Memory stats and GPS type use the same corner, so the GPS type is drawn only
				// when memory stats are off.
				if (!ShowMemoryStats && ShowGpsType && rc.Mode == RenderMode.PostLabelling) {
					string gpsType;
					if (navigator.Gps != null) {
						gpsType = navigator.Gps.GetType().Name;
						if (navigator.Gps is FilteredGps) {
							if (((FilteredGps)navigator.Gps).InnerGps != null) {
								gpsType += string.Format(" ({0})", ((FilteredGps)navigator.Gps).InnerGps.GetType().Name);
							} else {
								gpsType += " (null)";
							}
						}
					} else {
						gpsType = "null Gps";
					}

					SizeF gpsSize = graphics.MeasureString(gpsType, statFont);
					graphics.FillRectangle(statBackgroundBrush, 0, 0, gpsSize.Width, gpsSize.Height);
					graphics.DrawString(gpsType, statFont, statBrush, 0, 0);
				}
			}
		}

		/// <summary>
		/// Gets a MapMouseEventsHandler to respond when the user clicks on the map.
		/// </summary>
		public MapMouseEventsHandler MapMouseEventsHandler {
			get { return null; }
		}

		/// <summary>
		/// Handles a hit test for a given coordinate.
		/// </summary>
		public IMapMouseHandler HitTest(int x, int y, IMap aMap)
		{
			return statusProvider != null ? statusProvider.HitTest(x, y, aMap) : null;
		}

		public void SetControls(LabelBox instructions, LabelBox address, LabelBox speed, TurnBox turn, LabelBox eta)
		{
			SetControls(new DefaultNavigationStatus(instructions, address, speed, turn, eta, messagesBundle));
		}

		/// <summary>
		/// Gets or sets whether the horizon is rendered.
		/// </summary>
		public bool RenderHorizon {
			get { return renderHorizon; }
			set {
				renderHorizon = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets the renderer used to draw the horizon.
		/// </summary>
		public HorizonRenderer HorizonRenderer {
			get { return horizonRenderer; }
		}

		/// <summary>
		/// Gets or sets the map zoom used at low speeds in crossover zoom mode.
		/// </summary>
		public double SlowZoom {
			get { return slowZoom; }
			set {
				slowZoom = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the map zoom used at high speeds in crossover zoom mode.
		/// </summary>
		public double FastZoom {
			get { return fastZoom; }
			set {
				fastZoom = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the map controlled by the NavigationManager.
		/// </summary>
		public MapCtrl MapCtrl {
			get { return mapControl; }
			set { mapControl = value; }
		}

		/// <summary>
		/// Gets the Announcer.
		/// </summary>
		public IAnnouncer Announcer {
			get {
				// When no SimpleRepository covers the country at the vehicle location, a TTS
				// announcer is dropped here and rebuilt below through CreateAnnouncer. This runs a
				// reverse geocode on every access.
				if (!SimpleRepositoryMatchesCurrentCountry() && (announcer is TTSAnnouncer)) {
					CreateAnnouncer();
				}
				
				if(announcer==null) {
					AddNewAnnouncer();
				}
				
				return announcer;
			}
		}
		
		/// <summary>
		/// Only disposes and clears the announcer; AddNewAnnouncer builds the replacement.
		/// </summary>
		private void CreateAnnouncer() {
			lock (controlsLocker) {
				if (announcer != null) {
					announcer.Dispose();
					announcer = null;
				}
			}
		}
		
		private void AddNewAnnouncer() {
			lock (controlsLocker) {
				// Checked again under the lock so two threads asking for Announcer at once build
				// only one announcer.
				if (announcer == null) {
					announcer = CreateAnnouncer(langPath, cultureName, debugMode);
					// A new announcer gets the current units, because the Units setter only
					// reaches an announcer that already exists.
					announcer.Units = Units;
				}
			}
		}

		/// <summary>
		/// Override this method if you would like to make your Announcer for your NavigationManager
		/// </summary>
		/// <param name="langPath">The language path.</param>
		/// <param name="cultureName">The culture name.</param>
		/// <param name="debugMode">If in debug mode.</param>
		/// <returns>An announcer for your NavigationManager.</returns>
		protected virtual IAnnouncer CreateAnnouncer(string langPath, string cultureName, bool debugMode)
		{
			return new XmlWaveAnnouncer(langPath, cultureName, debugMode) {
				BellEnabled = false
			};
		}

		/// <summary>
		/// Determines whether the simplerepository set in the repositories list matches the current country
		/// </summary>
		/// <returns>False if simplerepository is not the current country; true otherwise.</returns>
		bool SimpleRepositoryMatchesCurrentCountry()
		{
			// Returns false when the location cannot be geocoded to a country, so this case counts
			// as not matching.
			var country = GeoCoder.ReverseGeoCode(navigator.Location);
			if (country != null)
			{
				foreach(var repository in Repository.CurrentThreadRepository.GetRepositories())
				{
					var simpleRepository = repository as SimpleRepository;
					if (simpleRepository != null)
					{
						if (simpleRepository.HasCountryData(country.Country))
							return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The icon representing the current vehicle navigated by the NavigationManager.
		/// </summary>
		public VehicleMarker VehicleIcon {
			get { return vehicleIcon; }
			set {
				vehicleIcon = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Whether to use the Announcer to announce events to the driver.
		/// </summary>
		public bool AnnouncerEnabled {
			get { return announcerEnabled; }
			set { announcerEnabled = value; }
		}

		/// <summary>
		/// The Navigator used by the NavigationManager.
		/// </summary>
		public Navigator Navigator {
			get { return navigator; }
		}

		/// <summary>
		/// Gets or sets the UnitSystem (Metric or Imperial) used by the Announcer for text-to-speech.
		/// </summary>
		public UnitSystem Units {
			get { return units; }
			set {
				units = value;
				if (announcer != null) {
					announcer.Units = value;
				}
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the orientation of the map (ie whether the driver can see North, the Vehicle Heading or Nothing).
		/// </summary>
		public MapOrientation Orientation {
			get { return orientation; }
			set {
				orientation = value;
				Invalidate();
			}
		}

		/// <summary>
		/// How the NavigationManager assumes control of the map zoom level.
		/// </summary>
		public MapMode MapControlMode {
			get { return mapControlMode; }
			set {
				mapControlMode = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the zoom level, an index into the FixedZoomLevels list.
		/// </summary>
		public int Zoom {
			get {
				return zoomLevel;
			}
			set {
				lock(zoomLevels) {
				// A value past the end is clamped to the last level. A negative value selects
				// level 0, or -1 when the list is empty.
				if (value < zoomLevels.Count) {
					if (value >= 0) {
						zoomLevel = value;
					} else {
						zoomLevel = Math.Min(0, zoomLevels.Count - 1);
					}
				} else {
					zoomLevel = zoomLevels.Count - 1;
				}
				}
				Invalidate();
			}
		}

		/// <summary>
		/// Gets the current ZoomLevel.
		/// </summary>
		public ZoomLevel CurrentZoom {
			get {
				lock(zoomLevels) {
					if (Zoom >= 0 && Zoom < zoomLevels.Count) {
						return zoomLevels.Values[Zoom];
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Whether to show memory statistics.
		/// </summary>
		public bool ShowMemoryStats {
			get { return showMemoryStats; }
			set {
				showMemoryStats = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Whether to show the Gps type being used in the top left corner.
		/// Not shown when ShowMemoryStats is shown.
		/// </summary>
		public bool ShowGpsType {
			get { return showGpsType; }
			set {
				showGpsType = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets the map time of the last Render called.
		/// </summary>
		public TimeSpan LastMapTime {
			get { return lastMapTime; }
		}

		/// <summary>
		/// Gets the instance of the class providing the current navigation status.
		/// </summary>
		public INavigationStatus StatusInfo {
			get { return statusProvider; }
		}

		/// <summary>
		/// Whether the camera is free to pan around the map, or whether it should be locked to the car's location.
		/// </summary>
		public bool FreeLook {
			get { return freeLook; }
			set {
				freeLook=value;
				Invalidate();
			}
		}

		/// <summary>
		/// Makes announcer ignore short or long margin (useful for debugging)
		/// </summary>
		protected bool ForceAnnouncement {
			get {
				return forceAnnouncement;
			}
			set {
				forceAnnouncement = value;
			}
		}

		/// <summary>
		/// The size of the area at the center of the map (when using any orientation except North Up) within
		/// which the vehicle can be placed before the map recenters.
		/// </summary>
		public int TwoDRecenterBorderSize {
			get { return twoDRecentreBorderSize; }
			set {
				twoDRecentreBorderSize = value;
				Invalidate();
			}
		}

		#region Event Listener Members

		/// <summary>
		/// Changes the culture/language that the NavigationManager uses.
		/// Be sure to suspend the NavigationManager before you call this method.
		/// </summary>
		/// <param name="langPath">The path to the directory containing language files.</param>
		/// <param name="cultureName">The name of the target culture.</param>
		/// <param name="debugMode">Whether to log missing strings.</param>
		/// <exception cref="NavigationManagerNotSuspendedException">If this method is called while the NavigationManager is still enabled (running).</exception>
		public void ChangeCulture(string langPath, string cultureName, bool debugMode)
		{
			// The culture fields and the announcer are replaced without locks, so this is refused
			// while the pump and display could be reading them.
			if (enable) {
				throw new NavigationManagerNotSuspendedException("Cannot set change culture unless NavigationManager is suspended.");
			}

			// Disposed and cleared here; the Announcer getter builds a new one for the new culture
			// on next use.
			if (announcer != null) {
				announcer.Dispose();
				announcer = null;
			}
			this.langPath = langPath;
			this.cultureName = cultureName;
			this.debugMode = debugMode;
			messagesBundle = new DirectoryMessagesBundle(langPath, "lang.xml", cultureName, debugMode);

			if (navigator != null) {
				navigator.MessagesBundle = this.messagesBundle;
			}

			if (statusProvider != null && statusProvider is DefaultNavigationStatus) {
				(statusProvider as DefaultNavigationStatus).MessagesBundle = this.messagesBundle;
			}
		}

		/// <summary>
		/// Changes the culture/language that the NavigationManager uses.
		/// Be sure to suspend the NavigationManager before you call this method.
		/// </summary>
		/// <param name="langPath">The path to the directory containing language files.</param>
		/// <param name="culture">The target culture.</param>
		/// <param name="debugMode">Whether to log missing strings.</param>
		/// <exception cref="NavigationManagerNotSuspendedException">If this method is called while the NavigationManager is still enabled (running).</exception>
		public void ChangeCulture(string langPath, CultureInfo culture, bool debugMode)
		{
			ChangeCulture(langPath, culture.Name, debugMode);
		}

		public void Resume()
		{
			// The enable flag keeps Update from being subscribed twice, which would make
			// NavigatorUpdated run twice for each update.
			if (!enable && navigator != null) {
				navigator.Update += this.NavigatorUpdated;
				enable = true;
			}
		}

		public void Suspend()
		{
			if (enable && navigator != null) {
				enable = false;
				navigator.Update -= this.NavigatorUpdated;
			}
		}

		private string getGpsInfo()
		{
			var gps = navigator.Gps;
			if (gps == null) return string.Empty;
			var pos = gps.Position;

			if (pos.quality.Mode == GpsFixType.FixNone) {
				// The dash count cycles 1..3 with PositionNumber, so the searching text appears to
				// move while no fix is found.
				return string.Format("{0} {1} {0}", "-".PadLeft(pos.PositionNumber % 3 + 1, '-'), messagesBundle.GetString("Strings", "gb_searching_for_gps"));
			}

			if (navigator.Destination != null && navigator.Directions == null) {
				return messagesBundle.GetString("Strings", "gb_drive_to_street");
			}

			// One character of eyecandy is chosen by PositionNumber, giving a spinner that
			// advances with each new position.
			return string.Format("{0} {1}", messagesBundle.GetString("Strings", "gb_num_satellites", pos.quality), eyecandy[pos.PositionNumber % eyecandy.Length]);
		}

		/// <summary>
		/// Adds the given zoom-level to the list of possible zoom levels.
		/// </summary>
		public void AddZoomLevel(ZoomLevel zoom)
		{
			lock(zoomLevels) {
				// SortedList.Add throws on a duplicate key, so two levels with the same zoom value
				// cannot both be added.
				zoomLevels.Add(zoom.Zoom, zoom);
				// The first level added makes Zoom valid, because -1 means "no level" and
				// UpdateDisplay indexes zoomLevels with Zoom.
				if (zoomLevel < 0) zoomLevel = 0;
			}
			Invalidate();
		}

		/// <summary>
		/// Removes the given zoom-level from the list of possible zoom levels.
		/// </summary>
		public void RemoveZoomLevel(ZoomLevel zoom)
		{
			lock(zoomLevels) {
				// Levels are keyed by their Zoom value, so this removes whatever level has an
				// equal zoom value, not only this object.
				zoomLevels.Remove(zoom.Zoom);
				if (zoomLevel >= zoomLevels.Count)
					zoomLevel = zoomLevels.Count - 1;
			}
			Invalidate();
		}

		public void ReplaceZoomLevels(ZoomLevel[] zooms, int initialZoom)
		{
			lock(zoomLevels) {
				// The order is checked so that array positions match SortedList positions;
				// initialZoom then refers to the same level the caller meant.
				if (!sortedAscending(zooms)) throw new UnexpectedArgumentException("zooms must be sorted in ascending order");
				// The list is cleared only after the sort check, so an unsorted array leaves
				// the existing levels in place.
				zoomLevels.Clear();
				for (int i = 0; i < zooms.Length; i++) {
					zoomLevels.Add(zooms[i].Zoom, zooms[i]);
				}
				zoomLevel = initialZoom >= zoomLevels.Count ? zoomLevels.Count - 1 : (initialZoom >= 0 ? initialZoom : Math.Min(0, zoomLevels.Count - 1));
			}
			Invalidate();
		}

		private static bool sortedAscending(ZoomLevel[] zooms)
		{
			// loop exits 1 iteration before length so that [i+1] index is valid 
			for (int i = 0; i < zooms.Length - 1; i++) {
				// Equal neighbours are rejected as well, since they would be duplicate keys.
				if (zooms[i].Zoom >= zooms[i+1].Zoom) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gets a list of all possible map zoom levels (sorted by increasing zoom, from zoomed in to zoomed out).
		/// </summary>
		/// <returns>A list of all possible map zoom levels (sorted by increasing zoom, from zoomed in to zoomed out).</returns>
		public IList<ZoomLevel> ZoomLevels {
			get {
				lock(zoomLevels) {
					return new List<ZoomLevel>(zoomLevels.Values);
				}
			}
		}

		/// <summary>
		/// Removes all possible zoom levels.
		/// </summary>
		public void ClearZoomLevels()
		{
			lock(zoomLevels) {
				// zoomLevel takes what the Zoom setter gives for -1 first; with the list still full,
				// its negative branch gives Math.Min(0, Count-1), which is 0. It stays 0 after the clear, so
				// CurrentZoom returns null but UpdateDisplay still indexes the empty list unless
				// crossover mode is used.
				zoomLevel = Math.Min(0, zoomLevels.Count - 1);
				zoomLevels.Clear();
			}
			Invalidate();
		}

		/// <summary>
		/// Gets the speed which marks the crossover between medium and high zoom.
		/// </summary>
		/// <param name="units">The unit in which the returned speed is expressed.</param>
		/// <returns>The speed which marks the crossover between medium and high zoom.</returns>
		public double GetZoomCrossoverSpeed(SpeedUnit units)
		{
			return MathUtil.ConvertUnits(crossoverSpeedKilometersPerHour, SpeedUnit.KilometersPerHour, units);
		}

		/// <summary>
		/// Sets the speed which marks the crossover between medium and high zoom.
		/// </summary>
		/// <param name="speed">The physical speed, in given units, to use to dictate the Map's speed-based zoom-level.</param>
		/// <param name="units">The unit in which the given speed is expressed.</param>
		public void SetZoomCrossoverSpeed(double speed, SpeedUnit units)
		{
			crossoverSpeedKilometersPerHour = MathUtil.ConvertUnits(speed, units, SpeedUnit.KilometersPerHour);
			Invalidate();
		}

		/// <summary>
		/// Stop forcing map perspective to the current forced mode and use MapPerspective.
		/// </summary>
		public void UnforceMapPerspective()
		{
			mapPerspective = null;
			Invalidate();
		}


		/// <summary>
		/// Force the map to use a specific MapPerspective, instead of using the map perspective property.
		/// </summary>
		public void ForceMapPerspective(MapPerspective persp)
		{
			mapPerspective = persp;
			Invalidate();
		}

		private void TryBegin(Action action)
		{
			try {
				// BeginInvoke can throw, for example when the map control's handle is not yet
				// created or is already destroyed; the error is logged rather than passed to the
				// caller.
				mapControl.BeginInvoke(action);
			} catch (Exception ex) {
				Log.LogException(ex);
			}
		}

		/// <summary>
		/// Set under lock(this) by Invalidate and cleared by UpdateDisplay, so a burst of
		/// Invalidate calls gives one display update.
		/// </summary>
		bool invalidated = false;

		/// <summary>
		/// Invalidates the NavigationManager's rendering capabilities, until next map redraw.
		/// </summary>
		public void Invalidate()
		{
			// Forces an overlay redraw, but only when visible to user
			lock (this) {
				invalidated = true;
			}
			TryBegin(UpdateDisplay);
		}

		/// <summary>
		/// Runs on the UI thread through BeginInvoke. Several Invalidate calls may queue several of
		/// these; the invalidated flag lets only the first do the work and the rest return at once.
		/// </summary>
		private void UpdateDisplay()
		{
			lock (this) {
				if (!invalidated)
					return;
				invalidated = false;
			}

			// A suspended manager leaves the map alone, but the flag has already been cleared, so
			// after Resume the map updates only on the next Invalidate.
			if (!enable) return;

			lock (this) {
				// When the GPS get a new position...
				Position gpsPosition = navigator.Position;

				// set the map zoom level...
				double mapzoom = mapControl.Zoom;
				double speedKmH = MathUtil.ConvertUnits(gpsPosition.speed, gpsPosition.units, SpeedUnit.KilometersPerHour);

				MapOrientation thisOrientation = Orientation;
				MapPerspective thisPerspective = thisOrientation == MapOrientation.North ? MapPerspective.TwoD : MapPerspective.TwoPointFiveD;
				MapPerspective zoomPerspective = MapPerspective.TwoD;

				// zoomLevels has its own lock because Zoom, AddZoomLevel and DynamicZoomer change
				// it from other threads.
				lock (zoomLevels) {
					if (zoomLevels.Count > 0) {
						// When zoomLevels is not empty, Zoom is kept within 0..Count-1 by the Zoom
						// setter, AddZoomLevel and RemoveZoomLevel, so this index is in range.
						ZoomLevel thisLevel = zoomLevels.Values[Zoom];
						if (thisLevel != null) zoomPerspective = thisLevel.Perspective;
					}
				}

				// Crossover mode is also the fallback when no fixed levels exist, since both other
				// branches index zoomLevels.
				if (MapControlMode == MapMode.CrossoverZoom || zoomLevels.Count == 0) {
					// Use the built-in zoom control, with the speed threshold as the switching threshold.
					if (gpsPosition.quality.Mode == GpsFixType.FixNone || !gpsPosition.location.IsValid || speedKmH < 5)
						mapzoom = slowZoom;
					else if (speedKmH < crossoverSpeedKilometersPerHour)
						mapzoom = slowZoom;
					else mapzoom = fastZoom;
				} else if (MapControlMode == MapMode.DynamicZooms && zoomPerspective == MapPerspective.TwoPointFiveD) {
					// Calculate zoom from current speed of vehicle
					double distance = double.MaxValue;
					if (navigator.CurrentNavigationEvent != null) {
						distance = gpsPosition.location.DistanceTo(
							navigator.CurrentNavigationEvent.Dir.Location,
							DistanceUnit.METERS);
					}
					lock (zoomLevels) {
						// The zoomers are changed only under the zoomLevels lock, the same lock
						// DynamicZoomer takes when it edits them.
						dynamicSpeedBasedZoom.SetCurrentSpeed(speedKmH);
						dynamicDistanceBasedZoom.PushDistance(distance);
					}

					thisOrientation = CurrentZoom.Orientation;
					thisPerspective = CurrentZoom.Perspective;
					
					//only use the dynamic zoom factors if it's a 2.5d map or they are set to apply to all perspectives
					if( thisPerspective == MapPerspective.TwoPointFiveD || DynamicZoomSettings.PerspectiveMode == DynamicZoomer.PerspectiveModes.AnyPerspective)
						mapzoom = CurrentZoom.Zoom * dynamicSpeedBasedZoom.ZoomFactor * dynamicDistanceBasedZoom.ZoomFactor;
					else
						mapzoom = CurrentZoom.Zoom;
				} else {
					lock (zoomLevels) {
						ZoomLevel thisLevel = zoomLevels.Values[Zoom];
						mapzoom = thisLevel.Zoom;
						thisOrientation = thisLevel.Orientation;
						thisPerspective = thisLevel.Perspective;
					}
				}

				// FreeLook and ManualZoom leave the zoom to the user. The mapzoom calculation
				// above still ran, so the dynamic zoomers keep getting speed and distance samples.
				if (mapzoom != mapControl.Zoom && !FreeLook && MapControlMode != MapMode.ManualZoom)
					mapControl.Zoom = mapzoom;
				
				
				// Recentring, heading and reverse geocoding are skipped without a valid fix, so
				// the map stays where it was rather than jumping to an invalid point.
				if (gpsPosition.quality.Mode != GpsFixType.FixNone && gpsPosition.location.IsValid) {
					if (navigator.Location.IsValid) {
						LatLon position = navigator.Location;
						if (!FreeLook) {
							RecenterMap(navigator.Location, navigator.Heading, gpsPosition.speed, gpsPosition.units);
							if (thisOrientation == MapOrientation.VehicleHeading) {
								mapControl.Heading = navigator.Heading;
							} else {
								mapControl.Heading = 0;
							}
							if (mapPerspective.HasValue) {
								mapControl.Perspective = mapPerspective.Value;
							} else {
								mapControl.Perspective = thisPerspective;
							}
						}

						lastMapTime = mapControl.LastMapTime;
						position = navigator.SnapPoint(position);
						// Reverse geocoding is repeated only after the snapped position moves more
						// than 5 m, so each frame does not pay for a lookup.
						if (lastGeoCode == null || !lastGeocodeLocation.IsValid || position.DistanceTo(lastGeocodeLocation, DistanceUnit.METERS) > 5) {
							lastGeoCode = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(position) { Heading = gpsPosition.heading});
							lastGeocodeLocation = position;
						}
					}
				}

				string address = null;
				int speedLimit = -1;
				bool sourceIsPosted = false;
				// This unit is used when no street link is found. A street link replaces it with
				// the link's own speed unit, so the speed shown matches the unit of the speed
				// limit.
				var speedUnit = units == UnitSystem.Metric ? SpeedUnit.KilometersPerHour | SpeedUnit.Metric : SpeedUnit.MilesPerHour | SpeedUnit.Imperial;
				if (lastGeoCode != null) {
					address = lastGeoCode.Address.FormattedAddress;

					if (lastGeoCode.StreetLink != null) {
						speedLimit = (int)lastGeoCode.StreetLink.Flags.ImpliedSpeedLimit;
						sourceIsPosted = lastGeoCode.StreetLink.Flags.SpeedLimitSource == SpeedLimitSource.Posted;
						speedUnit = SpeedUnit.MilesPerHour;
						if (lastGeoCode.StreetLink.Flags.SPEED_UNITS == SpeedUnit.KilometersPerHour) {
							speedUnit = SpeedUnit.KilometersPerHour;
						}
					}
				}
				
				if (statusProvider != null) {
					statusProvider.SetAddress(address, navigator.DisplayNameMode);
					statusProvider.SetGpsInfo(getGpsInfo());
					statusProvider.SetSpeed(speedLimit, sourceIsPosted, (int)Math.Round(MathUtil.ConvertUnits(gpsPosition.speed, gpsPosition.units, speedUnit)), speedUnit);

					if (navigator.CurrentNavigationEvent != null && navigator.Destination != null) {
						// statusIsPhrase keeps a message set by SetStatus or SetStatusPhrase on
						// screen until ClearStatus is called.
						if (!statusIsPhrase)
							statusProvider.SetStatusMessage(messagesBundle.GetString("Strings", "gb_ready"), "");
						statusProvider.SetInstruction(
							messagesBundle.GetString("Strings", "gb_dist", DistanceFormatter.Format(navigator.CurrentNavigationEvent.GetDistance(DistanceUnit.RADIANS), Units)),
						                              navigator.CurrentNavigationEvent.ToString()
						                              );
						statusProvider.SetEta(navigator.TotalTimeRemaining,
						                      messagesBundle.GetString("Strings", "gb_dist", DistanceFormatter.Format(navigator.GetTotalDistanceRemaining(DistanceUnit.RADIANS), Units))
						                      );
						statusProvider.SetUpcomingTurn(navigator.CurrentNavigationEvent);
					} else {
						statusProvider.HideInstructions();
						statusProvider.HideEta();
						statusProvider.HideUpcomingTurn();
						if (navigator.Destination != null) {
							if (!statusIsPhrase)
								statusProvider.SetStatusMessage(messagesBundle.GetString("Strings", "gb_calculating_route"), "");
						} else {
							// For 15 seconds after arrival (gpsResetTime is set in
							// RaiseArriveEvent) the arrival text stays on screen before navigation
							// is switched off.
							if (navigator.Gps != null && navigator.Gps.Position.time - gpsResetTime < TimeSpan.FromSeconds(15)) {
								if (!statusIsPhrase)
									statusProvider.SetStatusMessage("", lastStatus);
							} else {
								if (!statusIsPhrase) {
									statusProvider.SetStatusMessage(messagesBundle.GetString("Strings", "gb_ready"), "");
								}
								statusProvider.SetNavigationOff();
							}

						}
					}
				}
			}

			// Called outside the lock, so the map's redraw (which calls Render and takes the lock)
			// does not run while this method holds it.
			mapControl.Invalidate(false);
		}

		private string getMemoryStats()
		{
			StringBuilder deviceInfo = new StringBuilder();
			deviceInfo.AppendFormat(CultureInfo.CurrentCulture.NumberFormat, "\nPrevious Map Time: {0:0}ms\nMap Zoom: {1}\nMap Size: {2} {3}", mapControl.LastMapTime.TotalMilliseconds, mapControl.Zoom, mapControl.Width, mapControl.Height);

			return deviceInfo.ToString();
		}

		/// <summary>
		/// Centres the map on a point ahead of the vehicle along its heading, so more of the road
		/// ahead is visible. In 2.5D it moves ahead by one seventh of the map height; otherwise by
		/// one tenth of the smaller side. For example, a 480 px high 2.5D map at 2 m per pixel
		/// moves 68 px × 2 = 136 m ahead (480/7 uses integer division).
		/// </summary>
		protected void RecenterMap(LatLon location, double heading, double speed, SpeedUnit speedUnits)
		{
			// shows either 1/10th of the+width/height of the map in front of the car
			int oldVehicleX, oldVehicleY, newVehicleX, newVehicleY;
			double pixelSize = mapControl.PixelSizeMeters;
			LatLon centerOfCircle;
			if (mapControl.Perspective == MapPerspective.TwoPointFiveD &&  pixelSize > 0) {
				centerOfCircle = MathUtil.MoveAhead(location, heading, (mapControl.Height/7) * pixelSize, DistanceUnit.METERS);
			} else if (pixelSize > 0) {
				centerOfCircle = MathUtil.MoveAhead(location, heading, (Math.Min(mapControl.Width, mapControl.Height)/10) * pixelSize, DistanceUnit.METERS);
			} else {
				// A pixel size of zero or less means the map has no scale yet, so the vehicle
				// position itself is used.
				centerOfCircle = location;
			}

			mapControl.LatLontoXY(out oldVehicleX, out oldVehicleY, mapControl.Center);
			mapControl.LatLontoXY(out newVehicleX, out newVehicleY, centerOfCircle);

			if (oldVehicleY == newVehicleY && oldVehicleX == newVehicleX) return;

			// In 2D north-up mode the map is not moved while the look-ahead point lies more than
			// twoDRecentreBorderSize pixels inside every edge. The default int.MaxValue is never
			// exceeded, so the map recentres on every update.
			if (mapControl.Perspective == MapPerspective.TwoD && Orientation == MapOrientation.North && newVehicleX > twoDRecentreBorderSize && newVehicleX < mapControl.Width - twoDRecentreBorderSize && newVehicleY > twoDRecentreBorderSize && newVehicleY < mapControl.Height - twoDRecentreBorderSize) return;

			// Checked last so an invalid point never becomes the map centre, even after the pixel
			// tests above.
			if (!centerOfCircle.IsValid) return;
			mapControl.Center = centerOfCircle;
		}


		/// <summary>
		/// Main loop for the Pump Thread
		/// </summary>
		/// <remarks>
		/// The Pump thread runs on an AutoResetEvent for scheduling, currently this
		/// is set to SetEvent and also a timed change in gps.
		/// </remarks>
		private void ThreadMethod()
		{
			// Loop ends when Dispose clears continueRunning and sets pumpAutoResetEvent, which
			// wakes WaitOne so the thread can see the flag and return.
			while (continueRunning) {
				pumpAutoResetEvent.WaitOne();
				// Re-checked after the wait because Dispose sets the event only to release this
				// thread; without the check one more AddPoint would run on a navigator that is
				// being disposed.
				if (!continueRunning) return;
				try {
					// AddPoint runs under the same lock as Render and UpdateDisplay so the route
					// and position never change in the middle of a draw.
					lock (this) {
						navigator.AddPoint();
					}
					// Events are raised outside the lock, so handlers such as Announce, which may
					// speak for a while, do not block rendering.
					navigator.RaiseEvents();
				}
				catch (OutOfMemoryException) {
					// since the thread doesnt have to update all the time this is reasonable for
					// most small devices
				}
				catch (GeoStreamRPCException ex) {
					// this is probably a failure to get any data
					MessageBox.Show(ex.Message);
				}
				try {
					Invalidate();
				} catch (MessagesBundleException ex) {
					MessageBox.Show(ex.ToString());
				}
				// Signalled on every pass, including passes where AddPoint threw, so a thread
				// waiting on PumpedEvent is always released.
				PumpedEvent.Set();
			}
		}
		/// <summary>
		/// Runs on whatever thread raises Navigator.Update; it only wakes the pump thread, so the
		/// heavy work happens there.
		/// </summary>
		private void NavigatorUpdated(object sender, EventArgs e) {
			if (enable) {
				pumpAutoResetEvent.Set();
			}
		}

		/// <summary>
		/// Uses the announcer to announce an upcomming movement.
		/// </summary>
		public void Announce(object sender, NavigationEvent evt)
		{
			RunAnnouncer(() => Announcer.SayMovement(evt, navigator.NextNavigationEvent, ForceAnnouncement));
		}

		/// <summary>
		/// Forces an announcement.
		/// </summary>
		public void ForceAnnounce(object sender, NavigationEvent evt)
		{
			RunAnnouncer(() => Announcer.SayMovement(evt, navigator.NextNavigationEvent, true));
		}

		/// <summary>
		/// Causes a beep.
		/// </summary>
		public void QuickBeep(object sender, NavigationEvent evt) {
			RunAnnouncer(delegate {
				if (Announcer.BellEnabled) {
					Announcer.Bell();
				}
			});
	    }

		/// <summary>
		/// Announcement failures are swallowed so speech problems cannot stop navigation; in debug
		/// mode they are rethrown.
		/// </summary>
		private void RunAnnouncer(Action action)
		{
			if (AnnouncerEnabled) {
				try {
					action();
				} catch (Exception) {
					if (debugMode) {
						throw;
					}
				}
			}
		}

		private void InvalidateControls()
		{
			TryBegin(delegate {
				// The status text is shown only when no user-set phrase is active, as in
				// UpdateDisplay.
				if (statusProvider != null && !statusIsPhrase) statusProvider.SetStatusMessage("Calculating Route", "");
				mapControl.Invalidate(false);
			});
		}

		private void RaiseArriveEvent(object sender, NavigationEvent evt)
		{
			RunAnnouncer(() => Announcer.SayArrival(evt));
			lastStatus = evt.ToString();
			// Marks when arrival happened, in GPS time, for the 15 second arrival message in
			// UpdateDisplay.
			gpsResetTime = navigator.Gps.Position.time;
			TryBegin(delegate {
				// Raised on the UI thread with null sender and args.
				if (ArriveEvent != null) ArriveEvent(null, null);
			});
		}

		public void SetStatus(string text)
		{
			if (statusProvider != null) {
				statusProvider.SetStatusMessage(text, "");
				statusIsPhrase = true;
			}
			// DoEvents lets the new status paint at once when this is called from a long task on
			// the UI thread.
			Application.DoEvents();
		}

		public void SetStatusPhrase(string phrase)
		{
			if (statusProvider != null) {
				statusProvider.SetStatusMessage(messagesBundle.GetString("Strings", phrase), "");
				statusIsPhrase = true;
			}
			Application.DoEvents();
		}

		public void ClearStatus()
		{
			statusIsPhrase = false;
		}

		public void SetControls(INavigationStatus status)
		{
			// The old provider is unhooked first so it no longer forwards RequestDirections.
			if (statusProvider != null) {
				statusProvider.RequestDirections -= statusProviderRequestDirections;
			}
			statusProvider = status;
			if (statusProvider != null) {
				statusProvider.RequestDirections += statusProviderRequestDirections;
			}
		}

		/// <summary>
		/// Handler that raises the RequestDirections event.
		/// </summary>
		void statusProviderRequestDirections(object sender, EventArgs e)
		{
			EventHandler handler = RequestDirectionsEvent;
			if (handler != null) {
				handler(sender, e);
			}
		}

		public void SetGps(IGps gps)
		{
			// The old GPS is powered down before the swap so two receivers are never powered at
			// once.
			if (navigator.Gps != null) navigator.Gps.PowerDown();
			navigator.Gps = gps;
			gps.PowerUp();
		}

		public void SetDestination(LatLon location)
		{
			navigator.Destination = new RouteStop(location);
		}

		public void LoadRoutingProfile(string filename, Country country)
		{
			// Line 1 is the speed unit name, read case-insensitively; if it is unknown, miles per
			// hour stays. Up to 6 more lines follow, each holding up to 7 comma-separated speeds.
			// Values go to SetSpeed as column j and row i, both starting at 1.
			StreamReader sr = new StreamReader(filename);
			SpeedUnit units = SpeedUnit.MilesPerHour;
			try {
				units = (SpeedUnit)Enum.Parse(typeof(SpeedUnit), sr.ReadLine(), true);
			} catch (ArgumentException) {
			}
			RoutingProfile profile = new RoutingProfile();
			for (int i = 1; i < 7 && !sr.EndOfStream; i++) {
				string line = sr.ReadLine();
				string[] strs = line.Split(',');
				for (int j = 1; j < 8 && j - 1 < strs.Length; j++) {
					double d = double.Parse(strs[j - 1]);
					profile.SetSpeed(j, i, d, units);
				}
			}
			navigator.Strategy.SetProfile(country, profile);
			sr.Close();
		}

		public void Stop()
		{
			navigator.Destination = null;
		}

		public void ClearGps()
		{
			if (navigator.Gps != null) navigator.Gps.PowerDown();
			navigator.Gps = null;
		}

		#region IDisposable Members
		
		bool disposed = false;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposed) return;
			if (disposing) {
				// The flag is cleared before the event is set so the woken pump thread exits
				// instead of running again.
				continueRunning = false;
				Suspend();
				pumpAutoResetEvent.Set();
				navigator.Dispose();
				if (announcer != null) announcer.Dispose();
			}
			disposed = true;
		}

		~NavigationManager()
		{
			// Called from the finalizer with false, so no managed objects are touched here.
			Dispose(false);
		}

		#endregion

		#endregion

		/// <summary>
		/// Gets the settings for dynamic zooming.
		/// </summary>
		public DynamicZoomer DynamicZoomSettings {
			get { return dynamicZoomSettings; }
			private set { dynamicZoomSettings = value; }
		}

		/// <summary>
		/// Class for dynamically setting zoom levels according to distance to next turn and current speed.
		/// This can be used to change the zoom level of the map according to the current NavigationStatus.
		/// </summary>
		public class DynamicZoomer
		{
			#region Public Enumerations

			/// <summary>
			/// Constants for setting which perspectives dynamic zooms are applied to.
			/// </summary>
			public enum PerspectiveModes
			{
				/// <summary>Dynamic zooms only occur for two-and-a-half dimensional map perspectives.</summary>
				TwoPoint5DOnly,
	
				/// <summary>Dynamic zooms occur for both 2D and 2.5D measurements.</summary>
				AnyPerspective
			}
			#endregion

			#region Private Fields

			/// <summary>The NavigationManager that created this object.</summary>
			private NavigationManager navigationManager;

			/// <summary>Whether dynamic zooms are applied to both or only the 2.5D modes.</summary>
			private PerspectiveModes perspectiveMode = PerspectiveModes.TwoPoint5DOnly;

			/// <summary>The max speed at which to hysteresis calculates the speed average.</summary>
			private SpeedValue hysteresisLimit;

			#endregion

			#region Methods

			/// <summary>
			/// Initializes a new instance of the DynamicZoomer class.
			/// </summary>
			/// <param name="navigationManager">The associated NavigationManager.</param>
			internal DynamicZoomer(NavigationManager navigationManager)
			{
				this.navigationManager = navigationManager;
			}

			#endregion

			#region Public Properties

			/// <summary>
			/// Gets or sets which perspectives it is appropriate for dynamic zooms to occur in.
			/// </summary>
			public PerspectiveModes PerspectiveMode {
				get {
					lock(navigationManager.zoomLevels) {
						return perspectiveMode;
					}
				}
				set {
					lock(navigationManager.zoomLevels) {
						perspectiveMode = value;
					}
				}
			}

			/// <summary>
			/// Gets or sets the max speed at which hysteresis calculates the speed average.
			/// </summary>
			public SpeedValue HysteresisLimit {
				get { return hysteresisLimit; }
				set {
					hysteresisLimit = value;
					lock(navigationManager.zoomLevels) {
						// The limit is kept in the caller's units but passed on in km/h.
						navigationManager.dynamicSpeedBasedZoom.MaxHysteresisSpeedRecordedInKmPerHour =
							MathUtil.ConvertUnits(hysteresisLimit.Value, hysteresisLimit.Units, SpeedUnit.KilometersPerHour);
					}
				}
			}

			#endregion

			#region Public Methods

			/// <summary>
			/// Sets the percentage zoom in comparison with the initial zoom value at a certain speed.
			/// </summary>
			/// <param name="percentageZoom">The percentage of the original zoom to set the map to. 50% is common but can be inverted from 50 to 150 through 100.</param>
			/// <param name="zoomOutSpeed">The speed at which to zoom out to the appropriate percentage.</param>
			/// <param name="transitionTime">The time until a drag event is completed.</param>
			public void SetZoomAtSpeed(int percentageZoom, SpeedValue zoomOutSpeed, TimeSpan transitionTime)
			{
				lock(navigationManager.zoomLevels) {
					navigationManager.dynamicSpeedBasedZoom.AddZoomLevel(
						percentageZoom,
						MathUtil.ConvertUnits(zoomOutSpeed.Value, zoomOutSpeed.Units, SpeedUnit.KilometersPerHour),
						transitionTime
					);
				}
			}

			/// <summary>
			/// Sets the percentage zoom in comparison with the initial zoom value as the event nears.
			/// </summary>
			/// <param name="percentageZoom">The percentage of the original zoom to set the map to. 50% is common but can be inverted.</param>
			/// <param name="fromEventValue">The distance to begin mapping the change in zoom.</param>
			/// <param name="fromEventUnits">The units in which the distance is expressed.</param>
			/// <param name="transitionTime">The time until a drag event is completed.</param>
			public void SetZoomAtDistance(int percentageZoom, double fromEventValue, DistanceUnit fromEventUnits, TimeSpan transitionTime)
			{
				lock(navigationManager.zoomLevels) {
					navigationManager.dynamicDistanceBasedZoom.AddZoomLevel(
						percentageZoom,
						MathUtil.ConvertUnits(fromEventValue, fromEventUnits, DistanceUnit.METERS),
						transitionTime
					);
				}
			}


			/// <summary>
			/// Clears all speed and distance based zoom levels.
			/// <seealso cref="SetZoomAtDistance"/> and <seealso cref="SetZoomAtSpeed"/>
			/// </summary>
			public void Clear()
			{
				navigationManager.dynamicSpeedBasedZoom.Clear();
				navigationManager.dynamicDistanceBasedZoom.Clear();
			}

			#endregion
		}

		#region Public Classes

		public class ZoomLevel
		{
			public ZoomLevel(double zoom, MapPerspective perspective, MapOrientation orientation)
			{
				Zoom = zoom;
				Perspective = perspective;
				Orientation = orientation;
			}

			private double zoom;

			public double Zoom {
				get { return zoom; }
				set { zoom = value; }
			}

			private MapPerspective perspective;

			public MapPerspective Perspective {
				get { return perspective; }
				set { perspective = value; }
			}
			private MapOrientation orientation;

			public MapOrientation Orientation {
				get { return orientation; }
				set { orientation = value; }
			}
		}
		#endregion
	}
}
