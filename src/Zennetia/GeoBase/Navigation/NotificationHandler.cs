using System;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// This class provides a number of methods which can handle a notification to your program that
    /// you are nearing a turn with the potentially to just glossing over the point where you can't
    /// reasonably make the turn. This class eliminates that guessing game. You can also have your
    /// program notified when you are a certain time, distance or both from a turn.
    /// To use this class, derive from Notification and handle the ShouldRaise method,
    /// returning true or false at the appropriate times. When ShouldRaise returns true, 
    /// Navigator will raise the event notification for that event.
    /// <br />You can never guarantee that the ShouldRaise method will be called every location update.<br />
    /// For example: if you define a notification for when the person gets within 100 meters of the turn 
    /// but the person is travelling at 250 kmph, there will be no location updates in the critical area 
    /// defined by 75 - 100 meters from the turn.
    /// <br />To fix this problem you can use a combination of time and distance (and possibly velocity)
    /// to determine a turn very accurately.
    /// <br />This problem is also notable when you write a notification for when you leave a turn.
    /// </summary>
    public abstract class Notification
    {
        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that location.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public abstract bool ShouldRaiseMapFollow(Position pos, LatLon loc);

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that state.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <param name="interDist"></param>
        /// <returns></returns>
        public abstract bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc,
                                         DistanceMeter interDist);

        /// <summary>
        /// The base constructor. You will never access this explicitly. It is called implicitly.
        /// </summary>
        protected Notification()
        {
        }

        /// <summary>
        /// The delegate for the Notification.
        /// </summary>
        public NotificationDelegate Handler
        {
            // Built-in notifications set this in their constructor. A subclass must assign
            // m_Handler itself, or Handler stays null.
            get { return m_Handler; }
        }

        /// <summary>
        /// The delegate for this instance of a Notification.
        /// </summary>
        protected NotificationDelegate m_Handler;
    }
    /// <summary>
    /// The base class for any notification you wish to do to do with time.
    /// </summary>
    public abstract class TimeNotification : Notification
    {
        /// <summary>
        /// The base constructor. You will never access this explicitly. It is called implicitly.
        /// </summary>
        protected TimeNotification()
        {
        }
    }

    /// <summary>
    /// This notification will raise when the approaching turn is less than a certain amount of time away from
    /// the current state.
    /// <br />You can never guarantee that the ShouldRaise method will be called every location update.
    /// </summary>
    public class BeforeTurnTimeNotification : TimeNotification
    {
        /// <summary>
        /// This is the constructor for the Notification.
        /// </summary>
        /// <param name="earliest"></param>
        /// <param name="latest"></param>
        /// <param name="handler"></param>
        public BeforeTurnTimeNotification(System.TimeSpan earliest, System.TimeSpan latest, NotificationDelegate handler)
        {
            // earliest is the larger span (farther from the turn) and latest the smaller. Equal
            // values pass this check, but then nothing can ever fire, because ShouldRaise uses
            // strict bounds.
            if (earliest < latest)
                throw new Zennetia.GeoBase.Exceptions.UnexpectedArgumentException("earliest must be greater than latest");
            if (latest < System.TimeSpan.Zero)
                throw new Zennetia.GeoBase.Exceptions.UnexpectedArgumentException("earliest and latest must both be greater than zero");

            this.earliest = earliest;
            this.latest = latest;
            this.m_Handler = handler;
        }

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that location.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public override bool ShouldRaiseMapFollow(Position pos, LatLon loc)
        {
            return false;
        }

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that state.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <param name="interDist"></param>
        /// <returns></returns>
        public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc,
                                         DistanceMeter interDist)
        {
            // This fires at most once per event instance. The same event seen again stays silent,
            // and a new event object re-arms it.
            if (desc == lastEvent)
                return false;
            // Both bounds are exclusive. With earliest = 30s and latest = 10s, it fires when the
            // time to the turn is strictly between them. Updates can skip past this window
            // entirely at high speed.
            if (desc.Time < earliest && desc.Time > latest)
            {
                lastEvent = desc;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The earliest time that you wish notification of an approaching turn.
        /// </summary>
        protected TimeSpan earliest;
        /// <summary>
        /// The shortest time from a turn when you want to be notified.
        /// </summary>
        protected TimeSpan latest;
        /// <summary>
        /// The latest event. This is used to prevent rasing the same event twice.
        /// </summary>
        protected NavigationEvent lastEvent;
    }


    /// <summary>
    /// The base class for any notification you wish to use that is concerned with distance.
    /// </summary>
    public abstract class DistanceNotification : Notification
    {
        /// <summary>
        /// The base constructor. You will never access this explicitly. It is called implicitly.
        /// </summary>
        protected DistanceNotification()
        {
        }
    }

    /// <summary>
    /// This notification will raise when the approaching turn is less than a certain distance away from
    /// the current location.
    /// <br />You can never guarantee that the ShouldRaise method will be called every location update.
    /// </summary>
    public class BeforeTurnDistanceNotification : DistanceNotification
    {
        /// <summary>
        /// The constructor for this notification.
        /// </summary>
        /// <param name="earliest"></param>
        /// <param name="latest"></param>
        /// <param name="units"></param>
        /// <param name="handler"></param>
        public BeforeTurnDistanceNotification(double earliest, double latest, DistanceUnit units, NotificationDelegate handler)
        {
            // The same ordering rule as the time notification: earliest is the farther distance,
            // and equal values never fire.
            if (earliest < latest)
                throw new Zennetia.GeoBase.Exceptions.UnexpectedArgumentException("earliest must be greater than latest");
            if (latest < 0)
                throw new Zennetia.GeoBase.Exceptions.UnexpectedArgumentException("earliest and latest must both be greate than zero");

            this.earliest = earliest;
            this.latest = latest;
            this.units = units;
            this.m_Handler = handler;
        }

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that location.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public override bool ShouldRaiseMapFollow(Position pos, LatLon loc)
        {
            return false;
        }

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that state.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <param name="interDist"></param>
        /// <returns></returns>
        public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc,
                                         DistanceMeter interDist)
        {
            if (desc == lastEvent)
                return false;
            // The window is open on both ends and measured in the configured units. For example,
            // with 200 and 50 metres, it fires only strictly between them.
            if (desc.GetDistance(units) < earliest && desc.GetDistance(units) > latest)
            {
                lastEvent = desc;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The longest distance away from a turn when you want a notification.
        /// </summary>
        protected double earliest;
        /// <summary>
        /// The shortest distance away from a turn when you want a notification.
        /// </summary>
        protected double latest;
        /// <summary>
        /// The units for the distances.
        /// </summary>
        protected DistanceUnit units;
        /// <summary>
        /// Stores the latest Nevigation event for this instance.
        /// </summary>
        protected NavigationEvent lastEvent;
    }

    /// <summary>
    /// This notification will raise when the location is a certain distance after a turn.
    /// <br />You can never guarantee that the ShouldRaise method will be called every location update.
    /// </summary>
    public class AfterTurnDistanceNotification : DistanceNotification
    {

        /// <summary>
        /// This is the constructor for the notification.
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="units"></param>
        /// <param name="handler"></param>
        public AfterTurnDistanceNotification(double distance, DistanceUnit units, NotificationDelegate handler)
        {
            // With a distance of 0, the check below is true on the first call for each new event,
            // so it fires right after every turn.
            if (distance < 0)
                throw new Zennetia.GeoBase.Exceptions.UnexpectedArgumentException("distance must be greater than or equal to zero");

            this.distance = distance;
            this.units = units;
            this.m_Handler = handler;
        }

        /// <summary>
        /// This is an overloaded constructor for the notification.
        /// </summary>
        /// <param name="handler"></param>
        public AfterTurnDistanceNotification(NotificationDelegate handler)
            : this(0, DistanceUnit.RADIANS, handler)
        {
        }

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that location.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public override bool ShouldRaiseMapFollow(Position pos, LatLon loc)
        {
            return false;
        }

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that state.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <param name="interDist"></param>
        /// <returns></returns>
        public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc,
                                         DistanceMeter interDist)
        {
            if (lastEvent == desc)
                return false;
            // interDist is the distance travelled since the last decision point. The >= makes the
            // threshold inclusive.
            if (interDist.Distance(units) >= distance)
            {
                lastEvent = desc;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The longest distance away from a turn when you want a notification.
        /// </summary>
        protected double distance;
        /// <summary>
        /// The units for the distances.
        /// </summary>
        protected DistanceUnit units;

        /// <summary>
        /// Stores the latest Nevigation event for this instance.
        /// </summary>
        protected NavigationEvent lastEvent;
    }

    /// <summary>
    /// This notification will raise at a certain distance during your trip.
    /// <br />You can never guarantee that the ShouldRaise method will be called every location update.
    /// </summary>
    public class DistanceIntervalNotification : DistanceNotification
    {
        /// <summary>
        /// This is the constructor for the Notification.
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="units"></param>
        /// <param name="handler"></param>
        public DistanceIntervalNotification(double distance, DistanceUnit units, NotificationDelegate handler)
        {
            if (distance < 0)
                throw new Zennetia.GeoBase.Exceptions.UnexpectedArgumentException("distance must be greater than or equal to zero");

            this.distance = distance;
            this.units = units;
            this.m_Handler = handler;
        }

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that location.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public override bool ShouldRaiseMapFollow(Position pos, LatLon loc)
        {
            if (!lastloc.IsValid)
            {
                lastloc = loc;
                return false;
            }
            if (lastloc.DistanceTo(loc, units) >= distance)
            {
                lastloc = loc;
                return true;
            }
            return false;
        }

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that state.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <param name="interDist"></param>
        /// <returns></returns>
        public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc,
                                         DistanceMeter interDist)
        {
            // This ignores the event entirely, so it counts straight-line distance between fixes,
            // not distance along the route.
            return ShouldRaiseMapFollow(pos, loc);
        }

        /// <summary>
        /// The distance for the Notification.
        /// </summary>
        protected double distance;
        /// <summary>
        /// The distance units for the distance.
        /// </summary>
        protected DistanceUnit units;
        /// <summary>
        /// This stores the latest location for raising the notification.
        /// </summary>
        protected LatLon lastloc = new LatLon(-180, -180);
    }

    /// <summary>
    /// This notification will raise when you arrive a roundabout.
    /// </summary>
    public class RoundaboutExitNotification : Notification
    {
        #region Constructors

        /// <summary>
        /// This is the constructor for the notification.
        /// </summary>
        /// <param name="handler"></param>
        public RoundaboutExitNotification(NotificationDelegate handler)
        {
            m_Handler = handler;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that location.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public override bool ShouldRaiseMapFollow(Position pos, LatLon loc)
        {
            return false;
        }

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that state.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <param name="interDist"></param>
        /// <returns></returns>
        public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc,
                                         DistanceMeter interDist)
        {
            // A two-phase state machine. When a roundabout event is first seen, it records that
            // roundabout and measures along its circle. It then fires once a later event, which is
            // no longer that roundabout, has a distance beyond that measure, and resets for the
            // next roundabout.
            if (rab == null && desc.Dir.Dir is RoundAboutMovementEvent)
            {
                rab = desc.Dir.Dir as RoundAboutMovementEvent;
                circlem = 0;
                DistanceMeter accum = new DistanceMeter();

                // This walks the nodes from just after the entry up to the exit intersection,
                // adding up the inbound geometry. circlem keeps the accumulated length at the last
                // node that has exactly one traversable side link. It stays 0 if no such node
                // exists.
                for (IntersectionDescription cur = rab.Entry.next; cur != rab.inter; cur = cur.next)
                {
                    foreach (LatLon ll in cur.inbound.points)
                        accum.Add(ll);
                    if (cur.OtherLinks.Count == 1)
                    {
                        StreetLink exitlink = cur.OtherLinks[0];
                        if (cur.LinkCanBeTraversedFromHere(exitlink))
                            circlem = accum.Distance(DistanceUnit.RADIANS);
                    }
                }
            }
            else if (rab != null && rab != desc.Dir.Dir && desc.GetDistance(DistanceUnit.RADIANS) > circlem)
            {
                rab = null;
                return true;
            }

            return false;
        }

        #endregion

        #region Private Fields

        RoundAboutMovementEvent rab;
        double circlem;

        #endregion
    }

    /// <summary>
    /// This notification will raise when you arrive at your departure point.
    /// </summary>
    public class DepartureNotification : Notification
    {
        #region Constructors

        /// <summary>
        /// This is the constructor for the notification.
        /// </summary>
        /// <param name="handler"></param>
        public DepartureNotification(NotificationDelegate handler)
        {
            m_Handler = handler;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that location.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public override bool ShouldRaiseMapFollow(Position pos, LatLon loc)
        {
            return false;
        }

        /// <summary>
        /// This is the function which you inherit and use that asserts whether or not the Notification
        /// should be raised for that state.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="pos"></param>
        /// <param name="loc"></param>
        /// <param name="interDist"></param>
        /// <returns></returns>
        public override bool ShouldRaise(NavigationEvent desc, Position pos, LatLon loc,
                                         DistanceMeter interDist)
        {
            // This is stateless, unlike the other notifications. It returns true on every call
            // while the current event is a departure, not just once.
            if (desc == null || desc.Dir == null) return false;
            return desc.Dir.Dir is DepartureMovementEvent;
        }

        #endregion
    }
}
