namespace Zennetia.GeoBase.Internal
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Unmanaged memory handed to the native engine. Everything allocated here, and the strings
    /// of StringUtil.StringToLocStrPtr, is freed with FreeBuffer or FreeHGlobal.
    /// </summary>
    internal static class NativeMemory
    {
        public static IntPtr AllocateBuffer(int size)
        {
            IntPtr buffer = Marshal.AllocHGlobal(size);
            if (size > 0)
                Marshal.WriteByte(buffer, 0);
            return buffer;
        }

        public static void FreeBuffer(IntPtr buffer)
        {
            FreeHGlobal(buffer);
        }

        public static IntPtr AllocHGlobal(int size)
        {
            return AllocateBuffer(size);
        }

        public static void FreeHGlobal(IntPtr buffer)
        {
            if (buffer != IntPtr.Zero)
                Marshal.FreeHGlobal(buffer);
        }

        /// <summary>
        /// A NUL-terminated UTF-8 copy of value (the engine's char* form); IntPtr.Zero for null.
        /// </summary>
        public static IntPtr StringToHGlobalAnsi(string value)
        {
            return StringUtil.ANSIStringToIntPtr(value);
        }

        /// <summary>
        /// Reads a UTF-8 string the engine owns (null for IntPtr.Zero); the pointer is not freed.
        /// </summary>
        public static string GeoBaseStringPtrToString(IntPtr ptr)
        {
            return StringUtil.GBStringPointerToString(ptr);
        }
    }
}
