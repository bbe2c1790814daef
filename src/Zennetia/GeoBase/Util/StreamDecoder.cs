using System.IO;
using System.IO.Compression;

namespace Zennetia.GeoBase.Util
{
    /// <summary>
    /// Reads a stream that may or may not be gzip-compressed.
    /// </summary>
    internal static class StreamDecoder
    {
        /// <summary>
        /// Returns a stream of the decompressed content when the input starts with the gzip
        /// signature, else a stream of the input as it is. The input is read to its end.
        /// </summary>
        public static Stream GetDeGZippedStream(Stream input, out bool isGZipped)
        {
            var content = new MemoryStream();
            input.CopyTo(content);
            content.Position = 0;
            byte[] bytes = content.GetBuffer();
            isGZipped = content.Length >= 2 && bytes[0] == 0x1f && bytes[1] == 0x8b;
            return isGZipped ? (Stream)new GZipStream(content, CompressionMode.Decompress) : content;
        }
    }
}
