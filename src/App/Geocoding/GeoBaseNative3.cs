/*
 * Exposes a native database library, whose delegate signatures carry SQLite handle and type names,
 * to managed code through static wrappers over delegate fields. Each wrapper follows the same
 * path. It calls EnsureLoaded to rethrow any recorded load failure, turns string arguments into
 * pinned null-terminated UTF-8 buffers where needed, and invokes the matching delegate field. It
 * then hands the native out error code and message pointer to NativeErrorHandler.Check, and
 * returns the native result only after that. The shared state is the set of static delegate
 * fields, one per entry point. Database and statement handles pass through as raw IntPtr values,
 * so the caller sequences open, prepare, bind, step, reset, finalize and close.
 */
namespace App.Geocoding
{

	using System;

	using System.Runtime.InteropServices;

	using System.Text;

	using Zennetia.GeoBase.Database;

	using Zennetia.GeoBase.Internal;

	/// <summary>
	/// All members that do work are static, and the shown code keeps no per-instance state.
	/// </summary>
	[GeneratedNative]
	internal class GeoBaseNative3
	{
		
		/// <summary>
		/// Each delegate field is tagged with the library name, the exported symbol and the cdecl
		/// calling convention, and is not assigned anywhere in this class. Every native signature
		/// ends with an out error code and an out message pointer, which the wrappers below pass to
		/// NativeErrorHandler.Check after every call.
		/// </summary>
		[NativeImport("geobase", EntryPoint="_interop_gbdb_open_v2", CallingConvention=CallingConvention.Cdecl)]
		private static OpenDelegate open;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_exec", CallingConvention=CallingConvention.Cdecl)]
		private static ExecuteDelegate execute;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_prepare", CallingConvention=CallingConvention.Cdecl)]
		private static PrepareDelegate prepare;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_bind_int", CallingConvention=CallingConvention.Cdecl)]
		private static BindIntDelegate bindInt;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_bind_int64", CallingConvention=CallingConvention.Cdecl)]
		private static BindInt64Delegate bindInt64;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_bind_double", CallingConvention=CallingConvention.Cdecl)]
		private static BindDoubleDelegate bindDouble;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_bind_blob", CallingConvention=CallingConvention.Cdecl)]
		private static BindBlobDelegate bindBlob;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_bind_text", CallingConvention=CallingConvention.Cdecl)]
		private static BindTextDelegate bindText;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_bind_null", CallingConvention=CallingConvention.Cdecl)]
		private static BindNullDelegate bindNull;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_binds_blob", CallingConvention=CallingConvention.Cdecl)]
		private static BindBlobByNameDelegate bindBlobByName;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_binds_int", CallingConvention=CallingConvention.Cdecl)]
		private static BindIntByNameDelegate bindIntByName;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_binds_int64", CallingConvention=CallingConvention.Cdecl)]
		private static BindInt64ByNameDelegate bindInt64ByName;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_binds_double", CallingConvention=CallingConvention.Cdecl)]
		private static BindDoubleByNameDelegate bindDoubleByName;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_binds_text", CallingConvention=CallingConvention.Cdecl)]
		private static BindTextByNameDelegate bindTextByName;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_binds_null", CallingConvention=CallingConvention.Cdecl)]
		private static BindNullByNameDelegate bindNullByName;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_step", CallingConvention=CallingConvention.Cdecl)]
		private static StepDelegate step;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_reset", CallingConvention=CallingConvention.Cdecl)]
		private static ResetDelegate reset;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_errmsg", CallingConvention=CallingConvention.Cdecl)]
		private static ErrorMessageDelegate errorMessage;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_finalize", CallingConvention=CallingConvention.Cdecl)]
		private static FinalizeDelegate finalizeStatement;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_column_count", CallingConvention=CallingConvention.Cdecl)]
		private static ColumnCountDelegate columnCount;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_column_bytes", CallingConvention=CallingConvention.Cdecl)]
		private static ColumnBytesDelegate columnBytes;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_column_blob", CallingConvention=CallingConvention.Cdecl)]
		private static ColumnBlobDelegate columnBlob;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_column_traffic", CallingConvention=CallingConvention.Cdecl)]
		private static ColumnTrafficDelegate columnTraffic;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_column_name", CallingConvention=CallingConvention.Cdecl)]
		private static ColumnNameDelegate columnName;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_column_type", CallingConvention=CallingConvention.Cdecl)]
		private static ColumnTypeDelegate columnType;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_column_int", CallingConvention=CallingConvention.Cdecl)]
		private static ColumnIntDelegate columnInt;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_column_int64", CallingConvention=CallingConvention.Cdecl)]
		private static ColumnInt64Delegate columnInt64;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_column_double", CallingConvention=CallingConvention.Cdecl)]
		private static ColumnDoubleDelegate columnDouble;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_column_text", CallingConvention=CallingConvention.Cdecl)]
		private static ColumnTextDelegate columnText;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_close", CallingConvention=CallingConvention.Cdecl)]
		private static CloseDelegate close;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_last_insert_rowid", CallingConvention=CallingConvention.Cdecl)]
		private static LastInsertRowIdDelegate lastInsertRowId;
		
		[NativeImport("geobase", EntryPoint="_interop_gbdb_total_changes", CallingConvention=CallingConvention.Cdecl)]
		private static TotalChangesDelegate totalChanges;
		
		/// <summary>
		/// The static constructor runs NativeMethods.EnsureLoaded before the first static member of
		/// this type is used, so any library loading it triggers happens before any wrapper body
		/// executes.
		/// </summary>
		static GeoBaseNative3()
		{
			NativeMethods.EnsureLoaded();
		}
		
		/// <summary>
		/// Does nothing beyond object creation, since every wrapper is static.
		/// </summary>
		public GeoBaseNative3()
		{
		}
		
		/// <summary>
		/// Called first in every wrapper, so a load failure recorded in Settings.LoadError surfaces
		/// as that exception at each call site rather than as a call through a delegate field that
		/// was never set.
		/// </summary>
		private static void EnsureLoaded()
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				// Rethrows the stored exception object itself. Every failing call therefore sees
				// the same instance, and its stack trace is replaced at this throw.
				throw Zennetia.GeoBase.Settings.LoadError;
			}
		}
		
		/// <summary>
		/// Opens a database and writes the native handle into the caller's ref variable. The
		/// SqliteResult is returned only after the error check, so the caller reads the handle
		/// after both the call and the check have completed.
		/// </summary>
		internal static unsafe SqliteResult OpenDatabase(string filename, ref IntPtr handle, DBOpenFlags flags, IntPtr vfs)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			// Appending "\0" gives the native side a C-style terminator. For example, "a.db"
			// becomes 5 bytes, the last one zero. A null filename concatenates to "\0", which is a
			// single zero byte, so the native side receives an empty string rather than a null
			// pointer. The buffer is pinned only inside this block, so the pointer is valid only
			// for the duration of the call.
			fixed (byte* name = Encoding.UTF8.GetBytes(filename + "\0"))
			{
				// The vfs pointer and flags pass through unchanged. The out error and message are
				// filled by the native side independently of the returned result code.
				SqliteResult result = open(name, ref handle, flags, vfs, out error, out message);
				// Runs before the return, so whatever Check does with a nonzero error takes effect
				// before the caller sees the result.
				NativeErrorHandler.Check(error, message);
				return result;
			}
		}
		
		/// <summary>
		/// Runs SQL text directly against an open handle, with a results callback and an extra
		/// pointer passed through untouched. Native error text comes back through errorText as a
		/// raw pointer, which the caller must read.
		/// </summary>
		internal static unsafe SqliteResult Execute(IntPtr handle, string sql, SL_ReturnResults results, IntPtr unused, ref IntPtr errorText)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			// Same encoding as the filename: the SQL is converted to UTF-8 and terminated with a
			// zero byte, then pinned only while the native call runs.
			fixed (byte* text = Encoding.UTF8.GetBytes(sql + "\0"))
			{
				SqliteResult result = execute(handle, text, results, unused, ref errorText, out error, out message);
				NativeErrorHandler.Check(error, message);
				return result;
			}
		}
		
		/// <summary>
		/// Compiles SQL into a statement handle, which is written into the statement ref. The
		/// caller must later finalize it with FinalizeStatement.
		/// </summary>
		internal static unsafe SqliteResult Prepare(IntPtr db, string sql, int byteCount, ref IntPtr statement, IntPtr tail)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			// byteCount is passed through as given and is not derived from this buffer. A
			// non-ASCII string such as "é" has a string Length of 1 but encodes to 2 UTF-8 bytes
			// plus the terminator, so any count the caller supplies must relate to the encoded
			// bytes, not to string.Length.
			fixed (byte* text = Encoding.UTF8.GetBytes(sql + "\0"))
			{
				// The tail argument passes through unchanged. The shown signature types it as a
				// pointer to a char pointer, but this wrapper never reads back any remaining SQL.
				SqliteResult result = prepare(db, text, byteCount, ref statement, tail, out error, out message);
				NativeErrorHandler.Check(error, message);
				return result;
			}
		}
		
		/// <summary>
		/// Binds an integer to a parameter by index. The index and value go to the native side
		/// untouched, and this method does no range checking.
		/// </summary>
		internal static SqliteResult BindInt(IntPtr statement, int index, int value)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			SqliteResult result = bindInt(statement, index, value, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		internal static SqliteResult BindInt64(IntPtr statement, int index, long value)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			SqliteResult result = bindInt64(statement, index, value, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		internal static SqliteResult BindDouble(IntPtr statement, int index, double value)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			SqliteResult result = bindDouble(statement, index, value, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// The managed array is marshalled by the delegate's default marshalling. length and the
		/// destructor pointer pass through as given, so the caller must keep length within the
		/// array's bounds.
		/// </summary>
		internal static SqliteResult BindBlob(IntPtr statement, int index, byte[] data, int length, IntPtr destructor)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			SqliteResult result = bindBlob(statement, index, data, length, destructor, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Unlike the name-based methods, the text value arrives as an IntPtr already encoded by
		/// the caller. The caller owns that buffer and must keep it valid for as long as the native
		/// side needs it, because this method neither copies nor pins it.
		/// </summary>
		internal static SqliteResult BindText(IntPtr statement, int index, IntPtr utf8Value, int length)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			SqliteResult result = bindText(statement, index, utf8Value, length, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		internal static SqliteResult BindNull(IntPtr statement, int index)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			SqliteResult result = bindNull(statement, index, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// The name-based binds encode only the parameter name. Like the SQL above, the name is
		/// turned into null-terminated UTF-8 and pinned just for the call. The blob data, length
		/// and destructor are handled as in BindBlob.
		/// </summary>
		internal static unsafe SqliteResult BindBlobByName(IntPtr statement, string name, byte[] data, int length, IntPtr destructor)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			// A null name becomes a single zero byte, which the native side sees as an empty name
			// rather than a null pointer.
			fixed (byte* colname = Encoding.UTF8.GetBytes(name + "\0"))
			{
				SqliteResult result = bindBlobByName(statement, colname, data, length, destructor, out error, out message);
				NativeErrorHandler.Check(error, message);
				return result;
			}
		}
		
		internal static unsafe SqliteResult BindIntByName(IntPtr statement, string name, int value)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			fixed (byte* colname = Encoding.UTF8.GetBytes(name + "\0"))
			{
				SqliteResult result = bindIntByName(statement, colname, value, out error, out message);
				NativeErrorHandler.Check(error, message);
				return result;
			}
		}
		
		internal static unsafe SqliteResult BindInt64ByName(IntPtr statement, string name, long value)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			fixed (byte* colname = Encoding.UTF8.GetBytes(name + "\0"))
			{
				SqliteResult result = bindInt64ByName(statement, colname, value, out error, out message);
				NativeErrorHandler.Check(error, message);
				return result;
			}
		}
		
		internal static unsafe SqliteResult BindDoubleByName(IntPtr statement, string name, double value)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			fixed (byte* colname = Encoding.UTF8.GetBytes(name + "\0"))
			{
				SqliteResult result = bindDoubleByName(statement, colname, value, out error, out message);
				NativeErrorHandler.Check(error, message);
				return result;
			}
		}
		
		/// <summary>
		/// Combines both conventions: the name is encoded and pinned here, while the value is a
		/// caller-owned UTF-8 pointer whose length n passes through as given.
		/// </summary>
		internal static unsafe SqliteResult BindTextByName(IntPtr statement, string name, IntPtr utf8Value, int length)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			fixed (byte* colname = Encoding.UTF8.GetBytes(name + "\0"))
			{
				SqliteResult result = bindTextByName(statement, colname, utf8Value, length, out error, out message);
				NativeErrorHandler.Check(error, message);
				return result;
			}
		}
		
		internal static unsafe SqliteResult BindNullByName(IntPtr statement, string name)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			fixed (byte* colname = Encoding.UTF8.GetBytes(name + "\0"))
			{
				SqliteResult result = bindNullByName(statement, colname, out error, out message);
				NativeErrorHandler.Check(error, message);
				return result;
			}
		}
		
		/// <summary>
		/// Advances a prepared statement by one step. The returned SqliteResult is how the caller
		/// tells whether a row is available or execution has finished.
		/// </summary>
		internal static SqliteResult Step(IntPtr statement)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			SqliteResult result = step(statement, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Resets a statement so it can be stepped again. Bindings are not touched by this wrapper,
		/// so the caller must rebind or keep them as needed.
		/// </summary>
		internal static SqliteResult Reset(IntPtr statement)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			SqliteResult result = reset(statement, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Returns a raw pointer to the native error text for a database handle. The caller must
		/// decode it, and this method does not copy the text or take ownership of it.
		/// </summary>
		internal static IntPtr ErrorMessage(IntPtr db)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			IntPtr result = errorMessage(db, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Releases a statement handle obtained from Prepare. After this call the caller must not
		/// pass that handle to any other wrapper here.
		/// </summary>
		internal static SqliteResult FinalizeStatement(IntPtr statement)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			SqliteResult result = finalizeStatement(statement, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Returns how many columns the prepared statement produces, which bounds the column
		/// indexes the column readers below should receive.
		/// </summary>
		internal static int ColumnCount(IntPtr statement)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			int result = columnCount(statement, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Returns the byte size of the current value in a column. Pair it with ColumnBlob or
		/// ColumnText to know how many bytes to read from the returned pointer.
		/// </summary>
		internal static int ColumnBytes(IntPtr statement, int column)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			int result = columnBytes(statement, column, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Returns a pointer into native memory for the column value without copying it, so the
		/// caller must read it before the statement moves on.
		/// </summary>
		internal static IntPtr ColumnBlob(IntPtr statement, int column)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			IntPtr result = columnBlob(statement, column, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Passes time and timeTwo through as single bytes to a native column reader and returns
		/// its int result unchanged.
		/// </summary>
		internal static int ColumnTraffic(IntPtr statement, int column, byte time, byte timeTwo)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			int result = columnTraffic(statement, column, time, timeTwo, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Returns a raw pointer to the column name, which the caller must decode. This wrapper
		/// neither copies nor frees it.
		/// </summary>
		internal static IntPtr ColumnName(IntPtr statement, int column)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			IntPtr result = columnName(statement, column, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Returns the column's storage type as the SL_DataType enum, so the caller can choose
		/// which typed reader to call.
		/// </summary>
		internal static SL_DataType ColumnType(IntPtr statement, int column)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			SL_DataType result = columnType(statement, column, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		internal static int ColumnInt(IntPtr statement, int column)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			int result = columnInt(statement, column, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// The 64-bit value comes back through a ref parameter instead of a return value. The
		/// caller's variable is overwritten in place, and its prior value is also passed in to the
		/// native side.
		/// </summary>
		internal static void ColumnInt64(IntPtr statement, int column, ref long value)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			columnInt64(statement, column, ref value, out error, out message);
			NativeErrorHandler.Check(error, message);
		}
		
		/// <summary>
		/// Same ref convention as ColumnInt64. The double is written into the caller's variable
		/// rather than returned.
		/// </summary>
		internal static void ColumnDouble(IntPtr statement, int column, ref double value)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			columnDouble(statement, column, ref value, out error, out message);
			NativeErrorHandler.Check(error, message);
		}
		
		/// <summary>
		/// Returns a pointer to the column text in native memory. Use ColumnBytes for its length,
		/// and decode it before the statement advances.
		/// </summary>
		internal static IntPtr ColumnText(IntPtr statement, int column)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			IntPtr result = columnText(statement, column, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Closes a database handle and returns a plain int rather than SqliteResult. After this
		/// call the caller must not reuse the handle.
		/// </summary>
		internal static int Close(IntPtr db)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			int result = close(db, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// Writes the last inserted row id into the caller's variable through a ref parameter, the
		/// same way the 64-bit column reader does.
		/// </summary>
		internal static void LastInsertRowId(IntPtr db, ref long rowId)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			lastInsertRowId(db, ref rowId, out error, out message);
			NativeErrorHandler.Check(error, message);
		}
		
		/// <summary>
		/// Returns the native change count for the database handle as an int. The value is passed
		/// through unchanged.
		/// </summary>
		internal static int TotalChanges(IntPtr db)
		{
			EnsureLoaded();
			GBError error;
			IntPtr message;
			int result = totalChanges(db, out error, out message);
			NativeErrorHandler.Check(error, message);
			return result;
		}
		
		/// <summary>
		/// The delegate types mirror the native signatures. Each NativeType attribute records the
		/// C-side type of a parameter, and pointer parameters typed as byte* are what make these
		/// delegates unsafe.
		/// </summary>
		private unsafe delegate SqliteResult BindNullByNameDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, byte* _colname, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate SqliteResult ResetDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private unsafe delegate SqliteResult BindIntByNameDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, byte* _colname, int val, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		/// <summary>
		/// The parameter named minus_1 carries the destructor pointer that BindBlob and
		/// BindBlobByName forward unchanged.
		/// </summary>
		private unsafe delegate SqliteResult BindBlobByNameDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, byte* _colname, byte[] data, int len, IntPtr minus_1, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate void ColumnInt64Delegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, [NativeType("sqlite_int64")] ref long val, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate int ColumnBytesDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		/// <summary>
		/// The handle is passed by ref so the native side can write the new database handle back
		/// into the caller's variable.
		/// </summary>
		private unsafe delegate SqliteResult OpenDelegate(byte* _filename, [NativeType("sqlite3*")] ref IntPtr handle, [NativeType("int")] DBOpenFlags flags, [NativeType("const char*")] IntPtr Zero, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		/// <summary>
		/// The statement is passed by ref so the native side can write the compiled statement
		/// handle back. nByte travels as a plain int.
		/// </summary>
		private unsafe delegate SqliteResult PrepareDelegate([NativeType("sqlite3*")] IntPtr db, byte* _sql, int nByte, [NativeType("sqlite3_stmt*")] ref IntPtr stmt, [NativeType("const char**")] IntPtr NotNeeded, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate SqliteResult FinalizeDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate IntPtr ColumnNameDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate SqliteResult BindIntDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, int val, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private unsafe delegate SqliteResult BindInt64ByNameDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, byte* _colname, long val, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate SqliteResult BindTextDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, [NativeType("const char*")] IntPtr utf8val, int n, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate int ColumnTrafficDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, byte time, byte timeTwo, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate SqliteResult BindBlobDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, byte[] data, int len, IntPtr minus_1, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate int ColumnCountDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate int ColumnIntDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate int TotalChangesDelegate([NativeType("sqlite3*")] IntPtr db, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate IntPtr ErrorMessageDelegate([NativeType("sqlite3*")] IntPtr db, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate SqliteResult BindDoubleDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, double val, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate IntPtr ColumnBlobDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private unsafe delegate SqliteResult BindTextByNameDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, byte* _colname, [NativeType("const char*")] IntPtr utf8val, int n, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate SqliteResult StepDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private unsafe delegate SqliteResult BindDoubleByNameDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, byte* _colname, double val, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate SqliteResult BindNullDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate int CloseDelegate([NativeType("sqlite3*")] IntPtr db, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate SL_DataType ColumnTypeDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int iCol, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate IntPtr ColumnTextDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate SqliteResult BindInt64Delegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, long val, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		/// <summary>
		/// Shares the ref long convention with ColumnInt64Delegate, where the value travels back
		/// through the parameter instead of the return type.
		/// </summary>
		private delegate void LastInsertRowIdDelegate([NativeType("sqlite3*")] IntPtr db, [NativeType("sqlite_int64")] ref long rowid, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		/// <summary>
		/// err is a ref IntPtr, so the native side can hand back an error text pointer, which
		/// Execute returns to its caller through errorText.
		/// </summary>
		private unsafe delegate SqliteResult ExecuteDelegate([NativeType("sqlite3*")] IntPtr handle, byte* _sql, SL_ReturnResults res, IntPtr unused, [NativeType("char*")] ref IntPtr err, out GBError delegateError, out IntPtr delegateErrorMessage);
		
		private delegate void ColumnDoubleDelegate([NativeType("sqlite3_stmt*")] IntPtr stmt, int col, ref double value, out GBError delegateError, out IntPtr delegateErrorMessage);
	}
}
