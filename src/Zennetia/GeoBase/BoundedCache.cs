using System.Collections.Generic;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// A thread-safe dictionary of at most capacity entries; past that the oldest entry is dropped.
    /// Add and the indexer both store, replacing an existing value.
    /// </summary>
    public class BoundedCache<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();
        private readonly Queue<TKey> order = new Queue<TKey>();
        private readonly int capacity;

        public BoundedCache(int capacity)
        {
            this.capacity = capacity;
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (items)
                {
                    return items[key];
                }
            }
            set
            {
                Add(key, value);
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (items)
            {
                return items.ContainsKey(key);
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (items)
            {
                return items.TryGetValue(key, out value);
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (items)
            {
                if (!items.ContainsKey(key))
                {
                    order.Enqueue(key);
                }
                items[key] = value;
                while (items.Count > capacity)
                {
                    items.Remove(order.Dequeue());
                }
            }
        }
    }
}
