/*
 * Holds a gzip-compressed vector tile in memory and writes it to an HTTP response as a
 * gzip-encoded Mapbox vector tile. A tile comes either from an existing compressed stream, which
 * is copied and then validated by decompressing it through native code, or from LoadTile, which
 * renders raw bytes natively and compresses them. Every constructor leaves ImageStream positioned
 * at 0.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Web;
using App.Geocoding;
using Zennetia.GeoBase.GeoStream.Server;
namespace Zennetia.GeoBase.GeoStream.Server
{
    public class VectorImage : ITileImage, IDisposable
    {
        MemoryStream imageStream;

        /// <summary>
        /// Expects data that is already gzip-compressed. The data is copied from the start when the
        /// source can seek, then checked by Close.
        /// </summary>
        public VectorImage(Stream data)
        {
            ImageStream = new MemoryStream();

            CopyStream(data, ImageStream);

            Close(ImageStream);
        }

        VectorImage(byte[] data)
        {
            ImageStream = new MemoryStream();

            // leaveOpen is true so ImageStream survives disposal of the gzip stream, and that
            // disposal writes the final compressed block before the rewind.
            using (GZipStream gzipStream = new GZipStream(ImageStream, CompressionMode.Compress, true))
            {
                gzipStream.Write(data, 0, data.Length);
            }

            ImageStream.Position = 0;
        }

        public VectorImage()
        {
            ImageStream = new MemoryStream();
        }

        public MemoryStream ImageStream
        {
            get
            {
                return imageStream;
            }
            set
            {
                imageStream = value;
            }
        }

        /// <summary>
        /// Decompresses the whole stream into a scratch buffer for native validation, passing only
        /// the used length because GetBuffer can include extra capacity, then rewinds for later
        /// reads.
        /// </summary>
        void Close(MemoryStream ms)
        {
            ms.Position = 0;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (GZipStream gzipStream = new GZipStream(ms, CompressionMode.Decompress, true))
                {
                    CopyStream(gzipStream, memoryStream);

                    GeoBaseNative.ValidateVectorImageData(memoryStream.GetBuffer(), (int)memoryStream.Length);
                }
            }
            ms.Position = 0;
        }

        public void Dispose()
        {
            ImageStream.Dispose();
        }

        /// <summary>
        /// Returns a new empty tile on each access; writing it sends no body bytes.
        /// </summary>
        public static ITileImage OutOfBoundsTile
        {
            get
            {
                return new VectorImage();
            }
        }

        public void WriteToResponse(HttpResponse response)
        {
            int num;

            WriteToResponse(response, out num);
        }

        public void WriteToResponse(HttpResponse response, out int imageSizeBytes)
        {
            // GetBuffer may be larger than the data, so only Length bytes are written.
            byte[] buffer = ImageStream.GetBuffer();

            imageSizeBytes = (int)ImageStream.Length;

            response.AppendHeader("Content-Encoding", "gzip");

            response.ContentType = "application/vnd.mapbox-vector-tile";

            response.OutputStream.Write(buffer, 0, imageSizeBytes);
        }

        static void CopyStream(Stream src, Stream dest)
        {
            byte[] array = new byte[4096];

            if (src.CanSeek)
            {
                src.Position = 0;
            }

            int num;
            while ((num = src.Read(array, 0, array.Length)) > 0)
            {
                dest.Write(array, 0, num);
            }
        }

        internal static VectorImage LoadTile(RenderContext2 context, MapQuery query, TileSettings settings)
        {
            // The native call renders into the context and returns a byte count, which sizes the
            // array that the next call fills.
            int length = GeoBaseNative.GenerateVectorMap(context.Handle, ref query, settings.GetHandle());

            byte[] array = new byte[length];

            GeoBaseNative.ExtractVectorImageBytes(context.Handle, array);

            return new VectorImage(array);
        }
    }
}
