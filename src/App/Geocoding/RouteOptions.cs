using System;
using System.Collections.Generic;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    /// <summary>
    /// The cross street of an intersection query ("A &amp; B") and the intersections found between
    /// it and the main street.
    /// </summary>
    internal class RouteOptions
    {
        /// <summary>Where a main street and the cross street meet.</summary>
        internal class Intersection
        {
            /// <summary>Offset of the main street's record.</summary>
            public uint StreetOffset;

            /// <summary>Offset of the cross street's record.</summary>
            public uint CrossStreetOffset;

            /// <summary>Set when the query named the main street as its own cross street.</summary>
            public bool IsSelfReference;

            /// <summary>Points of the cross street near the intersection.</summary>
            public List<Waypoint2> CrossStreetPoints = new List<Waypoint2>();

            /// <summary>The intersection point; Empty when unknown.</summary>
            public LatLon IntersectionPoint = LatLon.Empty;

            /// <summary>The point to show for the intersection; Empty when unknown.</summary>
            public LatLon DisplayPoint = LatLon.Empty;

            /// <summary>Set when one street's names match the other's primary names.</summary>
            public bool NamesOverlap;

            /// <summary>Whether the main street matched by its primary name.</summary>
            public bool StreetHasPrimaryMatch;

            /// <summary>Whether the cross street matched by its primary name.</summary>
            public bool CrossStreetHasPrimaryMatch;

            public LatLon Location
            {
                get
                {
                    if (IntersectionPoint.IsValid || CrossStreetPoints.Count == 0)
                    {
                        return IntersectionPoint;
                    }
                    return CrossStreetPoints[0].Location;
                }
            }
        }

        /// <summary>Offset of the cross street's record.</summary>
        public uint CrossStreetOffset;

        /// <summary>The cross street's name as typed, then as collated from the street data.</summary>
        public string Name;

        /// <summary>Costs of matching the cross street's name.</summary>
        public List<Tariff> Tariffs = new List<Tariff>();

        /// <summary>The cross street's data once it is resolved.</summary>
        public CachedStreetData CrossStreetName;

        /// <summary>Points of the cross street near the intersection.</summary>
        public List<Waypoint2> CrossStreetPoints = new List<Waypoint2>();

        /// <summary>The intersection point; Empty when unknown.</summary>
        public LatLon IntersectionPoint = LatLon.Empty;

        /// <summary>The point to show for the intersection; Empty when unknown.</summary>
        public LatLon DisplayPoint = LatLon.Empty;

        public RoadNameResult.MatchType MatchType;

        /// <summary>The intersections found, confirmed ones first.</summary>
        public List<Intersection> Intersections = new List<Intersection>();

        /// <summary>Whether the cross street's name starts with a number ("5th Ave").</summary>
        public bool IsNumbered
        {
            get
            {
                return !string.IsNullOrEmpty(Name) && char.IsDigit(Name[0]);
            }
        }

        internal void AddIntersection(Intersection intersection)
        {
            Intersections.Add(intersection);
        }

        internal Intersection FindIntersection(Predicate<Intersection> match)
        {
            return Intersections.Find(match);
        }

        /// <summary>
        /// Moves an intersection found again from the other street's side to the front.
        /// </summary>
        internal void MoveIntersectionToFront(Intersection intersection)
        {
            if (Intersections.Remove(intersection))
            {
                Intersections.Insert(0, intersection);
            }
        }

        /// <summary>
        /// Adds the other cross street's intersections that join a pair of streets not yet listed.
        /// </summary>
        internal void MergeIntersections(RouteOptions other)
        {
            if (other == null || other == this)
            {
                return;
            }
            foreach (Intersection intersection in other.Intersections)
            {
                if (!Intersections.Exists(i => i.StreetOffset == intersection.StreetOffset
                    && i.CrossStreetOffset == intersection.CrossStreetOffset))
                {
                    Intersections.Add(intersection);
                }
            }
        }
    }
}
