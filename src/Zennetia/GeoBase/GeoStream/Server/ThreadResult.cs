using System;
using System.Threading;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The IAsyncResult of a tile request completed on a worker thread; Done completes it once.
    /// </summary>
    public class ThreadResult : IAsyncResult
    {
        private readonly AsyncCallback callback;
        private readonly ManualResetEvent waitHandle = new ManualResetEvent(false);
        private int completed;

        public ThreadResult(AsyncCallback callback, object state)
        {
            this.callback = callback;
            AsyncState = state;
        }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return waitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return completed != 0; }
        }

        public void Done()
        {
            if (Interlocked.Exchange(ref completed, 1) != 0)
                return;
            waitHandle.Set();
            if (callback != null)
                callback(this);
        }
    }
}
