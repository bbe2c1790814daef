using System;
using System.Drawing;
using System.Text;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.GeoStream.Server.ExternalMapFetchers;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding
{
    /// <summary>
    /// One image fetched from an external layer for part of a map, with where it goes in the
    /// stitched image and, after the fetch, its image or error. A subclass overrides either
    /// RequestUrl (the URL before authentication values) or FullRequestUrl (the finished URL).
    /// </summary>
    internal abstract class ImagePartRequest
    {
        public virtual ExternalLayer LayerInfo { get; set; }

        /// <summary>
        /// The repository of the thread that asked for the image, for the fetching thread.
        /// </summary>
        public virtual Repository Repository { get; set; }

        public virtual Exception Exception { get; set; }

        public virtual StitchParams StitcherParams { get; set; }

        public virtual Image ResponseImage { get; set; }

        public virtual DateTime ExpiresAt { get; set; }

        public virtual ExternalImageryFetcher.FailureHandler FailureHandler { get; set; }

        public virtual bool IsForcedBlank { get; set; }

        /// <summary>
        /// Asks an imagery cache in front of the layer to fetch afresh.
        /// </summary>
        public bool IgnoreCache { get; set; }

        public bool IsFallbackImage { get; set; }

        public DateTime EffectiveCacheStartTime { get; set; }

        public virtual string RequestUrl
        {
            get { return FullRequestUrl; }
        }

        public virtual string FullRequestUrl
        {
            get
            {
                var url = new StringBuilder(RequestUrl);
                InjectUrlAuthenticationValues(url);
                return url.ToString();
            }
        }

        public string RequestUri
        {
            get { return FullRequestUrl; }
        }

        /// <summary>
        /// Appends the query parameters of this request that the layer URL does not hold.
        /// </summary>
        protected void AppendLayerParameters(StringBuilder url)
        {
            if (IgnoreCache)
                url.Append(url.ToString().Contains("?") ? "&" : "?").Append("ignorecache=true");
        }

        /// <summary>
        /// Adds the values that authorise the request to the finished URL; a plain request adds
        /// none, since its cookie and credentials travel in the HTTP request.
        /// </summary>
        protected virtual void InjectUrlAuthenticationValues(StringBuilder url)
        {
        }
    }
}
