/*
 * Callback that receives a single integer value and returns nothing.
 */
namespace App.Geocoding
{
    internal delegate void IntCallback(int value);
}
