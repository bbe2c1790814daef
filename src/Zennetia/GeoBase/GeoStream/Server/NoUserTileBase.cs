namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A tile page that may be served without a user when the server allows tiles without
    /// authentication (EnableTilesWithoutAuth) and the request names its data sets and their hash.
    /// </summary>
    public abstract class NoUserTileBase : TileBase
    {
        protected override bool AuthenticationRequired
        {
            get { return !GeoStreamSettings.EnableTilesWithoutAuth; }
        }
    }
}
