namespace App.Geocoding
{
    /// <summary>
    /// The body format of a routing-server reply, chosen by its Content-Type.
    /// </summary>
    internal enum ResponseFormat
    {
        Xml2,
        Json,
        Binary
    }
}
