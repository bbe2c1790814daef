using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding
{
    /// <summary>
    /// Mile markers of highways ("I-90 #12.5"). Each repository of a country may hold the text file
    /// ddgc_milemarkers_&lt;CC&gt;.txt, one highway section a line, tab-separated: highway name, region
    /// name, file number, file offset of the street, first and last mile marker of the section.
    /// The point of a marker on a section is worked out by the native engine.
    /// </summary>
    internal static class MileMarkerIndex
    {
        private const int BlockSize = 256;

        internal class MileMarker2
        {
            public string Name;
            public string RegionName;
            public Country Country;
            public LatLon Location;
        }

        public static string FileNameFor(Country country)
        {
            return "ddgc_milemarkers_" + CountryToString.GetRawName(country) + ".txt";
        }

        /// <summary>
        /// Splits "highway #marker" into the highway text, which is returned, and the marker, which
        /// goes into distance. Text without a valid non-negative marker after its last '#' is
        /// returned unchanged and distance keeps its value.
        /// </summary>
        public static string StripHashSign(string text, ref double distance)
        {
            int hash = text.LastIndexOf('#');
            double marker;
            if (hash < 0 || !double.TryParse(text.Substring(hash + 1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out marker) || marker < 0)
            {
                return text;
            }
            distance = marker;
            return text.Substring(0, hash).Trim();
        }

        /// <summary>
        /// The markers at distance on every section whose highway name starts with the typed text,
        /// compared without case, spaces or dashes; at most one marker per highway and region.
        /// </summary>
        public static List<MileMarker2> FindMileMarkers(LocalRepository repo, Country country, string highway, double distance)
        {
            List<MileMarker2> result = new List<MileMarker2>();
            string key = Simplify(highway);
            if (key.Length == 0)
            {
                return result;
            }
            Set<string> seen = new Set<string>();
            string fileName = FileNameFor(country);
            foreach (SimpleRepository simple in repo.GetRepositoriesForCountry(country))
            {
                if (!simple.HasFile(fileName))
                {
                    continue;
                }
                using (StreamReader reader = new StreamReader(simple.OpenFileStream(fileName, BlockSize), Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        MileMarker2 marker = ReadMarker(line, key, distance, country);
                        if (marker != null && !seen.Contains(marker.Name + "\t" + marker.RegionName))
                        {
                            seen.Add(marker.Name + "\t" + marker.RegionName);
                            result.Add(marker);
                        }
                    }
                }
            }
            return result;
        }

        private static MileMarker2 ReadMarker(string line, string key, double distance, Country country)
        {
            string[] fields = line.Split('\t');
            int fileNo, offset;
            double first, last;
            if (fields.Length < 6 || !Simplify(fields[0]).StartsWith(key, StringComparison.Ordinal)
                || !int.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out fileNo)
                || !int.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out offset)
                || !double.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out first)
                || !double.TryParse(fields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out last)
                || distance < Math.Min(first, last) || distance > Math.Max(first, last))
            {
                return null;
            }
            LatLon location = LatLon.Empty;
            NativeGeoBaseMethods.GetPointFromMileMarker(fileNo, offset, first, last, distance, ref location);
            if (!location.IsValid)
            {
                return null;
            }
            return new MileMarker2 { Name = fields[0], RegionName = fields[1], Country = country, Location = location };
        }

        private static string Simplify(string text)
        {
            StringBuilder builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c) && c != '-')
                {
                    builder.Append(char.ToLowerInvariant(c));
                }
            }
            return builder.ToString();
        }
    }
}
