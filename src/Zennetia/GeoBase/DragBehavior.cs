/*
 * Mouse drag modes: none, box selection or hand panning.
 */
namespace Zennetia.GeoBase
{
    public enum DragBehavior
    {
        None,
        Box,
        Hand
    }
}
