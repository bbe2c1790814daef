/*
 * Maps between response formats and their media-type strings in both directions, holds the known
 * protocol versions, and decides whether a server's version is supported. The HTTP client uses it
 * to set Accept headers, to read response Content-Types and to validate the X-API-Version header.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase;

namespace App.Geocoding
{
    static class ApiVersionChecker
    {
        internal static readonly Version ProtocolVersion1 = new Version(1, 0, 0);

        internal static readonly Version ProtocolVersion2 = new Version(2, 0, 0);
        internal static readonly Version ProtocolVersion3 = new Version(3, 0, 0);
        internal static readonly Version ProtocolVersion31 = new Version(3, 1, 0);
        internal static readonly Version ProtocolVersion4 = new Version(4, 0, 0);

        /// <summary>
        /// Lookups use the indexer, so a format with no entry here throws KeyNotFoundException
        /// rather than returning null.
        /// </summary>
        private static readonly Dictionary<ResponseFormat, String> MediaTypeNames = new Dictionary<ResponseFormat, string>
        {
            { ResponseFormat.Xml2, "application/xml" },
            { ResponseFormat.Json, "application/json" },
            { ResponseFormat.Binary, "application/octet-stream" }
        };

        /// <summary>
        /// Keys must match the Content-Type exactly and case-sensitively; any other string makes
        /// ParseMediaType throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<String, ResponseFormat> MediaTypeFormats = new Dictionary<string, ResponseFormat>
        {
            { "application/xml", ResponseFormat.Xml2 },
            { "application/json", ResponseFormat.Json },
            { "application/octet-stream", ResponseFormat.Binary }
        };

        private static readonly Set<int> SupportedMajorVersions = new Set<int> { 1, 2, 3, 4 };

        public static string GetMediaTypeName(ResponseFormat format)
        {
            return MediaTypeNames[format];
        }

        internal static ResponseFormat ParseMediaType(string mediaType)
        {
            return MediaTypeFormats[mediaType];
        }

        public static bool IsSupportedVersion(Version version)
        {
            // Only the major component is compared, so 3.7.2 is accepted because 3 is in the set,
            // while 5.0.0 is rejected.
            return SupportedMajorVersions.Contains(version.Major);
        }
    }
}
