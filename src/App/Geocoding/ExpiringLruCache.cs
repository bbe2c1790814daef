using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Util;

namespace App.Geocoding
{
    /// <summary>
    /// A cache whose entries expire maximumAge after they were added. Adding trims it to maximumSize
    /// (the sum of sizeOf over the entries) by dropping least recently used entries older than
    /// minimumAge. Not thread-safe.
    /// </summary>
    internal class ExpiringLruCache<TKey, TValue>
    {
        private class Entry
        {
            public TKey Key;
            public TValue Value;
            public DateTime Added;
            public int Size;
        }

        private readonly Dictionary<TKey, LinkedListNode<Entry>> items = new Dictionary<TKey, LinkedListNode<Entry>>();
        private readonly LinkedList<Entry> order = new LinkedList<Entry>();
        private readonly TimeSpan minimumAge;
        private readonly TimeSpan maximumAge;
        private readonly int maximumSize;
        private readonly Transform<int, TKey, TValue> sizeOf;
        private readonly Function<DateTime> now;
        private int size;

        public ExpiringLruCache(TimeSpan minimumAge, TimeSpan maximumAge, int maximumSize, Transform<int, TKey, TValue> sizeOf, Function<DateTime> now)
        {
            this.minimumAge = minimumAge;
            this.maximumAge = maximumAge;
            this.maximumSize = maximumSize;
            this.sizeOf = sizeOf;
            this.now = now;
        }

        public void Add(TKey key, TValue value)
        {
            Remove(key);
            var entry = new Entry { Key = key, Value = value, Added = now(), Size = sizeOf(key, value) };
            items[key] = order.AddLast(entry);
            size += entry.Size;
            DateTime time = now();
            for (LinkedListNode<Entry> node = order.First; node != null; )
            {
                LinkedListNode<Entry> next = node.Next;
                TimeSpan age = time - node.Value.Added;
                if (age > maximumAge || (size > maximumSize && age >= minimumAge))
                {
                    Remove(node.Value.Key);
                }
                node = next;
            }
        }

        /// <summary>Finds an unexpired entry and marks it most recently used; an expired one is dropped.</summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            LinkedListNode<Entry> node;
            if (items.TryGetValue(key, out node))
            {
                if (now() - node.Value.Added <= maximumAge)
                {
                    order.Remove(node);
                    order.AddLast(node);
                    value = node.Value.Value;
                    return true;
                }
                Remove(key);
            }
            value = default(TValue);
            return false;
        }

        public void Remove(TKey key)
        {
            LinkedListNode<Entry> node;
            if (items.TryGetValue(key, out node))
            {
                items.Remove(key);
                order.Remove(node);
                size -= node.Value.Size;
            }
        }

        /// <summary>Removes and returns the least recently used entry, or the default value when empty.</summary>
        public TValue GetLeastRelevant()
        {
            if (order.First == null)
            {
                return default(TValue);
            }
            Entry entry = order.First.Value;
            Remove(entry.Key);
            return entry.Value;
        }
    }
}
