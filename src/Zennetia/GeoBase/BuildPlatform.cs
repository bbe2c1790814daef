/*
 * Target platforms. Windows (1) and WindowsCE (2) are distinct bit values.
 */
namespace Zennetia.GeoBase
{
    public enum BuildPlatform
    {
        Windows = 0x01,
        WindowsCE = 0x02
    }
}
