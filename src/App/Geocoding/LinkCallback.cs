/*
 * Callback that receives four integers: source, target, alpha and mode.
 */
namespace App.Geocoding
{
    internal delegate void LinkCallback(int source, int target, int alpha, int mode);
}
