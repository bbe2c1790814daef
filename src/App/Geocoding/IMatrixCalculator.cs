/*
 * Row calculator that can be cancelled. It raises MatrixCalculating and MatrixCalculated events,
 * each carrying MatrixEventArgs.
 */
namespace App.Geocoding
{
    using Zennetia.GeoBase.InternalAPI.Routing;

    internal interface IMatrixCalculator : Zennetia.GeoBase.InternalAPI.Routing.IRowCalculator, ICancellableJob
    {
        event System.EventHandler<MatrixEventArgs> MatrixCalculated;
        event System.EventHandler<MatrixEventArgs> MatrixCalculating;
    }
}
