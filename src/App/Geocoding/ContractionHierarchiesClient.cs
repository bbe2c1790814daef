/*
 * Wraps a route-calculation backend behind one client. The string constructor picks a mock backend
 * for "::mock::" URIs and an HTTP backend otherwise, while the other constructors take a Uri or a
 * ready IGeoClient. Each routing call picks a timeout and hands the request to the inner client's
 * Schedule. The request then reads its own response from the returned stream, which is disposed
 * afterwards. Both backends built here are given this object as their Client.
 */
using System;
using Zennetia.GeoBase.Exceptions;

namespace App.Geocoding
{
    internal class ContractionHierarchiesClient
    {
        private IGeoClient innerClient;
        private TimeSpan timeout;

        public ContractionHierarchiesClient(string uri, int maxConnections, TimeSpan timeout)
        {
            Timeout = timeout;
            if (uri.StartsWith("::mock::"))
            {
                // Mock URIs have the form "::mock::<version>::<directory>", and the search starts
                // at 8, the length of "::mock::". For "::mock::1.2::maps" the separator is at 11,
                // the version text is "1.2" and the directory is "maps".
                int separator = uri.IndexOf("::", 8);
                if (separator == -1)
                {
                    throw new InternalRoutingException("Error in contraction hierarchies \"::mock::\" URI format: request version is missing.");
                }
                string versionText = uri.Substring(8, separator - 8);
                try
                {
                    var requestVersion = new Version(versionText);
                    if (!ApiVersionChecker.IsSupportedVersion(requestVersion))
                    {
                        // An unsupported version is thrown here only to reach the catch below, so
                        // it gets the same message as a version text that Version cannot parse.
                        throw new Exception();
                    }
                    innerClient = new MockHierarchyClient
                    {
                        MockDirectory = uri.Substring(separator + 2),
                        Client = this,
                        RequestVersion = requestVersion
                    };
                }
                catch
                {
                    throw new InternalRoutingException(string.Format("Error in contraction hierarchies \"::mock::\" URI format. Invalid request version: {0}", versionText));
                }
            }
            else
            {
                try
                {
                    innerClient = new HttpHierarchyClient { Uri = new Uri(uri), Client = this };
                }
                catch (UriFormatException ex)
                {
                    // A malformed URI surfaces as UriFormatException and is rewrapped as
                    // InternalRoutingException carrying the parser's message.
                    throw new InternalRoutingException(string.Format("Error in contraction hierarchies URI format: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// No timeout of its own (TimeSpan.MaxValue): each request waits its RequestWeight. The
        /// next constructor leaves Timeout at its default of zero.
        /// </summary>
        public ContractionHierarchiesClient(Uri uri)
        {
            // The scheme check is a prefix test, so "https" passes as well as "http".
            if (!uri.Scheme.ToLower().StartsWith("http"))
            {
                throw new InternalRoutingException("Only http URIs are supported for contraction hierarchies clients");
            }
            Timeout = TimeSpan.MaxValue;
            innerClient = new HttpHierarchyClient { Uri = uri, Client = this };
        }

        public ContractionHierarchiesClient(IGeoClient innerClient)
        {
            this.innerClient = innerClient;
        }

        public IGeoClient InnerClient
        {
            get
            {
                return innerClient;
            }
        }

        public virtual string Endpoint
        {
            get
            {
                return innerClient.Label;
            }
        }

        public virtual TimeSpan Timeout
        {
            get
            {
                return timeout;
            }
            private set
            {
                timeout = value;
            }
        }

        public virtual void CalculateRoute(ApiRequest request)
        {
            TimeSpan requestTimeout = Timeout;
            // A negative RequestWeight leaves the MaxValue timeout in place; a weight of 1500
            // gives a 1.5 second timeout.
            if (requestTimeout == TimeSpan.MaxValue && request.RequestWeight >= 0)
            {
                requestTimeout = TimeSpan.FromMilliseconds(request.RequestWeight);
            }
            CalculateRoute(request, requestTimeout, null);
        }

        public virtual void CalculateRoute(ApiRequest request, RouteCallback callback)
        {
            // Unlike the overload above, this passes Timeout unchanged, so a MaxValue timeout is
            // never replaced by RequestWeight here.
            CalculateRoute(request, Timeout, callback);
        }

        private void CalculateRoute(ApiRequest request, TimeSpan requestTimeout, RouteCallback callback)
        {
            // The stream from Schedule is disposed once ReadResponse returns or throws, so the
            // response must be fully read inside this call.
            using (BodyStream stream = innerClient.Schedule(requestTimeout, request, callback))
            {
                request.ReadResponse(stream);
            }
        }

        protected enum AvailabilityState
        {
            Available = 0,
            Unavailable = 1,
        }
    }
}
