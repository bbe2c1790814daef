namespace Zennetia.GeoBase.Internal
{
    using System.Collections.Generic;
    using Zennetia.GeoBase.Util;

    /// <summary>
    /// Caches the results of a function per argument.
    /// </summary>
    internal static class Memoizer
    {
        public static Function<TResult, T> Memoize<TResult, T>(Function<TResult, T> function)
        {
            var cache = new Dictionary<T, TResult>();
            return arg =>
            {
                TResult result;
                lock (cache)
                {
                    if (cache.TryGetValue(arg, out result))
                        return result;
                }
                result = function(arg);
                lock (cache)
                    cache[arg] = result;
                return result;
            };
        }
    }
}
