/*
 * Exception that carries an HTTP status code with its message, for reporting sprite failures.
 */
using System;
using System.Net;

namespace App.Geocoding
{
    class SpriteException : Exception
    {
        private HttpStatusCode statusCode;

        public SpriteException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode
        {
            get
            {
                return statusCode;
            }
            // Private, so the status is fixed once the constructor sets it.
            private set
            {
                statusCode = value;
            }
        }
    }
}
