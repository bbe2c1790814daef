/*
 * Sends geocoding API requests over HttpWebRequest and returns the reply as a BodyStream. Schedule
 * negotiates a protocol version, which picks an XML body below 4.0 and JSON from 4.0 up, then
 * builds the request and hands it to ExecuteRequest. ExecuteRequest runs the begin/end
 * request-stream and response calls on callback threads. Meanwhile the calling thread waits on a
 * ManualResetEvent in short polls, so a cancel callback or a timeout token can abort the request.
 * The timed Schedule overload supplies that token from a one-shot timer. Responses get their
 * format from Content-Type and their version from the X-API-Version header; error replies with an
 * XML or JSON body are returned rather than thrown.
 */
using Zennetia.GeoBase;
using Zennetia.GeoBase.Concurrency;
using System;
using System.Threading;
using System.Timers;
using System.Net;
using System.IO;
using Zennetia.GeoBase.Exceptions;

namespace App.Geocoding
{
    /// <summary>
    /// An HTTP client connected to a given service.
    /// </summary>
    class HttpHierarchyClient : IGeoClient
    {
        /// <summary>
        /// Base address given to BuildUri; its host and port also form Label.
        /// </summary>
        public Uri Uri { get; set; }
        /// <summary>
        /// Passed to NegotiateVersion and to every BodyStream this client creates.
        /// </summary>
        public ContractionHierarchiesClient Client { get; set; }

        public string Label
        {
            get { return Uri.Host + ":" + Uri.Port; }
        }

        /// <summary>
        /// Runs with the timeout only, with no cancel callback.
        /// </summary>
        public BodyStream Schedule(TimeSpan timeout, ApiRequest message)
        {
            return Schedule(timeout, message, null);
        }

        public BodyStream Schedule(TimeSpan timeout, ApiRequest message, RouteCallback cancel = null)
        {
            // This is a hack, so that every subsequent usage of this cancelled is avoided.
            // It also reduces risk of leaving this function, leaving the timmer running.
            Zennetia.GeoBase.Concurrency.CancellationToken timeoutToken = new Zennetia.GeoBase.Concurrency.CancellationToken();
            try
            {
                using (var timer = new System.Timers.Timer())
                {
                    timer.AutoReset = false;
                    // Timer.Interval accepts at most Int32.MaxValue milliseconds, so a 30-day
                    // timeout (2,592,000,000 ms) is clamped to about 24.8 days.
                    timer.Interval = Math.Min(timeout.TotalMilliseconds, Int32.MaxValue);
                    // Elapsed runs on a thread-pool thread; cancelling the token there is what the
                    // polling loops in ExecuteRequest notice, since this token is passed where a
                    // RouteCallback is expected.
                    timer.Elapsed += (sender, e) => timeoutToken.Cancel();
                    timer.Start();

                    try
                    {
                        return Schedule(message, timeoutToken, cancel);
                    }
                    catch (TimeoutException)
                    {
                        // The TimeoutException thrown by ExecuteRequest has no message, so it is
                        // replaced by one naming the API path and the timeout.
                        throw new TimeoutException(String.Format("Request: {0} timed out after {1}", message.ApiPath, timeout));
                    }
                    finally
                    {
                        // Runs whether the request returned or threw, so the timer is stopped
                        // before it is disposed.
                        timer.Stop();
                    }
                }
            }
            finally
            {
                // Just a Precation... probably not needed.
                ((IDisposable)timeoutToken).Dispose();
            }
        }

        public BodyStream Schedule(ApiRequest message, RouteCallback timeoutToken, RouteCallback cancel)
        {
            // A VersionRequest skips negotiation and is always built for protocol 4.0.
            Version apiVersion = ApiVersionChecker.ProtocolVersion4;
            if (!(message is VersionRequest))
            {
                apiVersion = message.NegotiateVersion(Client);
            }

            Uri requestUri = message.BuildUri(Uri, apiVersion);
            HttpWebRequest request = CreateRequest(message, requestUri, apiVersion);

            // Runs later, only if ExecuteRequest sends a body. For example, a negotiated 3.1.0 is
            // below 4.0.0 and writes XML, while 4.0.0 writes JSON.
            Action<Stream> writeBody = delegate(Stream stream)
            {
                 if (apiVersion < ApiVersionChecker.ProtocolVersion4)
                     message.WriteXml(stream);
                 else
                     message.WriteJson(stream);
            };

            return ExecuteRequest(apiVersion, request, writeBody, timeoutToken, cancel);
        }

        /// <summary>
        /// Has two phases: it first writes the body for any method other than GET, then reads the
        /// response. Each phase waits the same way for its callback, and either one can be cut
        /// short by cancel or timeout.
        /// </summary>
        internal BodyStream ExecuteRequest(Version apiVersion, HttpWebRequest request, Action<Stream> writeBody, RouteCallback timeoutToken, RouteCallback cancel)
        {
            if (request.Method != "GET")
            {
                // As per http://msdn.microsoft.com/en-us/magazine/hh299383.aspx

                // Fairly good example which includes explanation.
                // http://msdn.microsoft.com/en-us/library/vstudio/4cb8ay7t(v=vs.90).aspx

                using (var requestComplete = new ManualResetEvent(false))
                {
                    // Passed as the AsyncState so the callback can reach the request and store any
                    // exception for the waiting thread to rethrow.
                    var requestState = new AsyncRequestState { request = request };

                    request.BeginGetRequestStream((asyncResult) =>
                    {
                        var state = (AsyncRequestState)asyncResult.AsyncState;
                        var stateRequest = state.request;

                        try
                        {
                            using (Stream postStream = stateRequest.EndGetRequestStream(asyncResult))
                            {
                                writeBody(postStream);
                                postStream.Flush();
                            }
                        }
                        catch (WebException webEx)
                        {
                            // Do not hang if you get this on sync let the sync then deal with the exception.
                            if (webEx.Status != WebExceptionStatus.RequestCanceled)
                                state.exception = webEx;
                        }
                        catch (Exception e)
                        {
                            state.exception = e;
                        }
                        finally
                        {
                            try
                            {
                                // Wakes the waiting loop whether the body was written or an
                                // exception was recorded.
                                requestComplete.Set();
                            }
                            catch (ObjectDisposedException)
                            {
                                // The waiting thread has already left after an abort.
                            }
                        }
                    }, requestState);

                    // Checks every 100 ms. Cancel is checked before timeout, so when both are set
                    // a RouteCanceledException is thrown. Leaving through a throw disposes the
                    // event, which is why the callback tolerates ObjectDisposedException.
                    while (!requestComplete.WaitOne(TimeSpan.FromMilliseconds(100)))
                    {
                        if (cancel != null && cancel.IsCancellationRequested)
                        {
                            request.Abort();
                            throw new RouteCanceledException();
                        }

                        if (timeoutToken != null && timeoutToken.IsCancellationRequested)
                        {
                            request.Abort();
                            throw new TimeoutException();
                        }
                    }

                    // Failures from the callback thread are rethrown here, wrapped in
                    // AsyncException.
                    if (requestState.exception != null)
                        throw new AsyncException(requestState.exception);
                }
            }

            // A separate state object is used for the response phase, so its response and
            // exception fields start empty.
            var responseState = new AsyncRequestState { request = request };

            using (var responseComplete = new ManualResetEvent(false))
            {
                request.BeginGetResponse((asyncResult) =>
                {
                    var state = (AsyncRequestState)asyncResult.AsyncState;
                    var stateRequest = state.request;

                    try
                    {
                        state.response = (HttpWebResponse)stateRequest.EndGetResponse(asyncResult);
                    }
                    catch (WebException webEx)
                    {
                        // Do not hang if you get this on sync let the sync then deal with the exception.
                        if (webEx.Status != WebExceptionStatus.RequestCanceled)
                            state.exception = webEx;
                    }
                    catch (Exception e)
                    {
                        state.exception = e;
                    }
                    finally
                    {
                        try
                        {
                            responseComplete.Set();
                        }
                        catch (ObjectDisposedException)
                        {
                            // The waiting thread has already left after an abort.
                        }
                    }
                }, responseState);

                // Polls every 500 ms, so cancel or timeout can take up to half a second to be
                // noticed while waiting for the response.
                while (!responseComplete.WaitOne(TimeSpan.FromMilliseconds(500)))
                {
                    if (cancel != null && cancel.IsCancellationRequested)
                    {
                        request.Abort();
                        throw new RouteCanceledException();
                    }

                    if (timeoutToken != null && timeoutToken.IsCancellationRequested)
                    {
                        request.Abort();
                        throw new TimeoutException();
                    }
                }
            }

            // A WebException that carries a response, such as a 404, goes to HandleErrorResponse,
            // which may turn it into a readable BodyStream. Anything else is wrapped in
            // AsyncException.
            if (responseState.exception != null)
            {
                var webEx = responseState.exception as WebException;

                if (webEx != null && webEx.Response != null)
                {
                    var response = webEx.Response as HttpWebResponse;

                    // The close action lets the returned BodyStream close the error response when
                    // it is done with it.
                    var errorResponse = HandleErrorResponse(response, apiVersion, request.RequestUri, () => response.Close());

                    if (errorResponse != null)
                        return errorResponse;
                }

                throw new AsyncException(webEx);
            }

            var httpResponse = responseState.response;

            // The response Content-Type must exactly match a known media type, and its
            // X-API-Version header is validated by GetApiVersion.
            ResponseFormat format = ApiVersionChecker.ParseMediaType(httpResponse.ContentType);
            Version responseVersion = GetApiVersion(httpResponse);

            Stream postResponseStream = httpResponse.GetResponseStream();

            // The BodyStream takes the response stream and closes the HttpWebResponse through the
            // supplied action.
            var postResponse = new BodyStream(postResponseStream, Client, format, responseVersion, () => httpResponse.Close());

            // This has always been a Guid and here we will keep it that way...
            if (httpResponse.Headers.Get("X-Network-Id") != null)
                postResponse.NetworkId = new Guid(httpResponse.Headers.Get("X-Network-Id"));
            else
                postResponse.NetworkId = null;

            return postResponse;
        }

        /// <summary>
        /// Builds a request with gzip decompression and with keep-alive and pipelining turned off.
        /// The Content-Type follows the same 4.0 split used for the body but is set only for POST
        /// and PUT. Accept is the media type of the format that the message asks for at this
        /// version.
        /// </summary>
        private HttpWebRequest CreateRequest(ApiRequest message, Uri requestUri, Version apiVersion)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUri);

            request.AutomaticDecompression = DecompressionMethods.GZip;
            request.Method = message.HttpMethod;

            // The DOR should set this anyway but...
            request.KeepAlive = false;

            // Send appropriate content type header for any aditional data sent.
            if (request.Method == "POST" || request.Method == "PUT")
            {
                if (apiVersion < ApiVersionChecker.ProtocolVersion4)
                    request.ContentType = "application/xml";
                else
                    request.ContentType = "application/json";
            }

            request.Accept = ApiVersionChecker.GetMediaTypeName(message.GetFormat(apiVersion));
            request.Pipelined = false;

            return request;
        }

        /// <summary>
        /// Returns null for a null or 200 response, so the caller throws instead. An XML or JSON
        /// error body becomes a BodyStream tagged with the request's version, not a header value.
        /// Any other reply is closed and thrown with text such as "Received NotFound Not Found
        /// from" followed by the URI.
        /// </summary>
        private BodyStream HandleErrorResponse(HttpWebResponse response, Version apiVersion, Uri requestUri, params Action[] closeActions)
        {
            // Don't throw while we are handling the response...
            if (response == null || response.StatusCode == HttpStatusCode.OK)
            {
                return null;
            }
            else if (response.ContentType.Equals("application/xml") || response.ContentType.Equals("application/json"))
            {
                Stream postResponseStream = response.GetResponseStream();
                return new BodyStream(postResponseStream, Client, ApiVersionChecker.ParseMediaType(response.ContentType), apiVersion, closeActions);
            }
            else
            {
                var error = string.Format("Received {0} {1} from {2}", response.StatusCode, response.StatusDescription, requestUri);
                response.Close();
                throw new InternalRoutingException(error);
            }
        }

        /// <summary>
        /// A missing or empty header means 2.0. "3.1.0" is returned as is. "5.0.0" parses but fails
        /// the major-version check, and unparsable text such as "abc" raises FormatException; both
        /// end as ContractionHierarchiesProtocolVersionMismatchException carrying the raw header
        /// text.
        /// </summary>
        private Version GetApiVersion(HttpWebResponse response)
        {
            if (response.GetResponseHeader("X-API-Version") != null)
            {
                var str = response.GetResponseHeader("X-API-Version");

                // We will assume empty response is one or two...
                if (str == string.Empty)
                    return ApiVersionChecker.ProtocolVersion2;

                try
                {
                    var version = new Version(str);

                    if (!ApiVersionChecker.IsSupportedVersion(version))
                        throw new ContractionHierarchiesProtocolVersionMismatchException(str);

                    // Expected format 3.1.0 etc.
                    return version;
                }
                catch (FormatException)
                {
                    // Expected format 3.1.0 etc.
                    throw new ContractionHierarchiesProtocolVersionMismatchException(str);
                }
            }
                
            // If we do not get an API Version assume 2.
            return ApiVersionChecker.ProtocolVersion2;
        }

        /// <summary>
        /// Written by a callback thread and read by the waiting thread only after the event has
        /// been set or the request has been aborted.
        /// </summary>
        private class AsyncRequestState
        {
            public HttpWebRequest request;
            public HttpWebResponse response;
            public Exception exception;
        }
    }
}
