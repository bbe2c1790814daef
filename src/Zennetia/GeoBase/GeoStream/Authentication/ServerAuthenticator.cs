using System;
using System.Net;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.GeoStream.Authentication
{
    /// <summary>
    /// Finds the account of a token sent with a request. This server keeps no account store, so
    /// every token is refused.
    /// </summary>
    internal static class ServerAuthenticator
    {
        public static AuthenticatedUser GetAuthenticatedUser(string token, string userHostAddress)
        {
            Guid guid;
            if (String.IsNullOrEmpty(token) || !Guid.TryParse(token, out guid))
                throw new GeoStreamException("An authentication token is required", HttpStatusCode.Unauthorized);
            throw new GeoStreamException("Unknown authentication token", HttpStatusCode.Unauthorized);
        }
    }
}
