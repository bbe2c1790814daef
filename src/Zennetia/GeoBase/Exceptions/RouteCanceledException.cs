using System;

namespace Zennetia.GeoBase.Exceptions
{
    public class RouteCanceledException : Exception
    {
        public RouteCanceledException() : base("The route calculation was canceled.")
        {
        }
    }
}
