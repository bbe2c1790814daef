using System.Net;

namespace Zennetia.GeoBase.Exceptions
{
    public class TileRequestException : GeoStreamException
    {
        public TileRequestException(int statusCode, string message) : base(message, (HttpStatusCode)statusCode)
        {
        }
    }
}
