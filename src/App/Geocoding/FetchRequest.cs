using System;
using System.Net;

namespace App.Geocoding
{
    /// <summary>
    /// Fills in a fetch request's details before it is sent, or receives it once its response has
    /// arrived.
    /// </summary>
    internal delegate void RequestOption(FetchRequest request);

    /// <summary>
    /// Tells whether a fetch request's details have changed since they were last filled in.
    /// </summary>
    internal delegate bool ChangeDetector(FetchRequest request);

    /// <summary>
    /// One URI an AsyncWebFetcher fetches, with its callbacks, its response and its retries.
    /// </summary>
    internal class FetchRequest
    {
        private const int FirstRetryDelayMilliseconds = 500;

        private readonly RequestOption onSuccess;
        private readonly RequestOption onUpdateDetails;
        private readonly ChangeDetector changeDetector;
        private bool detailsChanged;

        public FetchRequest(string targetUrl, RequestOption success, RequestOption updateRequestDetails, ChangeDetector changeDetector,
            object userToken, string contentType)
        {
            TargetUrl = targetUrl;
            onSuccess = success;
            onUpdateDetails = updateRequestDetails;
            this.changeDetector = changeDetector;
            UserToken = userToken;
            ContentType = contentType;
        }

        public string TargetUrl { get; private set; }

        public object UserToken { get; private set; }

        public string ContentType { get; private set; }

        /// <summary>The response, once it has arrived.</summary>
        public WebResponse Response { get; private set; }

        /// <summary>Whether the server refused the request as malformed.</summary>
        public bool IsBadRequest { get; private set; }

        public int RetryCount { get; set; }

        /// <summary>The wait before the next retry, doubling with each retry: 1, 2, then 4 seconds.</summary>
        public double OnErrorRetryTimeInMilliseconds
        {
            get { return FirstRetryDelayMilliseconds << Math.Min(RetryCount, 16); }
        }

        /// <summary>
        /// Fills in the details, then reports whether they changed; a changed request is not
        /// fetched but sent again when it completes.
        /// </summary>
        internal bool updateRequestDetails(FetchRequest request)
        {
            if (onUpdateDetails != null)
                onUpdateDetails(request);
            detailsChanged = changeDetector != null && changeDetector(request);
            return detailsChanged;
        }

        internal void success(WebResponse response)
        {
            Response = response;
            if (onSuccess != null)
                onSuccess(this);
        }

        internal void badRequest(AsyncWebFetcher fetcher, FetchRequest request)
        {
            request.IsBadRequest = true;
        }

        /// <summary>
        /// Closes the response; a request whose details changed is queued again.
        /// </summary>
        internal void completed(AsyncWebFetcher fetcher, FetchRequest request)
        {
            if (request.Response != null)
                request.Response.Close();
            if (request.detailsChanged)
                fetcher.Enqueue(TargetUrl, onSuccess, onUpdateDetails, changeDetector, UserToken, ContentType);
        }
    }
}
