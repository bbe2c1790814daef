namespace Zennetia.GeoBase.Internal
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// An address as the native geocoder takes it in and hands it back. Strings are ANSI C strings;
    /// coordinates are fixed point like LatLon.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct gb_geocode_addr
    {
        public int country;
        public int file_no;
        public CountryFileStructure file_type;
        public int match_type;
        public int number;
        public int min_number;
        public int max_number;
        public int lat;
        public int lon;
        public int intersect_lat;
        public int intersect_lon;
        public int hasBounds;
        public int boundsLeft;
        public int boundsTop;
        public int boundsRight;
        public int boundsBottom;
        public IntPtr street;
        public IntPtr city;
        public IntPtr state;
        public IntPtr state_short;
        public int zip;
        public IntPtr post_code;
        public IntPtr post_code_suffix;
        public int subregion_count;
        public IntPtr subregions;
        public int hasNameInfo;
        public int basenameLoc;
        public int basenameLen;
        public int parsing;

        /// <summary>
        /// Frees the strings the managed side allocated for this address (street, city, state,
        /// post_code, subregions) and clears them.
        /// </summary>
        public void Cleanup()
        {
            street = Free(street);
            city = Free(city);
            state = Free(state);
            post_code = Free(post_code);
            subregions = Free(subregions);
        }

        /// <summary>
        /// A copy with its own copies of the strings Cleanup frees (street, city, state, post_code,
        /// subregions), so each copy can be cleaned up on its own.
        /// </summary>
        public gb_geocode_addr Clone()
        {
            var copy = this;
            copy.street = Copy(street);
            copy.city = Copy(city);
            copy.state = Copy(state);
            copy.post_code = Copy(post_code);
            if (subregions != IntPtr.Zero)
            {
                var names = GBMarshalHelper.gb_address.ExtractConsecutiveNativeStrings((uint)subregion_count, subregions);
                copy.subregions = StringUtil.ANSIStringToIntPtr(string.Join("\0", names));
            }
            return copy;
        }

        private static IntPtr Copy(IntPtr text)
        {
            return text == IntPtr.Zero ? IntPtr.Zero : StringUtil.ANSIStringToIntPtr(StringUtil.IntPtrToANSIString(text));
        }

        private static IntPtr Free(IntPtr text)
        {
            if (text != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(text);
            }
            return IntPtr.Zero;
        }
    }
}
