using System;
using System.Drawing;
using System.IO;
using Zennetia.GeoBase.Diagnostics;
using System.Drawing.Imaging;
using System.Timers;

namespace App.Geocoding
{
    /// <summary>
    /// Holds tiles as PNG bytes and returns a fresh Bitmap on each read, so callers own and may
    /// dispose what they get.
    /// </summary>
    internal class InMemoryImageCache : ITileCacheProvider
    {

        private int _totalImages;

        ImageStore _localStorage = new ImageStore();

        public InMemoryImageCache(int maxImages)
        {
            _totalImages = maxImages;
        }

        public override void Add(string key, Image image)
        {
            // A retrieval count of -1 passes the image on to every parent cache.
            Add(key, image, -1, TimeSpan.FromDays(1000));
        }

        public override void Add(string key, Image image, int numRetrievals, TimeSpan oldestAllowed)
        {
            // When we return images out of the cache (which are PNGs) we convert to a bitmap
            // which is not as small, if we added the image again now, we would replace a smaller
            // version in the cache with a larger one. That seems counter productive.
            if(!_localStorage.Contains(key))
            {
                // GetBuffer returns the whole internal buffer, which can be longer than the PNG
                // written to it.
                MemoryStream ms = new MemoryStream();
                image.Save(ms, ImageFormat.Png);
                _localStorage.Set(key, ms.GetBuffer(), oldestAllowed);
                // A count above zero drops by one per level, so 2 reaches two parents; zero keeps
                // it local.
                if(numRetrievals != 0 && _parentCache != null)
                    _parentCache.Add(key, image, numRetrievals >= 0 ? numRetrievals - 1 : numRetrievals, oldestAllowed);
                while (_localStorage.Count > _totalImages) _localStorage.RemoveOldest();
            }
        }

        public override Image Get(string key)
        {
            byte[] data = (byte[]) _localStorage[key];
            if(data != null)
            {
                MemoryStream ms = new MemoryStream(data, false);
                // The stream is not disposed because a Bitmap needs its source stream for as long
                // as it lives.
                return new Bitmap(ms);
            }
            if(_parentCache != null)
            {
                Image img = _parentCache.Get(key);
                // A parent hit is copied here with default settings, so later reads of this key
                // stay local.
                if(img != null)
                    Add(key, img);
                return img;
            }
            return null;
        }

        public override void Clear()
        {
            _localStorage.Clear();
        }

        public int Capacity
        {
            get
            {
                return _totalImages;
            }
            set
            {
                _totalImages = value;
                while(_localStorage.Count > _totalImages) _localStorage.RemoveOldest();
            }
        }
    }

    /// <summary>
    /// Doubly linked list between two empty sentinel nodes, so adding and removing never check for
    /// null neighbours.
    /// </summary>
    internal class ObjectDeque
    {
        private class Node
        { 
            public object Value;
            public Node Previous;
            public Node Next;
            public Node(object a_obj)
            { 
                Value = a_obj;
            }
        }

        private Node _head;
        private Node _tail;
        private int _count;
        private object _lock = new object();

        /// <summary>
        /// Create an thread safe queue.
        /// </summary>
        public ObjectDeque()
        {
            Clear();
        }

        /// <summary>
        /// Clears the queue.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                // Replacing both sentinels drops every node at once and leaves no links to the old
                // ones.
                _head = new Node(null);
                _tail = new Node(null);
                _head.Next = _tail;
                _tail.Previous = _head;
                _count = 0;
            }
        }

        /// <summary>
        /// Add an object to the front of the queue.
        /// </summary>
        /// <param name="newObj">The object to add</param>
        public void AddFirst(object newObj)
        {
            lock (_lock)
            {
                var targetNode = new Node(newObj);
                targetNode.Next = _head.Next;
                targetNode.Previous = _head;
                _head.Next.Previous = targetNode;
                _head.Next = targetNode;
                _count++;
            }
        }

        /// <summary>
        /// Add an object to the end of the queue.
        /// </summary>
        /// <param name="newObj">The object to add.</param>
        public void AddLast(object newObj)
        {
            lock (_lock)
            {
                var targetNode = new Node(newObj);
                targetNode.Next = _tail;
                targetNode.Previous = _tail.Previous;
                _tail.Previous.Next = targetNode;
                _tail.Previous = targetNode;
                _count++;
            }
        }

        /// <summary>
        /// Remove an object from the front of the queue.
        /// </summary>
        /// <returns>The object that was removed or null.</returns>
        public object RemoveFirst()
        {
            lock (_lock)
            {
                // An empty deque yields null, the same as a null value stored in it, so callers
                // cannot tell them apart.
                if (_count == 0) return null;
                var tobj = _head.Next;
                _head.Next = tobj.Next;
                tobj.Next.Previous = _head;
                _count--;
                return tobj.Value;
            }
        }

        /// <summary>
        /// Remove an object from the end of the queue.
        /// </summary>
        /// <returns>The object that was removed or null.</returns>
        public object RemoveLast()
        {
            lock (_lock)
            {
                if (_count == 0) return null;
                var tobj = _tail.Previous;
                _tail.Previous = tobj.Previous;
                tobj.Previous.Next = _tail;
                _count--;
                return tobj.Value;
            }
        }

        /// <summary>
        /// The number of objects in the queue.
        /// </summary>
        public int Count
        {
            get
            {
                // Read without the lock, so it may be stale by the time the caller uses it.
                return _count;
            }
        }

    }

}
namespace Zennetia.GeoBase.GeoStream
{
    [Obsolete("Use Zennetia.GeoBase.Diagnostics.Log instead")]
    public static class Events
    {
        /// <summary>
        /// Log an event.
        /// </summary>
        [Obsolete]
        public static void LogError(string message)
        {
            Log.Error(message);
        }

        /// <summary>
        /// Log an event.
        /// </summary>
        [Obsolete]
        public static void LogStatus(string message)
        {
            Log.Info(message);
        }

        /// <summary>
        /// Log an event.
        /// </summary>
        [Obsolete]
        public static void LogWarning(string message)
        {
            Log.Warn(message);
        }

        /// <summary>
        /// Log an exception.
        /// </summary>
        [Obsolete]
        public static void LogException(Exception ex)
        {
            Log.LogException(ex);
        }
    }
}
