using System;
using System.IO;
using App.Geocoding;

namespace Zennetia.GeoBase.Transactional
{
    /// <summary>
    /// A transactional store of tables (named gbtx_...) kept in a database file, opened through
    /// the native GBTx layer; a path "file.gbfs!inner" names a store inside a map data file.
    /// </summary>
    public class TransactionalRepository : IDisposable
    {
        private IntPtr native;

        /// <summary>
        /// Opens the store read-only for FileAccess.Read, else opens it or creates it. Nothing is
        /// cached here, so doNotCache needs no handling.
        /// </summary>
        internal TransactionalRepository(string path, bool doNotCache, FileAccess access)
        {
            native = access == FileAccess.Read ? NativeMethods2.OpenReadOnlyHandle(path) : NativeMethods2.OpenOrCreateHandle(path);
        }

        /// <summary>
        /// The native layer has no call to close a store; the handle is only dropped.
        /// </summary>
        public void Dispose()
        {
            native = IntPtr.Zero;
        }
    }
}
