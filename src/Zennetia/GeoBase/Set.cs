using System.Collections.Generic;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// A hash set with the set operations the geocoders use.
    /// </summary>
    public class Set<T> : HashSet<T>
    {
        public Set()
        {
        }

        public Set(IEnumerable<T> items) : base(items)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            UnionWith(items);
        }

        /// <summary>Returns some element of the set, or the default value when it is empty.</summary>
        public T Any()
        {
            foreach (T item in this)
            {
                return item;
            }
            return default(T);
        }

        public bool Intersects(IEnumerable<T> other)
        {
            return Overlaps(other);
        }

        public Set<T> IntersectionWith(IEnumerable<T> other)
        {
            var result = new Set<T>(this);
            result.IntersectWith(other);
            return result;
        }

        /// <summary>True when every element of other is in this set.</summary>
        public bool HasSubset(IEnumerable<T> other)
        {
            return IsSupersetOf(other);
        }

        public T[] ToArray()
        {
            var result = new T[Count];
            CopyTo(result);
            return result;
        }
    }
}
