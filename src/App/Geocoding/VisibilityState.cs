/*
 * Two-state visibility in which Hidden is 0 and Shown is 1.
 */
namespace App.Geocoding
{
    internal enum VisibilityState : int
    {
        Hidden = 0,
        Shown = 1
    }
}
