using System.Collections.Generic;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Two values; pairs with equal values are equal, so a pair can key a cache.
    /// </summary>
    public class Pair<TFirst, TSecond>
    {
        public TFirst first;
        public TSecond second;

        public Pair(TFirst first, TSecond second)
        {
            this.first = first;
            this.second = second;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Pair<TFirst, TSecond>;
            return other != null && EqualityComparer<TFirst>.Default.Equals(first, other.first)
                && EqualityComparer<TSecond>.Default.Equals(second, other.second);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<TFirst>.Default.GetHashCode(first) * 31 + EqualityComparer<TSecond>.Default.GetHashCode(second);
        }
    }
}
