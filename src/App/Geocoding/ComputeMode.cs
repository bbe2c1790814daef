/*
 * Chooses between an absolute and a relative way of computing, stored as 0 and 1.
 */
namespace App.Geocoding
{
    internal enum ComputeMode : int
    {
        Absolute = 0,
        Relative = 1
    }
}
