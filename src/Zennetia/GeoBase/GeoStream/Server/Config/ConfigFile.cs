namespace Zennetia.GeoBase.GeoStream.Server.Config
{
    /// <summary>
    /// A configuration file by name, with the path looked at first and the one used when that fails.
    /// </summary>
    internal class ConfigFile
    {
        public ConfigFile(string name, string primaryPath, string backupPath)
        {
            Name = name;
            PrimaryPath = primaryPath;
            BackupPath = backupPath;
        }

        public string Name { get; private set; }
        public string PrimaryPath { get; private set; }
        public string BackupPath { get; private set; }
    }
}
