using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Array and sequence helpers; results that are arrays are new arrays.
    /// </summary>
    public static class ArrayUtils
    {
        /// <summary>Combines the items left to right; an empty sequence gives the default value.</summary>
        public static T Aggregate<T>(IEnumerable<T> items, Func<T, T, T> combine)
        {
            T result = default(T);
            bool first = true;
            foreach (T item in items)
            {
                result = first ? item : combine(result, item);
                first = false;
            }
            return result;
        }

        public static bool All<T>(IEnumerable<T> items, Predicate<T> match)
        {
            foreach (T item in items)
            {
                if (!match(item))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool Any<T>(IEnumerable<T> items, Predicate<T> match)
        {
            return FindIndex(items, match) >= 0;
        }

        public static bool Exists<T>(IEnumerable<T> items, Predicate<T> match)
        {
            return FindIndex(items, match) >= 0;
        }

        public static bool Contains<T>(IEnumerable<T> items, T value)
        {
            return FindIndex(items, item => EqualityComparer<T>.Default.Equals(item, value)) >= 0;
        }

        public static int Count<T>(IEnumerable<T> items, Predicate<T> match)
        {
            int count = 0;
            foreach (T item in items)
            {
                if (match(item))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>Index of the first matching item, or -1.</summary>
        public static int FindIndex<T>(IEnumerable<T> items, Predicate<T> match)
        {
            int index = 0;
            foreach (T item in items)
            {
                if (match(item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>The first matching item, or the default value.</summary>
        public static T Find<T>(IEnumerable<T> items, Predicate<T> match)
        {
            foreach (T item in items)
            {
                if (match(item))
                {
                    return item;
                }
            }
            return default(T);
        }

        public static T[] FindAll<T>(IEnumerable<T> items, Predicate<T> match)
        {
            var result = new List<T>();
            foreach (T item in items)
            {
                if (match(item))
                {
                    result.Add(item);
                }
            }
            return result.ToArray();
        }

        public static T FirstOrNull<T>(IEnumerable<T> items) where T : class
        {
            return items == null ? null : Find(items, item => true);
        }

        public static TOut[] ConvertAll<TIn, TOut>(IEnumerable<TIn> items, Function<TOut, TIn> convert)
        {
            var result = new List<TOut>();
            foreach (TIn item in items)
            {
                result.Add(convert(item));
            }
            return result.ToArray();
        }

        public static T[] Cast<T>(IEnumerable items)
        {
            var result = new List<T>();
            foreach (object item in items)
            {
                result.Add((T)item);
            }
            return result.ToArray();
        }

        public static T[] ToArray<T>(IEnumerable<T> items)
        {
            return new List<T>(items).ToArray();
        }

        public static T[] Concat<T>(params IEnumerable<T>[] parts)
        {
            var result = new List<T>();
            foreach (IEnumerable<T> part in parts)
            {
                result.AddRange(part);
            }
            return result.ToArray();
        }

        public static T[] Append<T>(T[] items, T item)
        {
            T[] result = new T[items.Length + 1];
            items.CopyTo(result, 0);
            result[items.Length] = item;
            return result;
        }

        public static T[] SubArray<T>(T[] items, int start, int length)
        {
            T[] result = new T[length];
            Array.Copy(items, start, result, 0, length);
            return result;
        }

        /// <summary>The first count items, or all of them when there are fewer.</summary>
        public static T[] Take<T>(IEnumerable<T> items, int count)
        {
            var result = new List<T>();
            foreach (T item in items)
            {
                if (result.Count >= count)
                {
                    break;
                }
                result.Add(item);
            }
            return result.ToArray();
        }

        /// <summary>True when both are null, or both hold equal items in the same order.</summary>
        public static bool AreEqual<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null || second == null)
            {
                return first == null && second == null;
            }
            var a = new List<T>(first);
            var b = new List<T>(second);
            if (a.Count != b.Count)
            {
                return false;
            }
            for (int i = 0; i < a.Count; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(a[i], b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool Equals<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            return AreEqual(first, second);
        }

        /// <summary>The smallest key of the items; an empty sequence gives the default key.</summary>
        public static TKey Min<T, TKey>(IEnumerable<T> items, Func<T, TKey> key)
        {
            return Extreme(items, key, -1);
        }

        /// <summary>The largest key of the items; an empty sequence gives the default key.</summary>
        public static TKey Max<T, TKey>(IEnumerable<T> items, Func<T, TKey> key)
        {
            return Extreme(items, key, 1);
        }

        private static TKey Extreme<T, TKey>(IEnumerable<T> items, Func<T, TKey> key, int sign)
        {
            TKey result = default(TKey);
            bool first = true;
            foreach (T item in items)
            {
                TKey value = key(item);
                if (first || Comparer<TKey>.Default.Compare(value, result) * sign > 0)
                {
                    result = value;
                }
                first = false;
            }
            return result;
        }

        /// <summary>The items sharing the lowest rank, in their original order.</summary>
        public static T[] TakeTopRanking<T>(IEnumerable<T> items, Func<T, uint> rank)
        {
            var result = new List<T>();
            uint best = uint.MaxValue;
            foreach (T item in items)
            {
                uint value = rank(item);
                if (value < best)
                {
                    result.Clear();
                    best = value;
                }
                if (value == best)
                {
                    result.Add(item);
                }
            }
            return result.ToArray();
        }

        /// <summary>A sorted copy; items that compare equal keep their order.</summary>
        public static List<T> StableSort<T>(IEnumerable<T> items, Comparison<T> comparison)
        {
            var indexed = new List<KeyValuePair<int, T>>();
            foreach (T item in items)
            {
                indexed.Add(new KeyValuePair<int, T>(indexed.Count, item));
            }
            indexed.Sort((a, b) =>
            {
                int result = comparison(a.Value, b.Value);
                return result != 0 ? result : a.Key.CompareTo(b.Key);
            });
            return indexed.ConvertAll(pair => pair.Value);
        }

        public static bool IsNullOrEmpty<T>(ICollection<T> items)
        {
            return items == null || items.Count == 0;
        }

        /// <summary>The text repeated count times; none when count is not positive.</summary>
        public static string Repeat(string text, int count)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                builder.Append(text);
            }
            return builder.ToString();
        }
    }
}
