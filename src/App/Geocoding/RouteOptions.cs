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
        internal class c1311a4c70b1cd408c32e7984cbf345ce
        {
            /// <summary>Offset of the main street's record.</summary>
            public uint c9faa2b3a9557980ab531bc80594fe2e1;

            /// <summary>Offset of the cross street's record.</summary>
            public uint c405025dcb4b21f73804347c1645884a3;

            /// <summary>Set when the query named the main street as its own cross street.</summary>
            public bool ce6d233bff2bcf92ad99cb2c5e1504b70;

            /// <summary>Points of the cross street near the intersection.</summary>
            public List<Waypoint2> ce4b1578c0c32ba498e4edc1f7db7417d = new List<Waypoint2>();

            /// <summary>The intersection point; Empty when unknown.</summary>
            public LatLon c5d542fc4a081f9cd7153df8119d08525 = LatLon.Empty;

            /// <summary>The point to show for the intersection; Empty when unknown.</summary>
            public LatLon c02447c46496bdf8d3f93a09b8929693d = LatLon.Empty;

            /// <summary>Set when one street's names match the other's primary names.</summary>
            public bool cc1e5883d48e5f117316b74a9e2df36f5;

            /// <summary>Whether the main street matched by its primary name.</summary>
            public bool cfffbfebdcf42c56df407b33170a2bf85;

            /// <summary>Whether the cross street matched by its primary name.</summary>
            public bool c62671b17720fcde660e273f0d6f88e1f;

            public LatLon Location
            {
                get
                {
                    if (c5d542fc4a081f9cd7153df8119d08525.IsValid || ce4b1578c0c32ba498e4edc1f7db7417d.Count == 0)
                    {
                        return c5d542fc4a081f9cd7153df8119d08525;
                    }
                    return ce4b1578c0c32ba498e4edc1f7db7417d[0].Location;
                }
            }
        }

        /// <summary>Offset of the cross street's record.</summary>
        public uint c464417ab0a3df3e5807da5a58d777ba7;

        /// <summary>The cross street's name as typed, then as collated from the street data.</summary>
        public string c81454436705a7c1067a7413fe0d4f6ea;

        /// <summary>Costs of matching the cross street's name.</summary>
        public List<Tariff> c272259af7b7239f0120586c965dc8b4b = new List<Tariff>();

        /// <summary>The cross street's data once it is resolved.</summary>
        public CachedStreetData CrossStreetName;

        /// <summary>Points of the cross street near the intersection.</summary>
        public List<Waypoint2> ce4b1578c0c32ba498e4edc1f7db7417d = new List<Waypoint2>();

        /// <summary>The intersection point; Empty when unknown.</summary>
        public LatLon c3c9a835a98d3d8e24e1ad169393d0249 = LatLon.Empty;

        /// <summary>The point to show for the intersection; Empty when unknown.</summary>
        public LatLon c1194ad077df34ac8a4bee49d8418dc1a = LatLon.Empty;

        public RoadNameResult.MatchType MatchType;

        /// <summary>The intersections found, confirmed ones first.</summary>
        public List<c1311a4c70b1cd408c32e7984cbf345ce> Intersections = new List<c1311a4c70b1cd408c32e7984cbf345ce>();

        /// <summary>Whether the cross street's name starts with a number ("5th Ave").</summary>
        public bool IsNumbered
        {
            get
            {
                return !string.IsNullOrEmpty(c81454436705a7c1067a7413fe0d4f6ea) && char.IsDigit(c81454436705a7c1067a7413fe0d4f6ea[0]);
            }
        }

        internal void ccc1ba8273ca2993e0309921002f3952d(c1311a4c70b1cd408c32e7984cbf345ce intersection)
        {
            Intersections.Add(intersection);
        }

        internal c1311a4c70b1cd408c32e7984cbf345ce c1fb2e41a992aa579f0cb45d431e47a55(Predicate<c1311a4c70b1cd408c32e7984cbf345ce> match)
        {
            return Intersections.Find(match);
        }

        /// <summary>
        /// Moves an intersection found again from the other street's side to the front.
        /// </summary>
        internal void c965f688c9dbb66c6958ddbc79367092d(c1311a4c70b1cd408c32e7984cbf345ce intersection)
        {
            if (Intersections.Remove(intersection))
            {
                Intersections.Insert(0, intersection);
            }
        }

        /// <summary>
        /// Adds the other cross street's intersections that join a pair of streets not yet listed.
        /// </summary>
        internal void ce91f33661d14cf8c35ad5efa73547bd0(RouteOptions other)
        {
            if (other == null || other == this)
            {
                return;
            }
            foreach (c1311a4c70b1cd408c32e7984cbf345ce intersection in other.Intersections)
            {
                if (!Intersections.Exists(i => i.c9faa2b3a9557980ab531bc80594fe2e1 == intersection.c9faa2b3a9557980ab531bc80594fe2e1
                    && i.c405025dcb4b21f73804347c1645884a3 == intersection.c405025dcb4b21f73804347c1645884a3))
                {
                    Intersections.Add(intersection);
                }
            }
        }
    }
}
