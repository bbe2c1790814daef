/*
 * Stores map tiles as files under DataSetRegistry.TileCachePath, one file per key, and reads them
 * back subject to an expiry time. Each file holds the encoded image bytes, then a UTF-8 JSON
 * metadata block carrying the expiry, then a four-byte length of that block, so readers find the
 * metadata by working backwards from the end. Put builds that layout in memory and writes it with
 * retry and logging. TryGet and Contains read the trailer and compare the expiry with the current
 * UTC time, and TryGet passes the image bytes to a caller-supplied creation function. Tag members
 * do nothing, and the creation-date overloads throw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Web;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Serialization;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    internal class DiskTileCache : ITileCache<ITileImage>
    {
        /// <summary>
        /// Size of the trailing metadata-length field; it matches the four bytes that
        /// BitConverter.GetBytes(int) writes on Put and that are read back on every lookup.
        /// </summary>
        private const int TileHeaderLengthSize = sizeof(Int32);
        /// <summary>
        /// Applied only to RasterImage tiles on Put; StreamingParameters can replace it.
        /// </summary>
        private IImageFormatter imageFormatter = new PngImageFormatter();
        public DiskTileCache()
        {
        }

        #region ITileCache<ITileImage> Members

        /// <summary>
        /// The parent directory is created on demand before writing, so nested keys need no
        /// prepared folders.
        /// </summary>
        public void Put(string key, DateTime expiry, ITileImage tile)
        {
            string path = GetFilePath(key);

            // The directory is everything before the last '/', so the combined path is expected to
            // contain that separator.
            var lastIndex = path.LastIndexOf("/");
            var subDirPath = path.Substring(0, lastIndex);
            if (!Directory.Exists(subDirPath))
                Directory.CreateDirectory(subDirPath);

            PutStreamToFile(path, WriteTileToCacheFileFormat(tile, expiry));
        }

        /// <summary>
        /// Tags are discarded, and the entry is stored exactly as the three-argument Put stores it.
        /// </summary>
        public void Put(string key, DateTime expiry, ITileImage tile, Dictionary<string, string> tags)
        {
            Put(key, expiry, tile);
        }

        /// <summary>
        /// Returns false with a null tile both when no stream could be opened and when the entry
        /// has expired; only unexpired entries reach the creation function.
        /// </summary>
        private bool TryGetTileFromStream(string key,
            TileCreationFunc<ITileImage> par,
            out ITileImage output)
        {
            string path = GetFilePath(key);

            using (Stream stream = GetStreamFromFile(path))
            {
                if (stream != null)
                {
                    // Reading the trailer also deserializes the metadata, which is how the expired
                    // flag is computed.
                    CacheEntryInfo metaData = ReadHeaderLengthFromCacheFile(stream);

                    if (!metaData.Expired)
                    {
                        output = ReadTile(stream, metaData.StartIndex, par);
                        return true;
                    }
                }
            }

            output = null;
            return false;
        }


        public bool TryGet(string key, out ITileImage tile)
        {
            throw new NotImplementedException("This overload of TryGet not implemented. Use TryGet with tile creation function instead.");
        }

        public bool TryGet(string key, out ITileImage tile, out bool hasTags)
        {
            throw new NotImplementedException("This overload of TryGet not implemented. Use TryGet with tile creation function instead.");
        }

        public bool TryGet(string key, TileCreationFunc<ITileImage> tileCreationFunc, out ITileImage tile, out bool hasTags)
        {
            // Tags are never stored here, so hasTags is always false.
            hasTags = false;
            return TryGetTileFromStream(key, tileCreationFunc, out tile);
        }

        /// <summary>
        /// Runs the same trailer and expiry check as TryGet, but never reads or builds the image.
        /// </summary>
        public bool Contains(string key)
        {
            string path = GetFilePath(key);

            using (Stream stream = GetStreamFromFile(path))
            {
                if (stream != null)
                {
                    CacheEntryInfo metaData = ReadHeaderLengthFromCacheFile(stream);

                    return !metaData.Expired;
                }

                return false;
            }
        }

        public string GetTag(string key, string tagName) { return null; }

        public void DeleteTag(string key, string tagName) { }

        /// <summary>
        /// Returns the full paths of all files in the directory that contains the key's path,
        /// including the key's own file if it exists.
        /// </summary>
        public List<string> ListObjects(string key)
        {
            return new List<String>(Directory.GetFiles(Path.GetDirectoryName(GetFilePath(key))));
        }

        /// <summary>
        /// Position of the metadata block within a cache file: Length is its byte count, and
        /// StartIndex is where it begins, which also equals the image's length.
        /// </summary>
        private class CacheEntryInfo
        {
            public int Length { get; set; }
            public int StartIndex { get; set; }
            public bool Expired { get; set; }
        }

        private CacheEntryInfo ReadHeaderLengthFromCacheFile(Stream stream)
        {
            int length = ReadHeaderLengthFromEndOfCacheFile(stream);
            int startIndex = ReadHeaderStartIndex(stream, length);

            // An entry whose expiry equals the current UTC instant already counts as expired.
            return new CacheEntryInfo
                       {
                           Length = length,
                           StartIndex = startIndex,
                           Expired = (ReadMetaDataFromCacheFile(stream, startIndex, length).Expiry <= DateTime.UtcNow)
                       };
        }

        #endregion

        #region Not Supported

        public void PutWithCreationDate(string key, DateTime creationDate, ITileImage tile)
        {
            throw new NotImplementedException("PutWithCreationDate not implemented. Use Put instead.");
        }

        public bool TryGet(string key, DateTime minCreationDate, out ITileImage tile, out DateTime creationDate)
        {
            throw new NotImplementedException("TryGet not implemented. Use TryGet without creation date parameters instead.");
        }

        public bool TryGet(string key, DateTime minCreationDate, out ITileImage tile, out DateTime creationDate, out bool wasExpired)
        {
            throw new NotImplementedException("TryGet not implemented. Use TryGet without creation date parameters instead.");
        }

        public bool TryGet(string key, DateTime minCreationDate, bool acceptExpired, out ITileImage tile, out DateTime creationDate, out bool wasExpired)
        {
            throw new NotImplementedException("TryGet not implemented. Use TryGet without creation date parameters instead.");
        }

        #endregion

        /// <summary>
        /// Write-only. A null dictionary changes nothing, and the formatter is replaced only when
        /// the value under the ImageFormatter key implements IImageFormatter; otherwise the current
        /// formatter stays.
        /// </summary>
        public Dictionary<string, object> StreamingParameters
        {
            set
            {
                if (value != null)
                {
                    object imageFormatterAsObj = null;
                    value.TryGetValue("ImageFormatter", out imageFormatterAsObj);
                    if (imageFormatterAsObj is IImageFormatter)
                        imageFormatter = (IImageFormatter)imageFormatterAsObj;
                }
            }
        }

        private void PutStreamToFile(string path, Stream input)
        {
            ILogger logger = GeoStreamSettings.GeoStreamLog;
            // The first callback logs a warning for a failed attempt, and the second logs the
            // final exception together with the attempt count.
            ActionJobs.PerformActionWithRetry(() => StreamUtil.WriteFile(path, input),
                ioException => logger.Warn("Failed to cache tile {0}, retrying...", path),
                (ioException, count) => logger.LogException(ioException, "Failed to cache tile {0} after {1} attempts", path, count));
        }

        private Stream GetStreamFromFile(string path)
        {
            ILogger logger = GeoStreamSettings.GeoStreamLog;
            return ActionJobs.PerformActionWithRetry(() => StreamUtil.ReadFile(path),
                ioException => logger.Warn("Failed to cache tile {0}, retrying...", path),
                (ioException, count) => logger.LogException(ioException, "Failed to load cached tile {0} from disk cache after {1} attempts", path, count));
        }

        /// <summary>
        /// Layout produced: image bytes, then metadata bytes, then the metadata length as an Int32
        /// in the machine's byte order.
        /// </summary>
        private Stream WriteTileToCacheFileFormat(ITileImage tile, DateTime expiry)
        {
            TileMetaData metaData = new TileMetaData { Expiry = expiry };

            string metaDataString = JSONFormatter.Serialize(metaData);
            byte[] metaDataBytes = Encoding.UTF8.GetBytes(metaDataString);

            byte[] metaDataLengthBytes = BitConverter.GetBytes(metaDataBytes.Length);

            MemoryStream stream = new MemoryStream();

            // Locking the tile keeps other threads that lock the same tile object from using it
            // while its image is encoded.
            lock (tile)
            {
                // A tile of any other type adds no image bytes, which leaves a file holding only
                // the metadata and its length.
                if (tile is RasterImage)
                    imageFormatter.SaveIntoStream(((RasterImage)tile).Image, stream);
                else if (tile is VectorImage)
                    ((VectorImage)tile).ImageStream.WriteTo(stream);
            }

            stream.Write(metaDataBytes, 0, metaDataBytes.Length);
            stream.Write(metaDataLengthBytes, 0, metaDataLengthBytes.Length);
            return stream;
        }

        /// <summary>
        /// Example: for a 1000-byte file, the metadata length is read from bytes 996 to 999.
        /// </summary>
        private int ReadHeaderLengthFromEndOfCacheFile(Stream stream)
        {
            return
                BitConverter.ToInt32(StreamUtil.ReadInPosition(stream, (int)stream.Length - TileHeaderLengthSize, TileHeaderLengthSize),
                                     0);
        }

        /// <summary>
        /// Continuing the example, a 40-byte metadata block gives 1000 - 4 - 40 = 956, so the image
        /// occupies bytes 0 to 955.
        /// </summary>
        private int ReadHeaderStartIndex(Stream stream, int metaDataLength)
        {
            return (int)stream.Length - TileHeaderLengthSize - metaDataLength;
        }

        private TileMetaData ReadMetaDataFromCacheFile(Stream stream, int startIndex, int length)
        {
            string metaDataString = Encoding.ASCII.GetString(StreamUtil.ReadInPosition(stream, startIndex, length));
            return JSONFormatter.Deserialize<TileMetaData>(metaDataString);
        }

        private ITileImage ReadTile(Stream stream,
            int startIndex,
            TileCreationFunc<ITileImage> par)
        {
            // The image sub-stream is disposed as soon as the creation function returns, so that
            // function must finish reading it before it returns.
            using (Stream imageStream = StreamUtil.ReadStreamInPosition(stream, 0, startIndex))
            {
                return par(imageStream);
            }
        }

        /// <summary>
        /// The key is combined as a relative path, so keys containing separators map to
        /// subdirectories of the cache root.
        /// </summary>
        private string GetFilePath(string key)
        {
            return Path.Combine(DataSetRegistry.TileCachePath, key);
        }


    }
}
