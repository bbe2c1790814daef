/*
 * Base for request wrappers that forward each property overridden here, getter and setter, to an
 * inner request. Values set through a wrapper land on the wrapped request and show through both,
 * and only subclasses can construct one.
 */
using System;
using System.Drawing;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.GeoStream.Server.ExternalMapFetchers;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding
{
    internal class DelegatingImagePartRequest : ImagePartRequest
    {
        /// <summary>
        /// All forwarded state lives on this object; base-class members not overridden here still
        /// use the wrapper's own state.
        /// </summary>
        protected readonly ImagePartRequest inner;

        protected DelegatingImagePartRequest(ImagePartRequest inner)
        {
            this.inner = inner;
        }

        public override ExternalLayer LayerInfo
        {
            get { return inner.LayerInfo; }
            set { inner.LayerInfo = value; }
        }

        public override Repository Repository
        {
            get { return inner.Repository; }
            set { inner.Repository = value; }
        }

        public override Exception Exception
        {
            get { return inner.Exception; }
            set { inner.Exception = value; }
        }

        public override StitchParams StitcherParams
        {
            get { return inner.StitcherParams; }
            set { inner.StitcherParams = value; }
        }

        public override Image ResponseImage
        {
            get { return inner.ResponseImage; }
            set { inner.ResponseImage = value; }
        }

        public override DateTime ExpiresAt
        {
            get { return inner.ExpiresAt; }
            set { inner.ExpiresAt = value; }
        }

        public override ExternalImageryFetcher.FailureHandler FailureHandler
        {
            get { return inner.FailureHandler; }
            set { inner.FailureHandler = value; }
        }

        public override bool IsForcedBlank
        {
            get { return inner.IsForcedBlank; }
            set { inner.IsForcedBlank = value; }
        }

        /// <summary>
        /// Forwarded without a setter, so the wrapper reports the inner request's URL unless a
        /// subclass overrides it.
        /// </summary>
        public override string RequestUrl
        {
            get { return inner.RequestUrl; }
        }
    }
}
