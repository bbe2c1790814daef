/*
 * External geocoding modes, hidden from designers and from editor completion lists.
 */
namespace Zennetia.GeoBase
{
    using System.ComponentModel;

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum ExternalGeoCodeMode
    {
        DEFAULT,
        EXTERNALFALLBACK,
        EXTERNALONLY
    }
}
