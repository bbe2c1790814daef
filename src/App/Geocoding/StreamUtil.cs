using System.IO;

namespace App.Geocoding
{
    /// <summary>
    /// Whole-file reads and writes, and reads of part of a stream.
    /// </summary>
    internal static class StreamUtil
    {
        /// <summary>
        /// The file's bytes in memory; null when there is no such file.
        /// </summary>
        public static Stream ReadFile(string path)
        {
            if (!File.Exists(path))
                return null;
            return new MemoryStream(File.ReadAllBytes(path), false);
        }

        /// <summary>
        /// Writes the whole stream, from its start, to the file.
        /// </summary>
        public static void WriteFile(string path, Stream input)
        {
            input.Position = 0;
            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                input.CopyTo(file);
            }
        }

        public static byte[] ReadInPosition(Stream stream, int position, int length)
        {
            var buffer = new byte[length];
            stream.Position = position;
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(buffer, read, length - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        public static Stream ReadStreamInPosition(Stream stream, int position, int length)
        {
            return new MemoryStream(ReadInPosition(stream, position, length), false);
        }
    }
}
