/*
 * Record for one link that holds a name handle, feature data, flags, a category, user data and a
 * start coordinate. Records chain together through the Next pointer.
 */
namespace App.Geocoding
{
    using System;
    using Zennetia.GeoBase;

    internal struct LinkRecord
    {
        public IntPtr NameHandle;
        public FeatureInfo Feature;
        public ushort Flags;
        public ushort Category;
        /// <summary>
        /// A raw pointer to another LinkRecord, so reading or following it needs an unsafe context.
        /// </summary>
        public unsafe LinkRecord* Next;
        public IntPtr UserData;
        public uint StartX;
        public uint StartY;
    }
}
