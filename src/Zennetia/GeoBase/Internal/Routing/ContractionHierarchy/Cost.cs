using System;
using System.Collections.Generic;
using System.IO;
using App.Geocoding;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.Routing;
using System.Diagnostics.CodeAnalysis;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
    /// <summary>
    /// Represents a cost (for example a distance, travel time or abstract value)
    /// </summary>
    public class Cost
    {
        internal double DistanceMeters; // Distance
        internal double TimeSeconds; // Time
        internal ulong AbstractCostValue;
        internal uint PenaltyValue;
        internal IPenaltyTranscoder Transcoder = new DefaultPenaltyTranscoder();
        private List<CostType> ctypes;

        internal Cost(Cost c)
        {
            // The copy shares the source's type list and transcoder rather than duplicating them,
            // so changes to one list show in both.
            ctypes = c.CostTypes;
            DistanceMeters = c.DistanceMeters;
            TimeSeconds = c.TimeSeconds;
            AbstractCostValue = c.AbstractCostValue;
            PenaltyValue = c.PenaltyValue;
            Transcoder = c.Transcoder;
        }

        internal Cost(CostType[] types, double m, double t, ulong a, uint p,
                      IPenaltyTranscoder penTrans)
        {
            ctypes = new List<CostType>(types);
            DistanceMeters = m;
            TimeSeconds = t;
            AbstractCostValue = a;
            PenaltyValue = p;
            Transcoder = penTrans;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Cost"/> class with the requested CostTypes.
        /// If no types are requested, we default to CostType.Default
        /// </summary>
        /// <param name="types">The types of cost to return values for</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "Long list of optimizable mappings, see Google's Closure compiler")]
        internal Cost(params CostType[] types)
        {
            if (types.Length == 0)
            {
                // An empty request falls back to the default set so that reading and sizing always
                // have at least the default types to work with.
                types = CostType.Default;
            }

            ctypes = new List<CostType>(types);
        }
        /// <summary>
        /// Gets the cost types that were requested
        /// </summary>
        public List<CostType> CostTypes
        {
            get { return ctypes; }
        }

        /// <summary>
        /// Distance cost
        /// </summary>
        public double GetDistance(DistanceUnit unit)
        {
            // Distance is reported only when it was requested; otherwise positive infinity signals
            // "not measured" rather than zero.
            if (ctypes.Contains(CostType.Distance))
            {
                return MathUtil.ConvertUnits(DistanceMeters, DistanceUnit.METERS, unit);
            }

            return Double.PositiveInfinity;
        }

        /// <summary>
        /// Time cost
        /// </summary>
        public TimeSpan Time
        {
            // As with distance, an unrequested time yields TimeSpan.MaxValue instead of a zero
            // span.
            get { return ctypes.Contains(CostType.Time) ? TimeSpan.FromSeconds(TimeSeconds) : TimeSpan.MaxValue; }
        }

        /// <summary>
        /// Abstract cost
        /// </summary>
        public ulong AbstractCost
        {
            get { return AbstractCostValue; }
        }

        /// <summary>
        /// Penalty cost
        /// </summary>
        public uint Penalty
        {
            get { return PenaltyValue; }
        }

        /// <summary>
        /// Object for transcoding the penalty value
        /// </summary>
        public IPenaltyTranscoder PenaltyTranscoder
        {
            get { return Transcoder; }
        }

        /// <summary>
        /// Bytes taken by one cost in the binary stream: the sum of each requested type's width, in
        /// list order.
        /// </summary>
        internal int TotalBinarySize
        {
            get
            {
                int size = 0;

                foreach (CostType t in ctypes)
                {
                    size += t.BinarySize;
                }

                return size;
            }
        }

        internal static Cost ReadCost(BinaryReader reader, CostType[] types,
                                      IPenaltyTranscoder penaltyTranscoder)
        {
            // Each type reads its own field from the reader, so the order of the type list must
            // match the order of fields on the wire.
            Cost cost = new Cost(types) { Transcoder = penaltyTranscoder };

            foreach (CostType type in cost.ctypes)
            {
                type.ReadCost(reader, ref cost);
            }

            return cost;
        }
    }
}
