namespace App.Geocoding
{
    using System;

    /// <summary>
    /// Callbacks the engine makes while it renders.
    /// </summary>
    internal static class RenderCallbacks
    {
        /// <summary>Receives each label the renderer places.</summary>
        internal delegate void LabelCallback([NativeType("LabelInfo*")] IntPtr label);
    }
}
