/*
 * Generic function delegate that maps two arguments to a result.
 */
namespace App.Geocoding
{
    internal delegate TResult Transform<TResult, T1, T2>(
        T1 arg1,
        T2 arg2);
}
