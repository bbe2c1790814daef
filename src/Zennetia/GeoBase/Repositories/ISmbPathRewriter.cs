namespace Zennetia.GeoBase.Repositories
{
    /// <summary>
    /// Maps a UNC path (\\server\share\...) to a local one; null when the path is not its own.
    /// </summary>
    public interface ISmbPathRewriter
    {
        string Rewrite(string smbPath);
    }
}
