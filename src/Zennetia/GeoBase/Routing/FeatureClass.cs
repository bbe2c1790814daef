namespace Zennetia.GeoBase.Routing
{
    using System;

    /// <summary>
    /// Called back by the engine for each street link found in a rectangle.
    /// </summary>
    internal delegate void FeatureClass(FeatureInfo street, uint linkNo, IntPtr userObj);
}
