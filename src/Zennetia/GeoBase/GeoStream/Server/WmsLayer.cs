using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Stores a custom WMS layer configuration. The URL holds the GetMap query, including its SRS
    /// (or CRS); width, height and BBOX are added per request.
    /// </summary>
    [XmlRoot("WMSLayer")]
    [JSONSerializable]
    public class WmsLayer : ExternalLayer
    {
        private static readonly Regex SrsPattern = new Regex(@"[?&](?:SRS|CRS)=EPSG(?::|%3A)(?<code>[0-9]+)", RegexOptions.IgnoreCase);
        private SRS _srs;

        public WmsLayer()
        {
            MaxTileSize = 1024;
        }

        [XmlAttribute]
        public override string Type { get { return "WMS"; } }

        /// <summary>
        /// Largest width or height in pixels of one request to the server.
        /// </summary>
        [XmlAttribute]
        public int MaxTileSize { get; set; }

        [XmlIgnore]
        public SRS SRS
        {
            get { return _srs; }
        }

        protected override void InitializeExtended()
        {
            if (MaxTileSize <= 0)
                throw new ArgumentException("Layer: " + Name + " MaxTileSize must be greater than zero");
            _srs = ParseSrs(Url.OriginalString);
        }

        /// <summary>
        /// Unknown when the URL names no SRS or one not supported.
        /// </summary>
        internal static SRS ParseSrs(string url)
        {
            var match = SrsPattern.Match(url);
            if (!match.Success)
                return SRS.Unknown;
            switch (match.Groups["code"].Value)
            {
                case "4326": return SRS.EPSG4326;
                case "3857": return SRS.EPSG3857;
                case "3395": return SRS.EPSG3395;
                default: return SRS.Unknown;
            }
        }
    }
}
