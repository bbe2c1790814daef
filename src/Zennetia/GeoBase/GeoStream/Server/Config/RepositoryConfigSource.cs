using System.IO;
using App.Geocoding;

namespace Zennetia.GeoBase.GeoStream.Server.Config
{
    /// <summary>
    /// The server's datasets, from repository.config in the primary config folder or else in the
    /// application root.
    /// </summary>
    internal class RepositoryConfigSource : ConfigSource
    {
        internal const string ConfigFileName = "repository.config";

        public RepositoryConfigSource()
            : base(DataSetRegistry.TryLoadConfig)
        {
            ConfigFile = new ConfigFile(
                ConfigFileName,
                Path.Combine(ConfigFileReloader.Instance.PrimaryConfigDirFullPath, ConfigFileName),
                Path.Combine(DataSetRegistry.ApplicationRoot, ConfigFileName));
        }

        public override string Name
        {
            get { return "RepositoryConfigSource"; }
        }

        public override void DidReloadPrimary()
        {
            GeoStreamSettings.GeoStreamLog.Info("Loaded data sets from {0}", ConfigFile.PrimaryPath);
        }

        public override void DidReloadBackup()
        {
            GeoStreamSettings.GeoStreamLog.Info("Loaded data sets from {0}", ConfigFile.BackupPath);
        }
    }
}
