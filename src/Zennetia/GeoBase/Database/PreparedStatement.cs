using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using App.Geocoding;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Database
{
    /// <summary>
    /// A compiled SQL statement: bind the parameters, then Read row by row. Binding again after
    /// reading starts the statement over.
    /// </summary>
    internal class PreparedStatement : IDisposable
    {
        /// <summary>
        /// SQLite's code for a parameter the statement does not have.
        /// </summary>
        private const SqliteResult Range = (SqliteResult)25;

        private readonly DBConnection connection;
        private IntPtr statement;
        private bool stepped;
        /// <summary>
        /// Text values stay allocated until rebound or disposed, as the native side may keep
        /// pointing at them.
        /// </summary>
        private readonly Dictionary<object, IntPtr> texts = new Dictionary<object, IntPtr>();

        internal PreparedStatement(DBConnection connection, IntPtr statement)
        {
            this.connection = connection;
            this.statement = statement;
        }

        /// <summary>
        /// Binds @name; a name the statement does not use is ignored.
        /// </summary>
        public void Bind(string name, string value)
        {
            BindText(name, value, (utf8, length) => GeoBaseNative3.BindTextByName(Statement, "@" + name, utf8, length));
        }

        public void Bind(string name, int value)
        {
            StartOver();
            CheckBind(GeoBaseNative3.BindIntByName(Statement, "@" + name, value), name);
        }

        /// <summary>
        /// Binds the parameter at the 1-based index.
        /// </summary>
        public void Bind(int index, string value)
        {
            BindText(index, value, (utf8, length) => GeoBaseNative3.BindText(Statement, index, utf8, length));
        }

        private void BindText(object key, string value, Func<IntPtr, int, SqliteResult> bind)
        {
            StartOver();
            if (value == null)
            {
                CheckBind(key is int ? GeoBaseNative3.BindNull(Statement, (int)key) : GeoBaseNative3.BindNullByName(Statement, "@" + key), key);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            IntPtr utf8 = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, utf8, bytes.Length);
            Marshal.WriteByte(utf8, bytes.Length, 0);
            SqliteResult result = bind(utf8, bytes.Length);
            IntPtr previous;
            if (texts.TryGetValue(key, out previous))
                Marshal.FreeHGlobal(previous);
            texts[key] = utf8;
            CheckBind(result, key);
        }

        private void CheckBind(SqliteResult result, object key)
        {
            if (result != Range || key is int)
                connection.Check(result, "Binding " + key);
        }

        private void StartOver()
        {
            if (stepped)
                Reset();
        }

        /// <summary>
        /// Steps to the next row; false when there is none.
        /// </summary>
        public bool Read()
        {
            stepped = true;
            SqliteResult result = GeoBaseNative3.Step(Statement);
            if (result == SqliteResult.ROW)
                return true;
            if (result != SqliteResult.DONE)
                connection.Check(result, "Reading");
            return false;
        }

        public int ReadInt(int column)
        {
            return GeoBaseNative3.ColumnInt(Statement, column);
        }

        public long ReadInt64(int column)
        {
            long value = 0;
            GeoBaseNative3.ColumnInt64(Statement, column, ref value);
            return value;
        }

        /// <summary>
        /// The text of the column of the current row; null for NULL.
        /// </summary>
        public string ReadText(int column)
        {
            IntPtr text = GeoBaseNative3.ColumnText(Statement, column);
            return Utf8String(text, GeoBaseNative3.ColumnBytes(Statement, column));
        }

        public int NumColumns
        {
            get { return GeoBaseNative3.ColumnCount(Statement); }
        }

        public string ColumnName(int column)
        {
            return Utf8String(GeoBaseNative3.ColumnName(Statement, column), -1);
        }

        public void Reset()
        {
            GeoBaseNative3.Reset(Statement);
            stepped = false;
        }

        /// <summary>
        /// Reads UTF-8 text of the given byte length, or up to its NUL for a negative length.
        /// </summary>
        internal static string Utf8String(IntPtr text, int length)
        {
            if (text == IntPtr.Zero)
                return null;
            if (length < 0)
                for (length = 0; Marshal.ReadByte(text, length) != 0; length++)
                {
                }
            byte[] bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        private IntPtr Statement
        {
            get
            {
                if (statement == IntPtr.Zero)
                    throw new ObjectDisposedException("PreparedStatement");
                return statement;
            }
        }

        public void Dispose()
        {
            if (statement != IntPtr.Zero)
            {
                GeoBaseNative3.FinalizeStatement(statement);
                statement = IntPtr.Zero;
            }
            foreach (IntPtr text in texts.Values)
                Marshal.FreeHGlobal(text);
            texts.Clear();
        }
    }
}
