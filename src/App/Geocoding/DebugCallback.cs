/*
 * Native callback signature that takes a counter, two int arrays and a line number, and returns an
 * int.
 */
namespace App.Geocoding
{
    [NativeType("DebugCb")]
    internal delegate int DebugCallback(int pc, int[] para, int[] heap, int lineno);
}
