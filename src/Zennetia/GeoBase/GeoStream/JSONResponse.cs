namespace Zennetia.GeoBase.GeoStream
{
    /// <summary>
    /// The answer to one call of a JSON-RPC batch.
    /// </summary>
    internal class JSONResponse
    {
        public object result;

        internal JSONResponse(object result)
        {
            this.result = result;
        }
    }
}
