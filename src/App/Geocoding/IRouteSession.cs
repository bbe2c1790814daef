/*
 * Route calculator, both lazy and eager, that must be disposed and reports failures through the
 * ErrorOccurred event.
 */
namespace App.Geocoding
{
    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Navigation;

    internal interface IRouteSession : ILazyRouteCalculator, IRouteCalculator, System.IDisposable
    {
        event Zennetia.GeoBase.Internal.ExceptionHandler ErrorOccurred;
    }
}
