/*
 * How the horizon is drawn, either faded or as a solid box.
 */
namespace Zennetia.GeoBase
{
    public enum HorizonRenderType
    {
        Faded,
        SolidBox
    }
}
