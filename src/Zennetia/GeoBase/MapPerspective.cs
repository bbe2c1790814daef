namespace Zennetia.GeoBase
{
    /// <summary>
    /// TwoD is 0, so a default-initialized MapPerspective is TwoD.
    /// </summary>
    public enum MapPerspective
    {
        TwoD,      /**< render in the normal Mercator projection (note: the approaching horizon renderer will still render in 3D) */
        TwoPointFiveD,     /**< render in a simple Lambert projection for a dimensional illusion */
    }
}
