namespace Zennetia.GeoBase.Diagnostics
{
    /// <summary>
    /// Gives the text of the request a logger belongs to; called only when a line is written.
    /// </summary>
    public delegate string RequestStringDelegate();
}
