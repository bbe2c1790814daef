/*
 * Minimal start and stop contract for components that run for a period of time.
 */
namespace App.Geocoding
{
    internal interface ILifecycle
    {
        void Start();
        void Stop();
    }
}
