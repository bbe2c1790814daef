/*
 * Wraps one route movement as an event argument that turns it into a localized spoken or displayed
 * instruction. The constructor copies the movement's distance, time and turn or exit number.
 * DirectionType classifies the movement flags, and the intersection angle for turns, into one
 * direction kind. ToString picks a message key for that kind and passes a
 * NavigationEventStringFacade to Messages so the message can read the number, street names,
 * destination and turn direction. An optional DisplayNameFunc callback switches street and
 * destination names between the full and the primary form.
 */
using System;
using System.Collections.Generic;
using App.Geocoding;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Filtering;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Navigation
{
	public class NavigationEvent : EventArgs
	{
		/// <summary>
		/// Starts as the movement's own distance; Distance, GetDistance and the internal setter all
		/// work on this one value.
		/// </summary>
		internal double DistanceRadians;
		internal double TimeSeconds;
		internal MessagesBundle Messages;

		private readonly Movement movement;
		private bool announced;

		// Returns whether the full street name or the primary street name should be displayed
		internal delegate DisplayNameMode DisplayNameDelegate();
		/// <summary>
		/// When null, every name lookup below falls back to DisplayNameMode.FullName.
		/// </summary>
		DisplayNameDelegate DisplayNameEvent;

		/// <summary>
		/// Turn number for turn movements, exit number for roundabouts and 0 for any other
		/// movement, fixed at construction.
		/// </summary>
		[Unobfuscated]
		internal int m_Number;
		/// <summary>
		/// Never set in this class, so it keeps the enum default unless internal code assigns it.
		/// </summary>
		internal GpsQuality GpsQualityLevel;

		internal NavigationEvent(Movement nav, MessagesBundle messages)
		{
			IsAnnounced = false;
			movement = nav;
			DistanceRadians = nav.Dir.distance;
			TimeSeconds = nav.Dir.Time;
			Messages = messages;
			// Only the two movement kinds that carry a count fill m_Number, which Number and the
			// facade expose unchanged.
			if (movement.Dir is TurnMovementEvent)
			{
				m_Number = ((TurnMovementEvent) (movement.Dir)).GetTurnNum();
			}
			else if (movement.Dir is RoundAboutMovementEvent)
			{
				m_Number = ((RoundAboutMovementEvent) (movement.Dir)).ExitNumber;
			}
			else
			{
				m_Number = 0;
			}
		}

		/// <summary>
		/// Distance from this event's decision point
		/// </summary>
		internal double Distance
		{
			get { return DistanceRadians; }
			set { DistanceRadians = value; }
		}

		/// <summary>
		/// Returns the distance of the previous decision from this event in the specified units.
		/// </summary>
		/// <param name="units">The units to return the distance in.</param>
		/// <returns>The distance in units.</returns>
		public double GetDistance(DistanceUnit units)
		{
			// The stored value is in radians, so every unit conversion goes through MathUtil.
			return MathUtil.DistToUnits(DistanceRadians, units);
		}


		/// <summary>
		/// Gets the time to this event from the previous event.
		/// </summary>
		public TimeSpan Time
		{
			get { return TimeSpan.FromSeconds(TimeSeconds); }
		}

		/// <summary>
		/// Gets the Movement description that cause this event to occur.
		/// </summary>
		public Movement Dir
		{
			get { return movement; }
		}

		/// <summary>
		/// Gets or sets a flag specifying whether this event has been announced yet or not.
		/// </summary>
		public bool IsAnnounced
		{
			get { return announced; }
			internal set { announced = value; }
		}



		/// <summary>
		/// Gets the direction of the turn
		/// </summary>
		public TurnDirection TurnDirection
		{
			get
			{
				// Right is tested first, so a flag set holding both Right and Left reports Right.
				if (HasMovement(MovementType.Right))
				{
					return TurnDirection.Right;
				}

				if (HasMovement(MovementType.Left))
				{
					return TurnDirection.Left;
				}

				return TurnDirection.None;
			}
		}

		private bool HasMovement(MovementType typeToCheck)
		{
			// True when any bit of typeToCheck is set, so a combined mask such as Split |
			// SkipBypass matches either flag.
			return (movement.MovementType & typeToCheck) != 0;
		}

		/// <summary>
		/// Returns the instruction text for the event
		/// </summary>
		public override string ToString()
		{
			switch (DirectionType)
			{
				case DirectionType.Departure:
					return
						Messages.GetString("Strings", Dir.Dir.LastLink.JustOffStreetAP ? "gb_departing_AP" : "gb_departing",
						                   new NavigationEventStringFacade(this));
				case DirectionType.Turn:
				case DirectionType.Bear:
				case DirectionType.Sharp:
					// Just after an off-street access point, a movement with no left or right
					// reads as "continue" and one with a side reads as "turn"; otherwise the plain
					// turn message is used.
					return
						Messages.GetString("Strings",
						                   Dir.Dir.LastLink.JustOffStreetAP
						                   	?
						                   		(TurnDirection == TurnDirection.None)
						                   			? "gb_continue_AP"
						                   			: "gb_turn_AP"
						                   	: "gb_turn", new NavigationEventStringFacade(this));
				case DirectionType.RbExit:
					return Messages.GetString("Strings", "gb_roundabout_exit", new NavigationEventStringFacade(this));
				case DirectionType.FwExit:
				case DirectionType.FwChange:
					return Messages.GetString("Strings", "gb_exit", new NavigationEventStringFacade(this));
				case DirectionType.FwEnter:
					return Messages.GetString("Strings", "gb_take_road", new NavigationEventStringFacade(this));
				case DirectionType.GetInLane:
					return Messages.GetString("Strings", "gb_get_lane_dir", new NavigationEventStringFacade(this));
				case DirectionType.UTurn:
					return Messages.GetString("Strings", "gb_u_turn", new NavigationEventStringFacade(this));
				case DirectionType.Destination:
					// The cast assumes an Arrive-flagged movement is an ArrivalMovementEvent and
					// throws otherwise; an empty destination name selects the generic "your
					// destination" message.
					if (!string.IsNullOrEmpty(((ArrivalMovementEvent) (Dir.Dir)).DestinationName))
						return Messages.GetString("Strings", "gb_destination_dir", new NavigationEventStringFacade(this));
					else
						return Messages.GetString("Strings", "gb_your_destination_dir",
						                          new NavigationEventStringFacade(this));
				case DirectionType.TakeFerry:
					// The ferry message gets no value object, so it cannot refer to street or
					// number fields.
					return Messages.GetString("Strings", "gb_take_ferry", null);
				default:
					// DisembarkFerry has no case here and therefore yields an empty string.
					return string.Empty;
			}
		}

		/// <summary>
		/// Gets the kind of direction this event describes.
		/// </summary>
		public DirectionType DirectionType
		{
			get
			{
				// UTurn and Depart are checked before Turn, so they win when they occur together
				// with other flags.
				if (HasMovement(MovementType.UTurn))
				{
					return DirectionType.UTurn;
				}

				if (HasMovement(MovementType.Depart))
				{
					return DirectionType.Departure;
				}

				if (HasMovement(MovementType.Turn))
				{
					IntersectionDescription inter = GetInterDesc();
					if (inter == null)
					{
						// A turn without intersection details cannot be graded by angle, so it
						// defaults to a plain Turn.
						return DirectionType.Turn;
					}

					// The sign is dropped, so left and right of the same size classify alike; for
					// example 20° gives Bear, 90° Turn, 150° Sharp and 175° UTurn.
					int degrees = (int) Math.Abs(inter.MovementDegrees);
					if (degrees < 35)
					{
						return DirectionType.Bear;
					}

					if (degrees < 125)
					{
						return DirectionType.Turn;
					}

					if (degrees < 170)
					{
						return DirectionType.Sharp;
					}

					return DirectionType.UTurn;
				}

				if (HasMovement(MovementType.Roundabout))
				{
					return DirectionType.RbExit;
				}

				if (HasMovement(MovementType.LeaveFreeway))
				{
					return DirectionType.FwExit;
				}

				if (HasMovement(MovementType.JoinFreeway))
				{
					return DirectionType.FwEnter;
				}

				if (HasMovement(MovementType.ChangeFreeways))
				{
					return DirectionType.FwChange;
				}

				if (HasMovement(MovementType.Split | MovementType.SkipBypass))
				{
					return DirectionType.GetInLane;
				}

				if (HasMovement(MovementType.EmbarkFerry))
				{
					return DirectionType.TakeFerry;
				}

				if (HasMovement(MovementType.DisembarkFerry))
				{
					return DirectionType.DisembarkFerry;
				}

				if (HasMovement(MovementType.Arrive))
				{
					return DirectionType.Destination;
				}

				// Any movement with none of the tested flags is reported as a plain Turn.
				return DirectionType.Turn;
			}
		}

		/// <summary>
		/// Callback deciding which form of street name is displayed.
		/// </summary>
		internal DisplayNameDelegate DisplayNameFunc
		{
			get { return DisplayNameEvent; }
			set { DisplayNameEvent = value; }
		}

		[Unobfuscated, ExposeMembers(AllMembers = true)]
		private class ValueHolder
		{
			private readonly object _value;

			public ValueHolder(object value)
			{
				_value = value;
			}

			public string Value
			{
				get { return _value.ToString(); }
			}
		}

		[Unobfuscated]
		private class NavigationEventStringFacade
		{
			private NavigationEvent Event;

			public NavigationEventStringFacade(NavigationEvent Event)
			{
				this.Event = Event;
			}

			public int Number
			{
				get { return Event.Number; }
			}

			public string TargetStreet
			{
				get { return Event.TargetStreet; }
			}

			public TurnDirection TurnDirection
			{
				get { return Event.TurnDirection; }
			}

			public string DestinationName
			{
				get
				{
					if (Event.Dir.Dir is ArrivalMovementEvent)
					{
						ArrivalMovementEvent dir = (ArrivalMovementEvent)(Event.Dir.Dir);
						DisplayNameMode? mode;
                        mode = DisplayNameMode.FullName;
						// The callback is asked each time the property is read, so the mode can
						// change between messages.
						if (Event.DisplayNameEvent != null) mode = Event.DisplayNameEvent();
						if (mode == DisplayNameMode.PrimaryName)
						{
							// Used only when the callback asks for PrimaryName; any other answer,
							// including the default, gives the full destination name.
							return dir.DestinationPrimaryName;
						}
						return dir.DestinationName;
					}
					// Non-arrival movements have no destination, so messages that use this value
					// get an empty string.
					return string.Empty;
				}
			}

			public string LastLinkCatName
			{
				get
				{
					StreetNameDetails StrName = Event.Dir.Dir.LastLink.DetailedStreetName;
					return StrName.ConcatenatedName;
				}
			}

			public string LastLinkName
			{
				get
				{
					DisplayNameMode? mode;
					mode = DisplayNameMode.FullName;
					if (Event.DisplayNameEvent != null) mode = Event.DisplayNameEvent();
					if (mode == DisplayNameMode.PrimaryName)
					{
						// Primary form keeps the street number and is formatted for the messages'
						// culture; otherwise the short line form is used.
						return Event.Dir.Dir.LastLink.DetailedStreetName.
							GetPrimaryNameWithNumber(Event.Messages.CultureID);
					}
					else
					{
						return Event.Dir.Dir.LastLink.GetShortLineForm(Event.Messages.CultureID);
					}


				}
			}
		}

		/// <summary>
		/// The street to target at the next decision point, or empty if no target should be
		/// mentioned.</summary>
		public string TargetStreet
		{
			get
			{
				// If either end of the movement is off-street, only a departure names its exit
				// street, so an arrival is not worded like a departure.
				if (Dir.Dir.FirstLink.OffStreet || Dir.Dir.LastLink.OffStreet)
				{
					// offstreet must check DepartureMovementEvent
					// .. or else dest will be treated as depart
					DepartureMovementEvent dir = Dir.Dir as DepartureMovementEvent;
					if (dir == null)
                        return string.Empty;

					return dir.InterDesc.ExitStreetName;
				}

			    DisplayNameMode mode = DisplayNameMode.FullName;

                if (DisplayNameEvent != null)
                {
                    mode = DisplayNameEvent();
                }

			    // Candidates in priority order: the primary exit name (only in PrimaryName mode),
			    // then the full exit name, then the movement's own target street.
			    List<string> strTmp = new List<string>();
                if (mode == DisplayNameMode.PrimaryName)
                {
                    strTmp.Add(Dir.Dir.inter.PrimaryExitStreetName);
                }

                strTmp.Add(Dir.Dir.inter.ExitStreetName);
                strTmp.Add(Dir.Dir.TargetStreet);

				string Name = getFirstEntry_ExceptRamp(strTmp);

				return Name;
			}
		}

        /// <summary>
        /// Returns the first non-empty candidate that is not "ramp". A "ramp" seen earlier turns
        /// the result into the gb_ramp_to message, for example "", "RAMP", "Main St" gives that
        /// message built from "Main St". If only "ramp" entries occur, the result is "Ramp", and
        /// with no usable entries it is empty.
        /// </summary>
        private string getFirstEntry_ExceptRamp(List<string> Names)
        {
        	bool b_ramp = false;
            foreach (string Name in Names)
            {
                if (!string.IsNullOrEmpty(Name))
                {
                    // The comparison uses ToLower, so "Ramp" and "RAMP" also match.
                    if (Name.ToLower() == "ramp")
                    {
                      b_ramp = true;

                    }
                    else
                    {
                        string ret = Name;
                        if (b_ramp == true)
                        {
                            ValueHolder holder = new ValueHolder(Name);
                            string ramp_string = Messages.GetString("Strings", "gb_ramp_to", holder);

                           // If the gb_ramp_to message comes back empty, the bare street name is
                           // returned instead.
                           if (!string.IsNullOrEmpty(ramp_string))
                            ret = ramp_string;
                        }
                        return  ret;
                    }
                }
            }

			if (!b_ramp)
				return string.Empty;

            return "Ramp";
        }

		public string PrimaryTargetStreet
		{
			get
			{
				// With both ends off-street there is no street to name, so the result is empty.
				bool FwToFw = Dir.Dir.FirstLink.OffStreet && Dir.Dir.LastLink.OffStreet;
				if (FwToFw)
				{
					return string.Empty;
				}

				string targetStreetPrimary = Dir.ChooseTargetStreet();
				// Cuts off the text from the bracket on, together with the one character before
				// it, so "Main St [A1]" becomes "Main St". A bracket at position 0 is left alone.
				if (targetStreetPrimary.IndexOf("[") > 0)
					targetStreetPrimary = targetStreetPrimary.Substring(0, targetStreetPrimary.IndexOf('[')-1);

				return targetStreetPrimary;
			}
		}

		public LatLon Location
		{
			get { return Dir.Dir.inter.loc; }
		}

		public Country Country
		{
			get
			{
				// Each read runs a fresh reverse geocode, and Country.Unknown is returned when no
				// address is found.
				Address addr = GeoCoder.ReverseGeoCode(Location);
				return addr == null ? Country.Unknown : addr.Country;
			}
		}

		/// <summary>
		/// Way to access the direction qualifier (if any), e.g. "End of Road"
		/// </summary>
		public DirectionQualifier DirectionQualifier
		{
			get
			{
				IntersectionDescription inter = GetInterDesc();
				if (inter != null && inter.EndOfStreet)
					return DirectionQualifier.EndOfStreet;

				return DirectionQualifier.None;
			}
		}

		private IntersectionDescription GetInterDesc()
		{
			// Only turn movements carry intersection details; for every other movement this
			// returns null, which makes DirectionQualifier None.
			if (!(movement.Dir is TurnMovementEvent)) return null;

			return ((TurnMovementEvent) (movement.Dir)).inter;
		}

		/// <summary>
		/// Returns the number of the turn frmo this event, or 0 if it is not applicable.
		/// </summary>
		public int Number
		{
			get { return m_Number; }
		}

		internal MovementType MovementFlags
		{
			get { return movement.MovementType; }
		}

		public GpsQuality GpsQuality
		{
			get { return GpsQualityLevel; }
		}
	}
}
