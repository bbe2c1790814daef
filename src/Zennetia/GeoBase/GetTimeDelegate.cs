namespace Zennetia.GeoBase
{
    using System;

    /// <summary>
    /// Returns a DateTime representing the time used when routing.
    /// Used to adjust for differences between the local and remote time.
    /// </summary>
    public delegate DateTime GetTimeDelegate();
}
