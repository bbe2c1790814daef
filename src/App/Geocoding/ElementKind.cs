/*
 * Kinds of element numbered 0 to 3, from Simple through Extended.
 */
namespace App.Geocoding
{
    internal enum ElementKind : int
    {
        Simple = 0,
        Compound = 1,
        Nested = 2,
        Extended = 3
    }
}
