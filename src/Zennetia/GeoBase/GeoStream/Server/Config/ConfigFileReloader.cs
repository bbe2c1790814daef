using System;
using System.Collections.Generic;
using System.IO;

namespace Zennetia.GeoBase.GeoStream.Server.Config
{
    /// <summary>
    /// Loads each registered ConfigSource again when one of its files is written, created or renamed.
    /// </summary>
    internal class ConfigFileReloader
    {
        public static readonly ConfigFileReloader Instance = new ConfigFileReloader();

        private readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();

        private ConfigFileReloader()
        {
        }

        /// <summary>
        /// The folder of the primary configuration files: Config under the GeoStream data folder.
        /// </summary>
        public string PrimaryConfigDirFullPath
        {
            get { return Path.GetFullPath(Path.Combine(GeoStreamSettings.GeoStreamDataDirectory, "Config")); }
        }

        public void AddConfigSource(ConfigSource source)
        {
            Watch(source, source.ConfigFile.PrimaryPath);
            Watch(source, source.ConfigFile.BackupPath);
        }

        private void Watch(ConfigSource source, string path)
        {
            string folder = string.IsNullOrEmpty(path) ? null : Path.GetDirectoryName(Path.GetFullPath(path));
            if (folder == null || !Directory.Exists(folder))
                return;
            var watcher = new FileSystemWatcher(folder, Path.GetFileName(path));
            FileSystemEventHandler reload = (sender, e) => source.TryReload();
            watcher.Changed += reload;
            watcher.Created += reload;
            watcher.Renamed += (sender, e) => source.TryReload();
            watcher.EnableRaisingEvents = true;
            lock (watchers)
                watchers.Add(watcher);
        }
    }
}
