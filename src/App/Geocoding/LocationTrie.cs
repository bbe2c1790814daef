namespace App.Geocoding
{
    using System;

    /// <summary>
    /// Hooks of the location trie geocoder into the engine.
    /// </summary>
    internal static class LocationTrie
    {
        /// <summary>
        /// Splits a postcode: writes its prefix into prefix (prefixSize bytes) and returns the
        /// prefix length.
        /// </summary>
        internal delegate int OptionKind([NativeType("const char*")] IntPtr postcode, [NativeType("char*")] IntPtr prefix, int prefixSize);
    }
}
