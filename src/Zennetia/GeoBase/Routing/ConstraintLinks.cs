namespace Zennetia.GeoBase.Routing
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A routing constraint (a restricted turn, a one-way) as the chain of links it covers: from
    /// the link fromLinkId through links, between startLocation and endLocation.
    /// </summary>
    [JSONSerializable]
    public class ConstraintLinks
    {
        [Serialize]
        public ulong fromLinkId;

        [Serialize]
        public ulong[] links;

        [Serialize]
        public LatLon startLocation;

        [Serialize]
        public LatLon endLocation;

        /// <summary>
        /// Reads the engine's constraint list: a null-terminated array of LinkConstraintData pointers.
        /// </summary>
        internal static unsafe ConstraintLinks[] FromNative(IntPtr constraints)
        {
            var result = new List<ConstraintLinks>();
            for (var entry = (LinkConstraintData**)constraints; entry != null && *entry != null; entry++)
            {
                var links = new ulong[(*entry)->numLinks];
                for (int i = 0; i < links.Length; i++)
                    links[i] = (*entry)->links[i];
                result.Add(new ConstraintLinks
                {
                    fromLinkId = (*entry)->fromLinkId,
                    links = links,
                    startLocation = (*entry)->startLocation,
                    endLocation = (*entry)->endLocation
                });
            }
            return result.ToArray();
        }

        /// <summary>One constraint as the engine lists it.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private unsafe struct LinkConstraintData
        {
            public ulong fromLinkId;
            public LatLon startLocation;
            public LatLon endLocation;
            public int numLinks;
            public ulong* links;
        }
    }
}
