using System;
using System.Collections.Generic;

namespace App.Geocoding
{
    /// <summary>
    /// Values by key, each good for its own time span, remembered in the order they were set.
    /// An expired value reads as absent. Thread safe.
    /// </summary>
    internal class ImageStore
    {
        private readonly Dictionary<string, LinkedListNode<Entry>> entries = new Dictionary<string, LinkedListNode<Entry>>();
        private readonly LinkedList<Entry> order = new LinkedList<Entry>();
        private readonly object sync = new object();

        public object this[string key]
        {
            get
            {
                lock (sync)
                {
                    LinkedListNode<Entry> node;
                    if (!entries.TryGetValue(key, out node))
                        return null;
                    if (node.Value.Expires >= DateTime.UtcNow)
                        return node.Value.Value;
                    Remove(node);
                    return null;
                }
            }
        }

        public bool Contains(string key)
        {
            return this[key] != null;
        }

        public void Set(string key, object value, TimeSpan oldestAllowed)
        {
            lock (sync)
            {
                LinkedListNode<Entry> node;
                if (entries.TryGetValue(key, out node))
                    Remove(node);
                DateTime now = DateTime.UtcNow;
                DateTime expires = oldestAllowed >= DateTime.MaxValue - now ? DateTime.MaxValue : now + oldestAllowed;
                entries[key] = order.AddLast(new Entry { Key = key, Value = value, Expires = expires });
            }
        }

        public int Count
        {
            get { lock (sync) return entries.Count; }
        }

        public void RemoveOldest()
        {
            lock (sync)
                if (order.First != null)
                    Remove(order.First);
        }

        public void Clear()
        {
            lock (sync)
            {
                entries.Clear();
                order.Clear();
            }
        }

        private void Remove(LinkedListNode<Entry> node)
        {
            entries.Remove(node.Value.Key);
            order.Remove(node);
        }

        private class Entry
        {
            public string Key;
            public object Value;
            public DateTime Expires;
        }
    }
}
