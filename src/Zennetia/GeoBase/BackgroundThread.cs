/*
 * Obsolete enum whose single member is True, so any use of it draws an obsolete warning.
 */
namespace Zennetia.GeoBase
{
    using System;

    [Obsolete("GBThread does not support non-background threads")]
    public enum BackgroundThread
    {
        True
    }
}
