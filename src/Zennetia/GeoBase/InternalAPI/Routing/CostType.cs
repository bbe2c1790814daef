using System;
using System.IO;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    /// <summary>
    /// One kind of cost the routing server can report, named on the wire by one flag character:
    /// 'A' abstract cost (UInt64), 'T' time in seconds (Double), 'D' distance in metres (Double),
    /// 'P' traffic-penalty code (UInt32), little-endian in that order of the flags.
    /// </summary>
    public sealed class CostType
    {
        public static readonly CostType Abstract = new CostType('A', 8);
        public static readonly CostType Time = new CostType('T', 8);
        public static readonly CostType Distance = new CostType('D', 8);
        public static readonly CostType Penalty = new CostType('P', 4);

        /// <summary>
        /// The types reported when none are asked for ("ATD").
        /// </summary>
        public static readonly CostType[] Default = { Abstract, Time, Distance };

        private CostType(char flag, int binarySize)
        {
            Flag = flag;
            BinarySize = binarySize;
        }

        public char Flag { get; private set; }

        internal int BinarySize { get; private set; }

        internal static CostType[] FromFlags(char[] flags)
        {
            return Array.ConvertAll(flags, flag =>
            {
                foreach (CostType type in new[] { Abstract, Time, Distance, Penalty })
                {
                    if (type.Flag == flag)
                        return type;
                }
                throw new SerializationException(string.Format("Unknown cost type flag '{0}'", flag));
            });
        }

        internal static int GetBinarySize(CostType[] types)
        {
            int size = 0;
            foreach (CostType type in types)
                size += type.BinarySize;
            return size;
        }

        /// <summary>
        /// Reads this type's field of one cost record into cost.
        /// </summary>
        internal void ReadCost(BinaryReader reader, ref Cost cost)
        {
            if (this == Abstract)
                cost.AbstractCostValue = reader.ReadUInt64();
            else if (this == Time)
                cost.TimeSeconds = reader.ReadDouble();
            else if (this == Distance)
                cost.DistanceMeters = reader.ReadDouble();
            else
                cost.PenaltyValue = reader.ReadUInt32();
        }
    }
}
