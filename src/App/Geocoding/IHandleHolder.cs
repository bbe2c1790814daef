/*
 * Exposes a native handle, a readiness flag and a switch to make the holder active or inactive.
 */
namespace App.Geocoding
{
    using System;

    internal interface IHandleHolder
    {
        IntPtr Handle { get; }
        void SetActive(bool active);
        bool IsReady { get; }
    }
}
