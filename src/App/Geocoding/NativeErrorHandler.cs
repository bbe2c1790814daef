using System;
using System.Runtime.InteropServices;
using System.Text;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;

namespace App.Geocoding
{
    /// <summary>
    /// Turns the error code and message a native entry point reports into an exception.
    /// </summary>
    internal static class NativeErrorHandler
    {
        /// <summary>
        /// Does nothing on success; otherwise reads the UTF-8 message, frees it in the engine and throws.
        /// </summary>
        public static void Check(GBError error, IntPtr message)
        {
            if (error == GBError.Success)
            {
                return;
            }
            string text = "GeoBase native error " + (int)error;
            if (message != IntPtr.Zero)
            {
                int length = 0;
                while (Marshal.ReadByte(message, length) != 0)
                {
                    length++;
                }
                byte[] bytes = new byte[length];
                Marshal.Copy(message, bytes, 0, length);
                text = Encoding.UTF8.GetString(bytes);
                NativeMethods.ReleaseHandle2(message);
            }
            throw new GeoBaseInternalException(text);
        }

        public static void CheckError(GBError error, IntPtr message)
        {
            Check(error, message);
        }

        public static void Process(GBError error, IntPtr message)
        {
            Check(error, message);
        }

        public static void ProcessError(GBError error, IntPtr message)
        {
            Check(error, message);
        }

        public static void ThrowIfError(GBError error, IntPtr message)
        {
            Check(error, message);
        }

        public static void ThrowOnError(GBError error, IntPtr message)
        {
            Check(error, message);
        }
    }
}
