/*
 * Spatial index entry for one cross-street intersection in the R-tree of CachedStreetData. It
 * keeps the tight bounding box of the cross-street points as its tree rectangle and offers a wider
 * search rectangle for finding neighbours. Its id and two name sets live in a separate state
 * object, so entries that merge can share a single state. RegisterCrossStreet creates an entry per
 * intersection, queries the tree with SearchRect, and merges it into the first neighbour whose
 * names overlap.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Indexes;
using Zennetia.GeoBase.Measurement;

namespace App.Geocoding
{
    partial class CachedStreetData
    {
    private partial class RTreeEntry : IRTreeItem
    {
        public class EntryState
        {
            public int Id;
            public Set<string> Names;
            public Set<string> Postcodes2;
        }
        public List<Waypoint2> Segments;
        private BoundingBox bounds;
        private RTreeRect rect;
        private bool hasRouteWaypoint;
        private EntryState state = new EntryState();
        public RTreeEntry(List<Waypoint2> segments, Set<string> names, Set<string> otherNames)
        {
            Segments = segments;
            // The converter and filter delegates are created on first use and kept in
            // DelegateCache, so later entries reuse them instead of allocating new ones.
            if (DelegateCache.LocationConverter == null)
            {
                DelegateCache.LocationConverter = new Converter<Waypoint2, LatLon>(DelegateCache.Instance.GetLocation);
            }
            bounds = new BoundingBox(segments.ConvertAll<LatLon>(DelegateCache.LocationConverter).ToArray());
            if (DelegateCache.FlaggedFilter == null)
            {
                DelegateCache.FlaggedFilter = new Predicate<Waypoint2>(DelegateCache.Instance.IsFlagged);
            }
            // One flagged waypoint is enough to give the entry the wider search radius.
            hasRouteWaypoint = ArrayUtils.Any<Waypoint2>(segments, DelegateCache.FlaggedFilter);
            rect = new RTreeRect(bounds);
            state.Names = names;
            state.Postcodes2 = otherNames;
        }
        /// <summary>
        /// Search radii: 200 m around ordinary entries, 1200 m around entries with a flagged
        /// waypoint.
        /// </summary>
        private static readonly Distance nearRadius = new Distance(200, DistanceUnit.METERS);
        private static readonly Distance farRadius = new Distance(1200, DistanceUnit.METERS);
        public int Id
        {
            get
            {
                return state.Id;
            }
            set
            {
                state.Id = value;
            }
        }
        public RTreeRect BoundingBox
        {
            get
            {
                return rect;
            }
        }
        public RTreeRect SearchRect
        {
            get
            {
                // The stored rect stays the tight box used for insertion; only this search
                // rectangle is widened, by farRadius or nearRadius.
                BoundingBox boundingBox = new BoundingBox(bounds);
                if (hasRouteWaypoint)
                {
                    boundingBox.Widen(farRadius);
                }
                else
                {
                    boundingBox.Widen(nearRadius);
                }
                return new RTreeRect(boundingBox);
            }
        }
        /// <summary>
        /// Merges only when both the primary names and the other names overlap, e.g. {Main} with
        /// {Main, Oak} and shared postcodes gives {Main}. On success the other entry's state is
        /// narrowed to the overlaps and shared, so this entry takes the other's Id and later
        /// changes to either show in both.
        /// </summary>
        public bool TryMerge(CachedStreetData.RTreeEntry other)
        {
            Set<string> names = state.Names.IntersectionWith(other.state.Names);
            Set<string> postcodes = state.Postcodes2.IntersectionWith(other.state.Postcodes2);
            if (names.Count == 0 || postcodes.Count == 0)
            {
                return false;
            }
            other.state.Names = names;
            other.state.Postcodes2 = postcodes;
            state = other.state;
            return true;
        }
    }
    }
}
