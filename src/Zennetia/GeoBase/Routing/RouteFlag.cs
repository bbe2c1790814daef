using System;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// The native routing flags of one country of a repository.
    /// </summary>
    internal class RouteFlag
    {
        internal RouteFlag(int repositoryId, IntPtr nativeFlag, ushort country)
        {
            RepositoryId = repositoryId;
            NativeFlag = nativeFlag;
            Country = country;
        }

        internal int RepositoryId { get; private set; }
        internal IntPtr NativeFlag { get; private set; }
        internal ushort Country { get; private set; }
    }
}
