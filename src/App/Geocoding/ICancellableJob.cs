/*
 * A job that can be cancelled outright or asked to return.
 */
namespace App.Geocoding
{
    internal interface ICancellableJob
    {
        void Cancel();
        void RequestReturn();
    }
}
