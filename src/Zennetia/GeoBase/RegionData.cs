using System;
using System.Collections.Generic;
using App.Geocoding;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// A region found by drill-down geocoding. Level counts down from the top region level (0);
    /// RelativeLevel is the index's own level: 0 for the lowest region level (cities), negative
    /// for subregions, positive above.
    /// </summary>
    [Internal.Unobfuscated]
    public class RegionData
    {
        private readonly IRegion region;
        private readonly Func<bool> isCancelled;
        private BoundingBox[] boxes;

        internal RegionData(IRegion region, Func<bool> isCancelled)
        {
            this.region = region;
            this.isCancelled = isCancelled;
        }

        internal IRegion Region
        {
            get { return region; }
        }

        public string Name
        {
            get { return region.Name; }
        }

        public int Level
        {
            get { return region.Owner.NumRegionLevels - 1 - region.Level; }
        }

        public int RelativeLevel
        {
            get { return region.Level; }
        }

        /// <summary>The number of the data file the region belongs to.</summary>
        public int FileNo
        {
            get { return (int)region.Owner.dataFile; }
        }

        /// <summary>The centre of the region's bounding boxes, or LatLon.Empty without any.</summary>
        public LatLon Location
        {
            get
            {
                BoundingBox[] all = GetBoundingBoxes();
                if (all.Length == 0)
                    return LatLon.Empty;
                BoundingBox bounds = new BoundingBox(all[0]);
                for (int i = 1; i < all.Length; i++)
                    bounds.Add(all[i]);
                return bounds.Center;
            }
        }

        public BoundingBox[] GetBoundingBoxes()
        {
            return boxes ?? (boxes = region.Owner.GetBoundingBoxes(region));
        }

        /// <summary>The ancestors, the immediate parent first; the walk stops when the search is cancelled.</summary>
        public RegionData[] GetParentRegions()
        {
            List<RegionData> parents = new List<RegionData>();
            for (IRegion parent = region.Parent; parent != null; parent = parent.Parent)
            {
                if (isCancelled != null && isCancelled())
                    break;
                parents.Add(new RegionData(parent, isCancelled));
            }
            return parents.ToArray();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
