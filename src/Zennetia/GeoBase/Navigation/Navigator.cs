using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Follows a route to the destination from GPS positions: snaps the vehicle to the route,
    /// tracks the upcoming movement, recalculates when off course and raises the notifications.
    /// </summary>
    public class Navigator : IMapRenderer, IDisposable
    {
        private const double OffCourseMeters = 50;
        private const int OffCourseFixes = 3;
        private const double ArrivalMeters = 30;
        private const double TurnDegrees = 35;
        private const double DefaultSpeedMetersPerSecond = 50 / 3.6;

        private readonly object locker = new object();
        private readonly List<Notification> notifications = new List<Notification>();
        private readonly List<KeyValuePair<NotificationDelegate, NavigationEvent>> pending = new List<KeyValuePair<NotificationDelegate, NavigationEvent>>();
        private DistanceMeter interDist = new DistanceMeter();
        private IGps gps;
        private RouteStop destination;
        private Directions directions;
        private LatLon[] route = new LatLon[0];
        private double[] routeRadians = new double[0];
        private NavigationEvent[] events = new NavigationEvent[0];
        private int eventIndex;
        private int segment;
        private double progressRadians;
        private LatLon snapped = LatLon.Empty;
        private bool offCourse;
        private int offCourseCount;
        private bool routeChanged;
        private bool calculating;
        private bool arrived;

        public Navigator(IGps gps, MessagesBundle messagesBundle)
        {
            MessagesBundle = messagesBundle;
            Strategy = new RoutingStrategy();
            DisplayNameMode = DisplayNameMode.FullName;
            AutoRaiseEvents = true;
            Gps = gps;
        }

        public event EventHandler RouteCalculating;
        public event EventHandler RouteChanged;
        public event EventHandler Update;
        public event NotificationDelegate Arrived;

        /// <summary>When set, each GPS update runs AddPoint and RaiseEvents itself.</summary>
        public bool AutoRaiseEvents { get; set; }

        public MessagesBundle MessagesBundle { get; set; }

        public RoutingStrategy Strategy { get; private set; }

        public DisplayNameMode DisplayNameMode { get; set; }

        public IGps Gps
        {
            get { return gps; }
            set
            {
                if (gps != null)
                    gps.Update -= GpsUpdated;
                gps = value;
                if (gps != null)
                    gps.Update += GpsUpdated;
            }
        }

        public Position Position
        {
            get { return gps != null && gps.Position != null ? gps.Position : new Position(); }
        }

        /// <summary>The vehicle location: snapped to the route while on course.</summary>
        public LatLon Location
        {
            get
            {
                lock (locker)
                {
                    return directions != null && !offCourse && snapped.IsValid ? snapped : Position.location;
                }
            }
        }

        public double Heading
        {
            get
            {
                lock (locker)
                {
                    if (directions != null && !offCourse && segment + 1 < route.Length)
                        return MathUtil.GetHeading(route[segment], route[segment + 1]);
                    return Position.heading;
                }
            }
        }

        public RouteStop Destination
        {
            get { return destination; }
            set
            {
                lock (locker)
                {
                    destination = value;
                    arrived = false;
                    SetDirections(null);
                }
            }
        }

        public Directions Directions
        {
            get { return directions; }
        }

        public bool IsOffCourse
        {
            get { return offCourse; }
        }

        public NavigationEvent CurrentNavigationEvent
        {
            get
            {
                lock (locker)
                {
                    return eventIndex < events.Length ? events[eventIndex] : null;
                }
            }
        }

        public NavigationEvent NextNavigationEvent
        {
            get
            {
                lock (locker)
                {
                    return eventIndex + 1 < events.Length ? events[eventIndex + 1] : null;
                }
            }
        }

        public TimeSpan TotalTimeRemaining
        {
            get
            {
                double meters = GetTotalDistanceRemaining(DistanceUnit.METERS);
                double speed = MathUtil.ConvertUnits(Position.speed, Position.units, SpeedUnit.MetersPerSecond);
                return TimeSpan.FromSeconds(meters / (speed > 2 ? speed : DefaultSpeedMetersPerSecond));
            }
        }

        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.PreLabelling; }
        }

        public void AddNotification(Notification notification)
        {
            lock (notifications)
                notifications.Add(notification);
        }

        public double GetTotalDistanceRemaining(DistanceUnit units)
        {
            lock (locker)
            {
                if (routeRadians.Length == 0)
                    return 0;
                return MathUtil.DistToUnits(Math.Max(0, routeRadians[routeRadians.Length - 1] - progressRadians), units);
            }
        }

        /// <summary>
        /// The nearest point of the route to point; point itself when there is no route.
        /// </summary>
        public LatLon SnapPoint(LatLon point)
        {
            lock (locker)
            {
                int seg;
                double along;
                return Snap(point, out seg, out along);
            }
        }

        /// <summary>
        /// Takes the latest GPS position: routes to the destination when needed, moves along the
        /// route and queues the notifications that are due.
        /// </summary>
        public void AddPoint()
        {
            Position pos = Position;
            if (!pos.location.IsValid || (pos.quality != null && pos.quality.Mode == GpsFixType.FixNone))
                return;
            lock (locker)
            {
                interDist.Add(pos.location);
                if (destination == null || arrived)
                    return;
                if (directions == null || offCourseCount >= OffCourseFixes)
                    Calculate(pos.location);
                if (directions == null)
                    return;
                int seg;
                double along;
                LatLon snap = Snap(pos.location, out seg, out along);
                offCourse = snap.DistanceTo(pos.location, DistanceUnit.METERS) > OffCourseMeters;
                offCourseCount = offCourse ? offCourseCount + 1 : 0;
                if (!offCourse)
                {
                    snapped = snap;
                    segment = seg;
                    progressRadians = along;
                }
                double speed = MathUtil.ConvertUnits(pos.speed, pos.units, SpeedUnit.MetersPerSecond);
                speed = speed > 2 ? speed : DefaultSpeedMetersPerSecond;
                int first = eventIndex;
                // An event is passed once the vehicle is beyond it, so the departure (at 0) is
                // current on the first fix of a route.
                while (eventIndex < events.Length - 1 && EventRadians(events[eventIndex]) < progressRadians)
                    eventIndex++;
                if (eventIndex != first)
                    interDist = new DistanceMeter();
                for (int i = eventIndex; i < events.Length; i++)
                {
                    events[i].DistanceRadians = Math.Max(0, EventRadians(events[i]) - progressRadians);
                    events[i].TimeSeconds = MathUtil.DistToUnits(events[i].DistanceRadians, DistanceUnit.METERS) / speed;
                    events[i].GpsQualityLevel = pos.quality;
                }
                NavigationEvent current = CurrentNavigationEvent;
                if (current == null)
                    return;
                lock (notifications)
                {
                    foreach (Notification notification in notifications)
                    {
                        if (notification.ShouldRaise(current, pos, snapped, interDist) && notification.Handler != null)
                        {
                            current.IsAnnounced = true;
                            pending.Add(new KeyValuePair<NotificationDelegate, NavigationEvent>(notification.Handler, current));
                        }
                    }
                }
                if (eventIndex == events.Length - 1 && current.GetDistance(DistanceUnit.METERS) < ArrivalMeters)
                {
                    arrived = true;
                    if (Arrived != null)
                        pending.Add(new KeyValuePair<NotificationDelegate, NavigationEvent>(Arrived, current));
                    destination = null;
                    routeChanged = true;
                }
            }
            if (AutoRaiseEvents)
                RaiseEvents();
        }

        /// <summary>Raises the events queued by AddPoint.</summary>
        public void RaiseEvents()
        {
            List<KeyValuePair<NotificationDelegate, NavigationEvent>> raise;
            bool changed, calc;
            lock (locker)
            {
                raise = new List<KeyValuePair<NotificationDelegate, NavigationEvent>>(pending);
                pending.Clear();
                changed = routeChanged;
                calc = calculating;
                routeChanged = calculating = false;
            }
            if (calc && RouteCalculating != null)
                RouteCalculating(this, EventArgs.Empty);
            if (changed)
                FollowRoute();
            if (changed && RouteChanged != null)
                RouteChanged(this, EventArgs.Empty);
            foreach (var item in raise)
                item.Key(this, item.Value);
        }

        /// <summary>Draws the part of the route still ahead.</summary>
        public void Render(Graphics graphics, RenderContext rc)
        {
            LatLon[] points;
            int from;
            lock (locker)
            {
                points = route;
                from = segment;
            }
            if (points.Length < 2)
                return;
            var pixels = new List<Point>();
            int x, y;
            if (snapped.IsValid && !offCourse)
            {
                rc.Map.LatLontoXY(out x, out y, snapped);
                pixels.Add(new Point(x, y));
            }
            for (int i = from + 1; i < points.Length; i++)
            {
                rc.Map.LatLontoXY(out x, out y, points[i]);
                pixels.Add(new Point(x, y));
            }
            if (pixels.Count < 2)
                return;
            using (var pen = new Pen(Color.FromArgb(160, Color.Blue), 8) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round })
                graphics.DrawLines(pen, pixels.ToArray());
        }

        public void Dispose()
        {
            Gps = null;
        }

        private void GpsUpdated(object sender, EventArgs e)
        {
            if (AutoRaiseEvents)
                AddPoint();
            EventHandler handler = Update;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// A simulated GPS in FollowNavigation mode drives the route while there is a destination.
        /// </summary>
        private void FollowRoute()
        {
            var simulated = gps as SimulatedGps;
            if (simulated == null)
                return;
            Directions route = directions;
            if (destination != null && route != null)
                simulated.BeginNavigation(route.Points);
            else
                simulated.EndNavigation();
        }

        private static double EventRadians(NavigationEvent evt)
        {
            return evt.Dir.Dir.distance;
        }

        private void Calculate(LatLon start)
        {
            calculating = true;
            if (RouteCalculating != null && AutoRaiseEvents)
                RouteCalculating(this, EventArgs.Empty);
            Directions result = null;
            try
            {
                using (var localRoute = new LocalRoute(new RouteStop(start), destination) { Strategy = Strategy })
                    result = localRoute.GetDirections(MessagesBundle != null ? MessagesBundle.CultureID : null);
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
            }
            SetDirections(result != null && result.Points.Length > 1 ? result : null);
        }

        private void SetDirections(Directions value)
        {
            directions = value;
            route = value != null ? value.Points : new LatLon[0];
            routeRadians = new double[route.Length];
            for (int i = 1; i < route.Length; i++)
                routeRadians[i] = routeRadians[i - 1] + route[i - 1].DistanceTo(route[i], DistanceUnit.RADIANS);
            events = BuildEvents();
            eventIndex = segment = offCourseCount = 0;
            progressRadians = 0;
            offCourse = false;
            snapped = LatLon.Empty;
            routeChanged = true;
            interDist = new DistanceMeter();
        }

        /// <summary>
        /// One movement per decision point of the route: the departure, each vertex where the
        /// heading changes by TurnDegrees or more, and the arrival. Each movement's distance is
        /// its distance along the route, in radians.
        /// </summary>
        private NavigationEvent[] BuildEvents()
        {
            var result = new List<NavigationEvent>();
            if (route.Length < 2)
                return result.ToArray();
            var depart = new DepartureMovementEvent();
            depart.LastLink.points = new[] { route[0], route[1] };
            result.Add(new NavigationEvent(new Movement(depart, MovementType.Depart, route[0]), MessagesBundle));
            int turns = 0;
            for (int i = 1; i < route.Length - 1; i++)
            {
                double change = MathUtil.HeadingDiff(MathUtil.GetHeading(route[i - 1], route[i]), MathUtil.GetHeading(route[i], route[i + 1]));
                if (Math.Abs(change) < TurnDegrees)
                    continue;
                var turn = new TurnMovementEvent { turnNumber = ++turns, distance = routeRadians[i] };
                turn.FirstLink.points = new[] { route[i - 1], route[i] };
                turn.LastLink.points = new[] { route[i], route[i + 1] };
                turn.inter.loc = route[i];
                turn.inter.MovementDegrees = Math.Abs(change);
                MovementType type = MovementType.Turn | (change < 0 ? MovementType.Left : MovementType.Right);
                if (Math.Abs(change) > 170)
                    type |= MovementType.UTurn;
                result.Add(new NavigationEvent(new Movement(turn, type, route[i]), MessagesBundle));
            }
            int last = route.Length - 1;
            var arrive = new ArrivalMovementEvent { distance = routeRadians[last] };
            arrive.FirstLink.points = new[] { route[last - 1], route[last] };
            arrive.inter.loc = route[last];
            result.Add(new NavigationEvent(new Movement(arrive, MovementType.Arrive, route[last]), MessagesBundle));
            return result.ToArray();
        }

        private LatLon Snap(LatLon point, out int seg, out double along)
        {
            seg = 0;
            along = 0;
            if (route.Length < 2 || !point.IsValid)
                return point;
            double best = double.MaxValue;
            LatLon result = point;
            double cos = Math.Cos(point.Lat * Math.PI / 180);
            for (int i = 0; i + 1 < route.Length; i++)
            {
                double ax = route[i].Lon * cos, ay = route[i].Lat;
                double dx = route[i + 1].Lon * cos - ax, dy = route[i + 1].Lat - ay;
                double len = dx * dx + dy * dy;
                double t = len > 0 ? ((point.Lon * cos - ax) * dx + (point.Lat - ay) * dy) / len : 0;
                t = Math.Max(0, Math.Min(1, t));
                double px = ax + t * dx, py = ay + t * dy;
                double d = (px - point.Lon * cos) * (px - point.Lon * cos) + (py - point.Lat) * (py - point.Lat);
                if (d < best)
                {
                    best = d;
                    seg = i;
                    result = new LatLon(py, cos > 0 ? px / cos : route[i].Lon);
                }
            }
            along = routeRadians[seg] + route[seg].DistanceTo(result, DistanceUnit.RADIANS);
            return result;
        }
    }
}
