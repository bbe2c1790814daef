using System;
using System.IO;

namespace Zennetia.GeoBase.GeoStream.Server.Config
{
    /// <summary>
    /// Something the server loads from a configuration file, and loads again when the file changes.
    /// </summary>
    internal abstract class ConfigSource
    {
        private readonly Func<string, bool> tryLoad;

        /// <summary>
        /// tryLoad loads the file at the given path and tells whether it succeeded.
        /// </summary>
        protected ConfigSource(Func<string, bool> tryLoad)
        {
            this.tryLoad = tryLoad;
        }

        public ConfigFile ConfigFile { get; protected set; }

        public abstract string Name { get; }

        public virtual void DidReloadPrimary()
        {
        }

        public virtual void DidReloadBackup()
        {
        }

        /// <summary>
        /// Loads the primary file if it exists and loads, else the backup file; false when neither does.
        /// </summary>
        public bool TryReload()
        {
            if (File.Exists(ConfigFile.PrimaryPath) && tryLoad(ConfigFile.PrimaryPath))
            {
                DidReloadPrimary();
                return true;
            }
            if (!string.IsNullOrEmpty(ConfigFile.BackupPath) && File.Exists(ConfigFile.BackupPath) && tryLoad(ConfigFile.BackupPath))
            {
                DidReloadBackup();
                return true;
            }
            return false;
        }
    }
}
