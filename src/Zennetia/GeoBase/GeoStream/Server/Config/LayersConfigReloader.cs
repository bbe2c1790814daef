using System.IO;
using App.Geocoding;

namespace Zennetia.GeoBase.GeoStream.Server.Config
{
    /// <summary>
    /// Loads layers.config into the tile server's layer tables, and again when it changes.
    /// </summary>
    internal class LayersConfigReloader : ConfigSource
    {
        internal const string ConfigFileName = "layers.config";

        public LayersConfigReloader()
            : base(Tile.LoadLayersConfig)
        {
            ConfigFile = new ConfigFile(
                ConfigFileName,
                Path.Combine(ConfigFileReloader.Instance.PrimaryConfigDirFullPath, ConfigFileName),
                Path.Combine(DataSetRegistry.ApplicationRoot, ConfigFileName));
        }

        public override string Name
        {
            get { return "LayersConfigReloader"; }
        }

        /// <summary>
        /// Whether a layers.config has been loaded.
        /// </summary>
        public bool HasLayersConfig { get; private set; }

        public override void DidReloadPrimary()
        {
            HasLayersConfig = true;
            GeoStreamSettings.GeoStreamLog.Info("Loaded layers from {0}", ConfigFile.PrimaryPath);
        }

        public override void DidReloadBackup()
        {
            HasLayersConfig = true;
            GeoStreamSettings.GeoStreamLog.Info("Loaded layers from {0}", ConfigFile.BackupPath);
        }
    }
}
