using System;
using System.Threading;
using System.Xml.Serialization;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A layer of imagery fetched from an outside server, as configured in layers.config.
    /// </summary>
    public abstract class ExternalLayer : IServerLayer
    {
        private Uri _url;
        private long _fetchCount;
        private long _failedFetchCount;

        protected ExternalLayer()
        {
            Opacity = 100;
            RequestTimeoutSeconds = 30;
            TimeStepUpdateMinutes = 5;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute("Url")]
        public string UrlString { get; set; }

        [XmlIgnore]
        public Uri Url
        {
            get { return _url; }
        }

        public abstract string Type { get; }

        /// <summary>
        /// Minutes a fetched tile stays in the server caches; zero never expires.
        /// </summary>
        [XmlAttribute]
        public int ExpiryMinutes { get; set; }

        /// <summary>
        /// Minutes clients may cache the tiles; zero sets no limit.
        /// </summary>
        [XmlAttribute]
        public int ClientExpiryMinutes { get; set; }

        [XmlAttribute]
        public bool EnableRetina { get; set; }

        [XmlAttribute]
        public string SubstituteLayerNameForLowZooms { get; set; }

        [XmlIgnore]
        public ExternalLayer SubstituteLayerForLowZooms { get; set; }

        /// <summary>
        /// Zooms up to and including this one are served from SubstituteLayerForLowZooms.
        /// </summary>
        [XmlAttribute]
        public int MaximumSubstituteZoom { get; set; }

        [XmlAttribute]
        public AuthType AuthType { get; set; }

        /// <summary>
        /// Imagery cache address that hands out the token sent as a cookie.
        /// </summary>
        [XmlAttribute]
        public string AuthUrl { get; set; }

        [XmlAttribute]
        public string Username { get; set; }

        [XmlAttribute]
        public string Password { get; set; }

        [XmlAttribute]
        public string UserAgent { get; set; }

        [XmlAttribute("RequestTimeout")]
        public int RequestTimeoutSeconds { get; set; }

        [XmlIgnore]
        public TimeSpan RequestTimeout
        {
            get { return TimeSpan.FromSeconds(RequestTimeoutSeconds); }
        }

        /// <summary>
        /// Error texts that only mean "no data here": the part is left blank instead of failing the
        /// fetch.
        /// </summary>
        [XmlElement("TilePortionAllowedError")]
        public string[] TilePortionAllowedErrorStringList { get; set; }

        /// <summary>
        /// Percent, 100 = opaque.
        /// </summary>
        [XmlAttribute]
        public int Opacity { get; set; }

        [XmlAttribute]
        public string ProductCode { get; set; }

        [XmlAttribute]
        public string AccessKey { get; set; }

        [XmlAttribute]
        public string SecretKey { get; set; }

        [XmlAttribute]
        public string TimeStepUrl { get; set; }

        [XmlAttribute]
        public int TimeStepUpdateMinutes { get; set; }

        [XmlAttribute]
        public int MinutesInFuture { get; set; }

        internal virtual int MaxConnectionsPerTask
        {
            // The default per-host connection limit of .NET.
            get { return 2; }
        }

        internal long FetchCount
        {
            get { return Interlocked.Read(ref _fetchCount); }
        }

        internal long FailedFetchCount
        {
            get { return Interlocked.Read(ref _failedFetchCount); }
        }

        /// <summary>
        /// Checks the settings read from the configuration and parses the URL.
        /// </summary>
        public void Initialize()
        {
            if (string.IsNullOrEmpty(Name))
                throw new ArgumentException("Layer of type " + Type + " has no Name");
            if (!Uri.TryCreate(UrlString, UriKind.Absolute, out _url))
                throw new ArgumentException("Layer: " + Name + " Url is not a valid absolute URL: " + UrlString);
            if (Opacity < 0 || Opacity > 100)
                throw new ArgumentException("Layer: " + Name + " Opacity must be between 0 and 100");
            if (AuthType == AuthType.Baron && (string.IsNullOrEmpty(ProductCode) || string.IsNullOrEmpty(AccessKey) ||
                string.IsNullOrEmpty(SecretKey) || string.IsNullOrEmpty(TimeStepUrl)))
                throw new ArgumentException("Layer: " + Name + " Baron layers need ProductCode, AccessKey, SecretKey and TimeStepUrl");
            InitializeExtended();
        }

        protected virtual void InitializeExtended()
        {
        }

        internal void LayerFetched(bool success)
        {
            Interlocked.Increment(ref _fetchCount);
            if (!success)
                Interlocked.Increment(ref _failedFetchCount);
        }
    }
}
