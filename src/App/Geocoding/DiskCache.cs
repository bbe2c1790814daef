using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App.Geocoding
{
    /// <summary>
    /// Tile images as PNG files in a folder, at most maxBytes of them; the oldest go first. A
    /// file's last write time is the time its image expires.
    /// </summary>
    internal class DiskCache : ITileCacheProvider
    {
        private readonly long maxBytes;
        private readonly string directory;
        private readonly object sync = new object();

        public DiskCache(long maxBytes, string directory)
        {
            this.maxBytes = maxBytes;
            this.directory = directory;
            Directory.CreateDirectory(directory);
        }

        public override void Add(string key, Image image)
        {
            Add(key, image, -1, TimeSpan.FromDays(1000));
        }

        public override void Add(string key, Image image, int numRetrievals, TimeSpan oldestAllowed)
        {
            string path = PathFor(key);
            lock (sync)
            {
                image.Save(path, ImageFormat.Png);
                File.SetLastWriteTimeUtc(path, DateTime.UtcNow + oldestAllowed);
                Trim();
            }
            if (numRetrievals != 0 && _parentCache != null)
                _parentCache.Add(key, image, numRetrievals >= 0 ? numRetrievals - 1 : numRetrievals, oldestAllowed);
        }

        public override Image Get(string key)
        {
            string path = PathFor(key);
            lock (sync)
            {
                if (File.Exists(path))
                {
                    if (File.GetLastWriteTimeUtc(path) >= DateTime.UtcNow)
                        return new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
                    File.Delete(path);
                }
            }
            return _parentCache != null ? _parentCache.Get(key) : null;
        }

        public override void Clear()
        {
            lock (sync)
                foreach (string file in Directory.GetFiles(directory, "*.png"))
                    File.Delete(file);
        }

        private void Trim()
        {
            FileInfo[] files = new DirectoryInfo(directory).GetFiles("*.png");
            long total = 0;
            foreach (FileInfo file in files)
                total += file.Length;
            Array.Sort(files, (a, b) => a.LastWriteTimeUtc.CompareTo(b.LastWriteTimeUtc));
            for (int i = 0; i < files.Length && total > maxBytes; i++)
            {
                total -= files[i].Length;
                files[i].Delete();
            }
        }

        private string PathFor(string key)
        {
            using (MD5 md5 = MD5.Create())
                return Path.Combine(directory, BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(key))).Replace("-", "") + ".png");
        }
    }
}
