namespace App.Geocoding
{
    using System;

    /// <summary>
    /// Draws a placed label into the bitmap bits itself, instead of the engine.
    /// </summary>
    internal delegate void LabelRenderer([NativeType("LabelInfo*")] IntPtr label, IntPtr bits);
}
