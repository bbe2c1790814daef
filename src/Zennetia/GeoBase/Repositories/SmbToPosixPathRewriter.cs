/*
 * Maps a UNC path under one configured server and share to a POSIX path beneath the mount point,
 * returning null for any other path.
 */
namespace Zennetia.GeoBase.Repositories
{
    public class SmbToPosixPathRewriter : ISmbPathRewriter
    {
        public SmbToPosixPathRewriter(string server, string share, string mountPoint)
        {
            Server = server;
            Share = share;
            MountPoint = mountPoint;
        }

        #region Fields and properties

        public string Server { get; private set; }
        public string Share { get; private set; }
        public string MountPoint { get; private set; }

        #endregion

        public string Rewrite(string smbPath)
        {
            // Prefix a path must carry to belong to the share; server "srv" and share "data" give
            // \\srv\data.
            var unixComponent = @"\\" + Server + @"\" + Share;

            if (smbPath.Length < unixComponent.Length)
            {
                return null;
            }

            if (!smbPath.StartsWith(unixComponent))
            {
                return null;
            }

            if (smbPath.Length == unixComponent.Length)
            {
                return MountPoint;
            }

            // Only a backslash right after the prefix marks a boundary, so \\srv\database yields
            // null, while \\srv\data\a\b with mount point /mnt/data becomes /mnt/data/a/b.
            if (smbPath[unixComponent.Length] == '\\')
            {
                return MountPoint + smbPath.Substring(unixComponent.Length).Replace('\\', '/');
            }

            return null;
        }
    }
}
