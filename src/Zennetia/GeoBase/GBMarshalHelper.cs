namespace Zennetia.GeoBase
{
    using System;
    using System.Runtime.InteropServices;
    using App.Geocoding;

    /// <summary>
    /// The records and callbacks the native geocoder exchanges with the managed side. Strings are
    /// ANSI C strings owned by the engine unless stated otherwise; coordinates are fixed point.
    /// </summary>
    internal static partial class GBMarshalHelper
    {
        /// <summary>
        /// Zeroed memory from a native allocator; it lives as long as the allocator.
        /// </summary>
        internal static unsafe void* Alloc(IntPtr allocator, int size)
        {
            return (void*)NativeMethods.OpenHandle(allocator, size);
        }

        /// <summary>Receives the text of a fatal engine failure.</summary>
        internal delegate void FailDelegate([NativeType("const char*")] IntPtr message);

        /// <summary>Asked by the engine to write the current managed stack into buffer.</summary>
        internal delegate void ExtractStackDelegate([NativeType("char*")] IntPtr buffer, int bufferSize);

        /// <summary>Receives each full postcode found on a street.</summary>
        internal delegate void SendBackPostcodeDelegate([NativeType("const char*")] IntPtr postcode);

        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_address
        {
            public int number;
            public IntPtr street;
            public IntPtr city;
            public IntPtr region;
            public IntPtr postcode;
            public int country;
            public int subregion_count;
            public IntPtr subregions;

            /// <summary>
            /// Reads count NUL-terminated strings stored one after the other from ptr.
            /// </summary>
            public static string[] ExtractConsecutiveNativeStrings(uint count, IntPtr ptr)
            {
                var strings = new string[count];
                for (int i = 0; i < count; i++)
                {
                    int length = 0;
                    while (Marshal.ReadByte(ptr, length) != 0)
                    {
                        length++;
                    }
                    strings[i] = Marshal.PtrToStringAnsi(ptr, length);
                    ptr = new IntPtr(ptr.ToInt64() + length + 1);
                }
                return strings;
            }
        }

        /// <summary>A reference to a string in a data file.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_string
        {
            public uint file;
            public uint offset;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_street
        {
            public FeatureInfo feature;
            public IntPtr name;
            public int country;
            public uint flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal unsafe struct gb_streetpoints
        {
            public int numPoints;
            public LatLon* points;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal unsafe struct NativeLineString
        {
            public int numPoints;
            public LatLon* points;
        }

        /// <summary>A feature handed to the engine, allocated from a native allocator.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal unsafe struct NativeFeature
        {
            public FeatureType type;
            public int numPoints;
            public LatLon* points;
            public IntPtr name;
        }

        /// <summary>Where a reverse geocoded address lies on its street.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct GeoEntryInfo
        {
            public FeatureInfo street;
            public LatLon location;
            public int distanceMeters;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct Names
        {
            public int count;
            public IntPtr names;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_searchStreetParams
        {
            public IntPtr name;
            public int country;
            public int fileNo;
            public int maxResults;
            public uint numResults;
            public IntPtr results;
        }

        /// <summary>Byte position and length of a part of a street name.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_name_part
        {
            public uint pos;
            public uint len;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_name_parts
        {
            public gb_name_part prefix;
            public gb_name_part typBef;
            public gb_name_part typAft;
            public gb_name_part suffix;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct gb_name_info
        {
            public gb_name_parts mno;
            public uint baseLoc;
            public uint baseLen;
            public int hasNameInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct ReverseGeocodeInteropArgs
        {
            public LatLon location;
            public int mode;
            public double heading;
        }
    }
}
