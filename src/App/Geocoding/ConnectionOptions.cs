/*
 * Holds display settings (four titles, a note and four flags) in a form laid out for native
 * interop. Fields are sequential with 4-byte packing, and strings marshal as ANSI. Reordering or
 * inserting fields changes the layout the native side reads.
 */
namespace App.Geocoding
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    internal struct ConnectionOptions
    {
        public string Title;
        public string Subtitle;
        public string Label;
        public string Caption;
        /// <summary>
        /// UnmanagedType.Bool marshals each of these flags as a 4-byte Win32 BOOL, not a 1-byte
        /// value.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
        public bool Enabled;
        public string Note;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
        public bool Visible;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
        public bool Selected;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
        public bool Expanded;
    }
}
