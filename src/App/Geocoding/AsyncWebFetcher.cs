using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding
{
    /// <summary>
    /// Runs requests on its own worker threads; a URI already queued or in flight is ignored until
    /// it completes or is dropped.
    /// </summary>
    internal class AsyncWebFetcher : IDisposable
    {
        private readonly object _lock = new object();
        private int _threadCount;
        private int _numThreads;
        private int _maxConcurrency;
        private int _outstandingRequests;
        /// <summary>
        /// Keyed by URI and holds every request from enqueue until completion or final failure;
        /// while a request is here, later enqueues of that URI are ignored.
        /// </summary>
        private Dictionary<string, FetchRequest> _items = new Dictionary<string, FetchRequest>();
        /// <summary>
        /// New requests go to the front and retries to the back, so the newest request is served
        /// first.
        /// </summary>
        private LinkedList<FetchRequest> _todo = new LinkedList<FetchRequest>();
        private const int MaxRetries = 3;
        private GeoStreamConnection _connection;
        bool _sendHEFlag;
        /// <summary>
        /// Manual reset keeps it signalled until a worker finds the list empty, letting every
        /// waiting worker wake for each item.
        /// </summary>
        private readonly ManualResetEvent _havePendingRequests = new ManualResetEvent(false);
        private readonly ManualResetEvent _haveFinishedRequests = new ManualResetEvent(false);
        private bool _disposed;

        public AsyncWebFetcher(GeoStreamConnection connection, int maxConcurrency, bool sendHeaderEncoding) : this(connection, maxConcurrency, 0, sendHeaderEncoding)
        { 
        }

        /// <summary>
        /// Creates a new async web fetcher
        /// </summary>
        /// <param name="connection">The connection used to fetch responses</param>
        /// <param name="maxConcurrency">The number of threads</param>
        /// <param name="outstandingRequests">The queue capacity</param>
        public AsyncWebFetcher(GeoStreamConnection connection, int maxConcurrency, int outstandingRequests, bool sendHeaderEncoding)
        {
            ThreadCount = maxConcurrency;
            _outstandingRequests = outstandingRequests;
            _connection = connection;
            _sendHEFlag = sendHeaderEncoding;
        }

        public int ThreadCount
        {
            get
            {
                return _maxConcurrency;
            }
            set
            {
                // Raising the count starts that many new threads; lowering it only wakes workers
                // so surplus ones see the count is too high and exit.
                int difference = value - _maxConcurrency;
                _maxConcurrency = value;
                if(difference > 0)
                {
                    for(int i = 0; i < difference;i++)
                    {
                        var thread = GBThread.CreateThread(ThreadMethod, Repository.Default, "Async Web Fetcher Thread", ThreadPriority.BelowNormal);
                        thread.Start();
                    }
                }
                else
                {
                    _havePendingRequests.Set();
                }
            }
        }

        public int QueueCapacity
        {
            get
            {
                return _outstandingRequests;
            }
            set
            {
                _outstandingRequests = value;
            }
        }

        /// <summary>
        /// Enqueues a request to be fetched
        /// </summary>
        /// <param name="uri">The uri to fetch</param>
        /// <param name="success">The method to call when the response has arrived</param>
        /// <param name="updateRequestDetails">The method to call prior to sending the request to populate addition request details required</param>
        /// <param name="userToken">A user token which will be passed to the callbacks specified</param>
        /// <param name="contentType">The content type of the request</param>
        public void Enqueue(string uri, RequestOption success, RequestOption updateRequestDetails, object userToken, string contentType)
        {
            Enqueue(uri, success, updateRequestDetails, request => false, userToken, contentType);
        }

        /// <summary>
        /// Enqueues a request to be fetched
        /// </summary>
        /// <param name="uri">The uri to fetch</param>
        /// <param name="success">The method to call when the response has arrived</param>
        /// <param name="updateRequestDetails">The method to call prior to sending the request to populate addition request details required</param>
        /// <param name="changeDetector">The method that decides whether the request details have changed</param>
        /// <param name="userToken">A user token which will be passed to the callbacks specified</param>
        /// <param name="contentType">The content type of the request</param>
        public void Enqueue(string uri, RequestOption success, RequestOption updateRequestDetails, ChangeDetector changeDetector, object userToken, string contentType)
        {
            lock(_lock)
            {
                // Duplicate URIs are dropped without replacing the callbacks or token of the
                // queued request.
                if(_items.ContainsKey(uri))
                    return;
                FetchRequest request = new FetchRequest(uri, success, updateRequestDetails, changeDetector, userToken, contentType);
                _items[uri] = request;
                _todo.AddFirst(request);
                _havePendingRequests.Set();
            }
        }

        /// <summary>
        /// The work method of each thread, this pulls requests from the _todo list and performs
        /// them.
        /// </summary>
        private void ThreadMethod()
        {
            lock (_lock)
            {
                ++_threadCount;
            }
            while (true)
            {
                // Workers stay blocked here until an enqueue, retry, count change or dispose sets
                // the event.
                _havePendingRequests.WaitOne();
                FetchRequest request;
                lock (_lock)
                {
                    // Surplus threads leave one at a time; going from 5 to 2 ends three workers as
                    // they next pass this check.
                    if (_threadCount > _maxConcurrency)
                    {
                        --_threadCount;
                        break;
                    }
                    if (_todo.Count == 0)
                    {
                        // Reset happens under the lock so an enqueue that sets the event cannot be
                        // lost between the check and the reset.
                        _havePendingRequests.Reset();
                        continue;
                    }
                    request = _todo.First.Value;
                    _todo.RemoveFirst();
                }

                try
                {
                     // When the details callback returns true, nothing is fetched on this pass and
                     // the request is completed and removed below.
                     if (request.updateRequestDetails(request))
                     {
                         Log("Request details changed, updating and resending {0}", request.TargetUrl);
                     }
                     else
                     {

                         Log("Requesting {0}", request.TargetUrl);
                         var webResponse = _connection.GetRawResponse(request.TargetUrl, _sendHEFlag);
                         Log("Got {0}", request.TargetUrl);
                         lock (_lock)
                         {
                             // The success callback runs under the shared lock, so it blocks
                             // enqueues and other workers while it runs.
                             request.success(webResponse);
                         }
                     }
                }
                catch (WebException webException)
                {
                    lock (_lock)
                    {
                        Log("Error requesting {0} - {1}", request.TargetUrl, webException.Message);
                        var response = (HttpWebResponse)webException.Response;
                        // A null response means no HTTP reply came back, which is treated like a
                        // retryable status.
                        if (response == null || StatusCodeHelper.GetCategory(response.StatusCode) == StatusCategory.Retryable)
                        {
                            RetryOrDiscard(request);
                        }
                        else if (response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            _items.Remove(request.TargetUrl);
                            request.badRequest(this, request);
                        }
                        else
                        {
                            _items.Remove(request.TargetUrl);
                        }
                        // Skips completion; a retried request stays in the dictionary and its
                        // URI is still treated as in flight.
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    Log("{0}", ex.ToString());
                }

                try
                {
                    // Removed before the completion callback, so the callback may enqueue the same
                    // URI again.
                    lock (_lock)
                        _items.Remove(request.TargetUrl);
                    request.completed(this, request);
                }
                catch (Exception ex)
                {
                    Log("{0}", ex.ToString());
                }
            }
        }
        /// <summary>
        /// Called only with the lock held; after MaxRetries retries, four attempts in total, the
        /// request is dropped.
        /// </summary>
        private void RetryOrDiscard(FetchRequest request)
        {
            if(request.RetryCount < MaxRetries)
            {
                request.RetryCount++;
                Log("Retrying {0} in {1}ms - retry {2} of {3}", request.TargetUrl, request.OnErrorRetryTimeInMilliseconds,
                     request.RetryCount, MaxRetries);
                // A timer waits before re-adding the request at the back, so the worker thread is
                // not held for the delay.
                System.Timers.Timer timer = new System.Timers.Timer(request.OnErrorRetryTimeInMilliseconds);
                timer.Elapsed += delegate
                                     {
                                         lock(_lock)
                                         {
                                             _todo.AddLast(request);
                                             timer.Stop();
                                             _havePendingRequests.Set();
                                         }
                                     };
                timer.Start();
            }
            else
            {
                Log("Giving up on request {0}", request.TargetUrl);
                _items.Remove(request.TargetUrl);
            }
            
        }

        private void Log(string message, params object[] args)
        {
        }

        public void Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose2(bool disposing)
        {
            {
                if(_disposed)
                    return;
                if(disposing)
                {
                    lock(_lock)
                    {
                        _todo.Clear();
                        // Zeroing the count makes every worker exit at its next wake-up; a request
                        // already being fetched still finishes.
                        _maxConcurrency = 0;
                        _havePendingRequests.Set();
                    }
                }
                _disposed = true;
            }
        }
    }
}
