/*
 * Supplies a list of image part requests, along with a flag that forces a blank response.
 */
namespace App.Geocoding
{
    using System.Collections.Generic;

    internal interface IImagePartRequestSource
    {
        List<ImagePartRequest> GetImagePartRequests();
        bool ShouldForceBlankResponse { get; }
    }
}
