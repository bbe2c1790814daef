/*
 * Client that wraps a settable ContractionHierarchiesClient and schedules API requests, each
 * returning a BodyStream. There are three overloads: one waits a delay before sending, one also
 * takes a completion callback, and one takes separate start and completion callbacks without a
 * delay.
 */
namespace App.Geocoding
{
    using System;
    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Navigation;

    internal interface IGeoClient
    {
        ContractionHierarchiesClient Client { get; set; }
        string Label { get; }
        BodyStream Schedule(
            TimeSpan delay,
            ApiRequest request);
        BodyStream Schedule(
            TimeSpan delay,
            ApiRequest request,
            RouteCallback callback);
        BodyStream Schedule(
            ApiRequest request,
            RouteCallback startCallback,
            RouteCallback callback);
    }
}
