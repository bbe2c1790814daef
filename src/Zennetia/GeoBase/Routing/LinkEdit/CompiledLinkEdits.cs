namespace Zennetia.GeoBase.Routing.LinkEdit
{
    using System;
    using App.Geocoding;

    /// <summary>
    /// Link edits compiled into the engine's link edit database.
    /// </summary>
    internal static class CompiledLinkEdits
    {
        /// <summary>Receives a warning about an edit that could not be applied to a link.</summary>
        internal delegate void WarningDelegate(ulong linkId, [NativeType("const char*")] IntPtr message);

        /// <summary>Asked for the edit polygons in a rectangle; returns how many it wrote to results.</summary>
        internal delegate int PolygonQueryDelegate(ref Rectangle bounds, IntPtr results);
    }
}
