/*
 * Takes a username, a password and a login token, and returns a string.
 */
namespace App.Geocoding
{
    using System;

    internal delegate string LoginHandler(string username, string password, Guid loginToken);
}
