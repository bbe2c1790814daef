using System;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Receives an exception raised on a worker thread.
    /// </summary>
    public delegate void ExceptionHandler(Exception exception);
}
