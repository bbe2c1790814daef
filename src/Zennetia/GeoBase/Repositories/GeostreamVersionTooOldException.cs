using System;

namespace Zennetia.GeoBase.Repositories
{
    public class GeostreamVersionTooOldException : Exception
    {
        public GeostreamVersionTooOldException(Version serverVersion, Version requiredVersion)
            : base(string.Format("The GeoStream server version {0} is too old; version {1} or later is required.", serverVersion, requiredVersion))
        {
        }
    }
}
