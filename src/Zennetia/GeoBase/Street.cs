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
