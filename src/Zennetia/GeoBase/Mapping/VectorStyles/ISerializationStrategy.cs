using System.Web;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
    /// <summary>
    /// Writes a vector style definition to an HTTP response.
    /// </summary>
    internal interface ISerializationStrategy
    {
        void WriteToResponse(HttpResponse response);
    }
}
