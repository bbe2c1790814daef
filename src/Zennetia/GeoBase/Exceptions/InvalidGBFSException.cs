using System;

namespace Zennetia.GeoBase.Exceptions
{
    /// <summary>
    /// A data container (.gbfs) that cannot be used; FileName is the inner file found faulty.
    /// </summary>
    public class InvalidGBFSException : Exception
    {
        public InvalidGBFSException(string message, string fileName) : base(message)
        {
            FileName = fileName;
        }

        public InvalidGBFSException(string message, Exception innerException, string fileName)
            : base(message, innerException)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
