using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using Zennetia.GeoBase;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Nii.JSON;

namespace App.Geocoding
{
    class SpriteSheetLoader
    {
        static readonly Regex ResourceNameRegex = new Regex(@"(?<resourceName>.+)\.[0-9]+$");
        static readonly object SizeCacheLock = new object();
        static Dictionary<string, Size> SizeCache = new Dictionary<string, Size>();

        private static readonly string[] RequiredExtensions =
        {
            ".png", ".json"
        };

        /// <summary>
        /// Creates and caches a sprite sheet for given colours, or if there is only one colour in the array it will return the bitmap
        /// and not a sprite sheet
        /// </summary>
        public static Bitmap GetSpriteSheetImage(string[] resources, string colour)
        {
            if (new Set<string>(resources).Count == 1)
            {
                var path = GetResourcePath(resources[0], colour);
                return new Bitmap(path + ".png");
            }

            return BuildSpriteSheet(resources, colour).Image;
        }

        /// <summary>
        /// Gets the JSON for a given colour sprite sheet
        /// </summary>
        public static JSONObject GetSpriteSheetJson(string[] resources, string colour)
        {
            if (new Set<string>(resources).Count == 1)
            {
                var path = GetResourcePath(resources[0], colour);
                return new JSONObject(File.ReadAllText(path + ".json"));
            }

            return BuildSpriteSheet(resources, colour).Json;
        }

        /// <summary>
        /// Computes the packed texture sprite sheet from the given bitmaps
        /// </summary>
        private static SpriteSheet BuildSpriteSheet(string[] resources, string colour)
        {
            var resourcePaths = GetResourcePaths(resources, colour);
            var pairs = new List<KeyValuePair<string, Size>>();

            // Get width/height and store in pairs
            foreach (var resource in resourcePaths)
            {
                var size = GetSize(resource);
                pairs.Add(new KeyValuePair<string, Size>(resource, size));
            }

            return new SpriteSheet(pairs);
        }

        /// <summary>
        /// Retrieves the underlying resource paths for a given received resource/colour combination
        /// </summary>
        private static List<string> GetResourcePaths(string[] resources, string colour)
        {
            var set = new Set<string>();
            var list = new List<string>();

            foreach (var name in resources)
            {
                if (!set.Contains(name))
                {
                    set.Add(name);
                    list.Add(GetResourcePath(name, colour));
                }
            }

            return list;
        }

        /// <summary>
        /// Converts a received resource (tether-170-25.0) and color into an underlying resource path
        /// </summary>
        private static string GetResourcePath(string resource, string colour)
        {
            var match = ResourceNameRegex.Match(resource);

            if (!match.Success)
            {
                throw new SpriteException(string.Format("Could not extract name and version from sprite {0}", resource),
                                          System.Net.HttpStatusCode.BadRequest);
            }

            var resourceName = match.Groups["resourceName"].ToString();
            var relativeResourcePath = Path.Combine(resourceName.Replace('_', '\\'), colour);
            var fullResourcePathBase = Path.Combine(VectorStyleRegistry.SpriteDirectory, relativeResourcePath);
            var spriteRoot = Path.GetFullPath(VectorStyleRegistry.SpriteDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            if (!Path.GetFullPath(fullResourcePathBase).StartsWith(spriteRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new SpriteException(string.Format("Invalid sprite resource {0}", resource),
                                          System.Net.HttpStatusCode.BadRequest);
            }

            foreach (var postfix in RequiredExtensions)
            {
                if (!File.Exists(fullResourcePathBase + postfix))
                {
                    throw new SpriteException(string.Format("Resource {0}{1} could not be found", relativeResourcePath, postfix),
                                              System.Net.HttpStatusCode.NotFound);
                }
            }

            return fullResourcePathBase;
        }

        /// <summary>
        /// Attains the height/width from a given path by caching the result and then returning it
        /// </summary>
        private static Size GetSize(string path)
        {
            lock (SizeCacheLock)
            {
                if (SizeCache.ContainsKey(path))
                {
                    return SizeCache[path];
                }
            }

            var dimensions = ReadPngSize(path);

            lock (SizeCacheLock)
            {
                SizeCache[path] = dimensions;
            }

            return dimensions;
        }

        /// <summary>
        /// Attains the dimensions of a PNG image
        /// </summary>
        private static Size ReadPngSize(string path)
        {
            using (var stream = File.OpenRead(path + ".png"))
            using (var image = Image.FromStream(stream, false, false))
            {
                return new Size(image.Width, image.Height);
            }
        }
    }
}
