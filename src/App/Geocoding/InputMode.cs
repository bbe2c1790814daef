/*
 * Distinguishes manual input (0) from automatic input (1).
 */
namespace App.Geocoding
{
    internal enum InputMode : int
    {
        Manual = 0,
        Automatic = 1
    }
}
