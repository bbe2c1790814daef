/*
 * Plain mutable pair of integer X and Y fields.
 */
namespace App.Geocoding
{
    internal struct IntPair
    {
        public int X;
        public int Y;
    }
}
