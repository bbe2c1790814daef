/*
 * Two-state toggle in which Off is 0 and On is 1.
 */
namespace App.Geocoding
{
    internal enum ToggleState : int
    {
        Off = 0,
        On = 1
    }
}
