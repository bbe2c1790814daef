namespace Zennetia.GeoBase
{
    using System;
    using App.Geocoding;
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A street of the map data: its name, the postcodes on each side, its points and its links.
    /// </summary>
    [JSONSerializable]
    public class Street
    {
        [Serialize]
        public string Name { get; set; }

        /// <summary>The postcode id on the left side (not in the engine's street record).</summary>
        [Serialize]
        public uint LeftZip { get; set; }

        /// <summary>The postcode id on the right side (not in the engine's street record).</summary>
        [Serialize]
        public uint RightZip { get; set; }

        [Serialize]
        public LatLon[] Points { get; set; }

        [Serialize]
        public StreetLink[] Links { get; set; }

        /// <summary>Where the street is in the local map data.</summary>
        internal FeatureInfo FeatureInfo { get; set; }

        /// <summary>The names of the street and of its links.</summary>
        internal string[] Names
        {
            get
            {
                var names = new System.Collections.Generic.List<string>();
                if (!string.IsNullOrEmpty(Name))
                    names.Add(Name);
                foreach (var link in Links ?? new StreetLink[0])
                    foreach (var name in link.Names ?? new string[0])
                        if (!string.IsNullOrEmpty(name) && !names.Contains(name))
                            names.Add(name);
                return names.ToArray();
            }
        }

        /// <summary>
        /// The other streets meeting this one at any of its points, with the point where they meet.
        /// </summary>
        internal CrossStreetData[] GetCrossStreetData()
        {
            var crossing = new System.Collections.Generic.List<CrossStreetData>();
            foreach (var point in Points ?? new LatLon[0])
            {
                foreach (var other in DataQuery.QueryStreets(new[] { point }, StreetType.ALL))
                {
                    if (!other.FeatureInfo.Equals(FeatureInfo))
                        crossing.Add(new CrossStreetData(other, point));
                }
            }
            return crossing.ToArray();
        }

        private static readonly string[] Directions = { "n", "s", "e", "w", "ne", "nw", "se", "sw", "north", "south", "east", "west",
            "northeast", "northwest", "southeast", "southwest" };

        /// <summary>
        /// Splits a street name around its base name (basenameLen characters at basenameLoc): the
        /// words before are the prefix direction and the type before, the words after the type after
        /// and the suffix direction. parsing 0 means the name was not parsed: all of it is the name.
        /// </summary>
        internal static StreetAddressMatch ExtractNameInfo(string street, int basenameLen, int basenameLoc, int parsing)
        {
            var sam = new StreetAddressMatch { prefix = string.Empty, bf_type = string.Empty, af_type = string.Empty, suffix = string.Empty };
            street = (street ?? string.Empty).ToLower();
            if (parsing == 0 || basenameLoc < 0 || basenameLen <= 0 || basenameLoc + basenameLen > street.Length)
            {
                sam.name = street.Trim();
                return sam;
            }
            sam.name = street.Substring(basenameLoc, basenameLen).Trim();
            var before = street.Substring(0, basenameLoc).Trim();
            var after = street.Substring(basenameLoc + basenameLen).Trim();
            int space = before.IndexOf(' ');
            string first = space < 0 ? before : before.Substring(0, space);
            if (Array.IndexOf(Directions, first.TrimEnd('.')) >= 0)
            {
                sam.prefix = GeoCoderIntDesktop.Suffice(first.TrimEnd('.'));
                before = space < 0 ? string.Empty : before.Substring(space + 1).Trim();
            }
            sam.bf_type = before;
            space = after.LastIndexOf(' ');
            string last = space < 0 ? after : after.Substring(space + 1);
            if (Array.IndexOf(Directions, last.TrimEnd('.')) >= 0)
            {
                sam.suffix = GeoCoderIntDesktop.Suffice(last.TrimEnd('.'));
                after = space < 0 ? string.Empty : after.Substring(0, space).Trim();
            }
            sam.af_type = after;
            return sam;
        }

        /// <summary>
        /// Reads a street the engine returned, with its points and its links.
        /// </summary>
        internal static unsafe Street FromNative(GBMarshalHelper.gb_street* native)
        {
            FeatureInfo feature = native->feature;
            var street = new Street { Name = StringUtil.PtrToString(native->name), FeatureInfo = feature };
            GBMarshalHelper.gb_streetpoints* points = NativeMethods.GetStreetPoints(feature);
            try
            {
                street.Points = new LatLon[points == null ? 0 : points->numPoints];
                for (int i = 0; i < street.Points.Length; i++)
                    street.Points[i] = points->points[i];
            }
            finally
            {
                if (points != null)
                    NativeMethods.ReleaseStreetPoints((IntPtr)points);
            }
            street.Links = LinksOf(feature, street.Name);
            return street;
        }

        /// <summary>
        /// The links of the street at feature: one fewer than its link ends.
        /// </summary>
        internal static unsafe StreetLink[] LinksOf(FeatureInfo feature, string name)
        {
            GBMarshalHelper.NativeLineString* ends = NativeMethods.GetLineString(feature);
            try
            {
                var links = new StreetLink[ends == null ? 0 : Math.Max(0, ends->numPoints - 1)];
                for (int i = 0; i < links.Length; i++)
                    links[i] = LocalStreetLink.GetStreetLink(feature, (uint)i, name);
                return links;
            }
            finally
            {
                if (ends != null)
                    NativeMethods.ReleaseLineString((IntPtr)ends);
            }
        }

        /// <summary>
        /// Reads the street at feature from the local map data.
        /// </summary>
        internal static unsafe Street FromFeature(FeatureInfo feature)
        {
            GBMarshalHelper.gb_street* native = NativeMethods.GetStreets(feature);
            if (native == null)
                return null;
            try
            {
                return FromNative(native);
            }
            finally
            {
                NativeMethods.ReleaseStreet((IntPtr)native);
            }
        }
    }
}
