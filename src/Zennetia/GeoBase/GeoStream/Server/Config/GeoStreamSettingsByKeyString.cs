using System.Configuration;
using System.IO;

namespace Zennetia.GeoBase.GeoStream.Server.Config
{
    /// <summary>
    /// The GeoStream settings file that the GeoStreamConfig key names: a file of that name in the
    /// primary config folder, else the path as the key gives it.
    /// </summary>
    internal class GeoStreamSettingsByKeyString : ConfigSource
    {
        public GeoStreamSettingsByKeyString()
            : base(GeoStreamSettings.TryLoadGeoStreamConfigFile)
        {
            string file = ConfigurationManager.AppSettings[GeoStreamSettings.GeoStreamConfigKey];
            ConfigFile = new ConfigFile(
                GeoStreamSettings.GeoStreamConfigKey,
                string.IsNullOrEmpty(file) ? null : Path.Combine(ConfigFileReloader.Instance.PrimaryConfigDirFullPath, Path.GetFileName(file)),
                file);
        }

        public override string Name
        {
            get { return "GeoStreamSettingsByKeyString"; }
        }

        public override void DidReloadPrimary()
        {
            GeoStreamSettings.GeoStreamLog.Info("Loaded GeoStream settings from {0}", ConfigFile.PrimaryPath);
        }

        public override void DidReloadBackup()
        {
            GeoStreamSettings.GeoStreamLog.Info("Loaded GeoStream settings from {0}", ConfigFile.BackupPath);
        }
    }
}
