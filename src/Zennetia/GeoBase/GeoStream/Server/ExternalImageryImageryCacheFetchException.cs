namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The imagery cache in front of an external layer reported an error or refused access.
    /// </summary>
    public class ExternalImageryImageryCacheFetchException : ExternalImageryFetchException
    {
        public ExternalImageryImageryCacheFetchException(string message) : base(message)
        {
        }
    }
}
