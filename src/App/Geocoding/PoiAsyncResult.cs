using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding
{
    /// <summary>
    /// The handle of an asynchronous POI query (DataQuery.BeginQueryPoi). The query runs on a pool
    /// thread with the repository that was current on the thread that started it.
    /// </summary>
    internal class PoiAsyncResult : IAsyncResult
    {
        /// <summary>The most POIs one query returns; a query that reaches it is not complete.</summary>
        internal const int MaxPoiReturn = 10000;

        private readonly AsyncCallback callback;
        private readonly object state;
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private volatile bool aborted;
        private volatile bool completed;
        private bool stopped;
        private Poi[] results;
        private Exception error;

        public PoiAsyncResult(AsyncCallback callback, object state)
        {
            this.callback = callback;
            this.state = state;
        }

        public object AsyncState
        {
            get { return state; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return done; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return completed; }
        }

        internal void DoPoiAsyncSearch(BoundingBox bbox, PoiType[] types, string nameSubstring)
        {
            Repository repository = Repository.CurrentThreadRepository;
            ThreadPool.QueueUserWorkItem(delegate { Search(repository, bbox, types, nameSubstring); });
        }

        private void Search(Repository repository, BoundingBox bbox, PoiType[] types, string nameSubstring)
        {
            try
            {
                using (new WithRepository(repository))
                {
                    if (Repository.UsingGeoStream)
                        results = DataQuery.QueryPoi(bbox, types, nameSubstring);
                    else
                        results = DataQuery.QueryPoiIncremental(bbox, types, nameSubstring, null, delegate(Poi poi)
                        {
                            stopped = aborted;
                            return stopped ? DataQuery.PoiCallbackResult.Stop : DataQuery.PoiCallbackResult.Continue;
                        }, MaxPoiReturn);
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            completed = true;
            done.Set();
            if (callback != null)
                callback(this);
        }

        /// <summary>
        /// Waits for the query and returns its POIs; searchComplete is false when the query was
        /// aborted or stopped at MaxPoiReturn.
        /// </summary>
        internal Poi[] GetPoiResults(out bool searchComplete)
        {
            done.WaitOne();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            searchComplete = !stopped && results.Length < MaxPoiReturn;
            return results;
        }

        internal void AbortQueryPoi(bool wait)
        {
            aborted = true;
            if (wait)
                done.WaitOne();
        }
    }
}
