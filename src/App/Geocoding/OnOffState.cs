/*
 * Two-state enum in which Disabled is 0 and Enabled is 1.
 */
namespace App.Geocoding
{
    internal enum OnOffState : int
    {
        Disabled = 0,
        Enabled = 1
    }
}
