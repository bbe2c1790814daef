using System;
using System.Web;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A finished tile that can write itself to an HTTP response.
    /// </summary>
    public interface ITileImage : IDisposable
    {
        void WriteToResponse(HttpResponse response);
        void WriteToResponse(HttpResponse response, out int imageSizeBytes);
    }
}
