using System;
using App.Geocoding;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Database
{
    /// <summary>
    /// A connection to a SQLite database through the native gbdb layer. A path
    /// "file.gbfs!inner.gbd" names a database inside a map data file.
    /// </summary>
    internal class DBConnection : IDisposable
    {
        private IntPtr handle;
        private readonly string path;

        public DBConnection(string path, DBOpenFlags flags)
        {
            this.path = path;
            SqliteResult result = GeoBaseNative3.OpenDatabase(path, ref handle, flags, IntPtr.Zero);
            if (result != SqliteResult.OK)
            {
                string message = handle != IntPtr.Zero ? LastError : result.ToString();
                Close();
                throw new DataProblemException(string.Format("Cannot open the database {0}: {1}", path, message));
            }
        }

        internal string LastError
        {
            get { return PreparedStatement.Utf8String(GeoBaseNative3.ErrorMessage(handle), -1); }
        }

        /// <summary>
        /// Compiles one statement; its parameters are named @name in the SQL.
        /// </summary>
        public PreparedStatement Prepare(string sql)
        {
            IntPtr statement = IntPtr.Zero;
            Check(GeoBaseNative3.Prepare(Handle, sql, -1, ref statement, IntPtr.Zero), sql);
            return new PreparedStatement(this, statement);
        }

        /// <summary>
        /// Runs SQL that returns no rows, such as "BEGIN TRANSACTION".
        /// </summary>
        public void Execute(string sql)
        {
            IntPtr errorText = IntPtr.Zero;
            Check(GeoBaseNative3.Execute(Handle, sql, SL_ReturnResults.NO_RESULTS, IntPtr.Zero, ref errorText), sql);
        }

        internal void Check(SqliteResult result, string what)
        {
            if (result != SqliteResult.OK)
                throw new DataProblemException(string.Format("{0} failed on {1} ({2}): {3}", what, path, result, LastError));
        }

        private IntPtr Handle
        {
            get
            {
                if (handle == IntPtr.Zero)
                    throw new ObjectDisposedException("DBConnection");
                return handle;
            }
        }

        public void Close()
        {
            if (handle != IntPtr.Zero)
            {
                GeoBaseNative3.Close(handle);
                handle = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
