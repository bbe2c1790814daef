namespace Zennetia.GeoBase.IO
{
    using System;

    /// <summary>
    /// String operations on byte arrays, such as UTF-8 text addressed by byte offsets.
    /// </summary>
    internal static class ByteString
    {
        /// <summary>
        /// Copies length bytes from start; the range is clipped to the array.
        /// </summary>
        public static byte[] Substring(byte[] bytes, int start, int length)
        {
            start = Math.Max(0, Math.Min(start, bytes.Length));
            length = Math.Max(0, Math.Min(length, bytes.Length - start));
            byte[] result = new byte[length];
            Array.Copy(bytes, start, result, 0, length);
            return result;
        }
    }
}
