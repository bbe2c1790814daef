namespace App.Geocoding
{
    using System;

    /// <summary>
    /// Options of a render pass, combined as bits.
    /// </summary>
    [Flags]
    internal enum RenderFlags
    {
        None = 0
    }
}
