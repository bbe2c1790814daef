/*
 * Exposes the native geobase R*-tree functions to managed code as static internal methods. Each
 * native function is reached through a static delegate field bound to a named export with the
 * cdecl convention, and the static constructor calls NativeMethods.EnsureLoaded first. Every
 * wrapper follows the same steps. It throws Settings.LoadError if loading failed. Otherwise it
 * invokes the delegate with two trailing out parameters for a native error code and a message
 * pointer, passes those to NativeErrorHandler.Process, and returns the native integer result where
 * there is one. Tree handles are plain IntPtr values that callers keep and pass back in.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Zennetia.GeoBase;
using Zennetia.GeoBase.IO;
using Zennetia.GeoBase.Internal;

#pragma warning disable 1591

namespace App.Geocoding
{
	[GeneratedNative]
	internal class NativeRStarTree
	{
		/// <summary>
		/// Each delegate mirrors one native signature, and the NativeType tags name the C type each
		/// argument maps to. Every signature ends with the out error code and out message pointer
		/// that the wrappers hand to NativeErrorHandler.Process.
		/// </summary>
		delegate void NoRStarTreeDelegate( [NativeType( "RSTREE" )] ref IntPtr rStarTree, out GBError delegateError, out IntPtr delegateErrorMessage );

		/// <summary>
		/// Strings cross as byte arrays, which the wrappers build as UTF-8 with a trailing zero
		/// byte; flags such as unique are passed as plain ints.
		/// </summary>
		delegate int CreateRStarTreeDelegate( [NativeType( "char *" )] byte[] _name, int pagelen, [NativeType( "int" )] int unique, out GBError delegateError, out IntPtr delegateErrorMessage );

		delegate int OpenRStarTreeDelegate( [NativeType( "RSTREE" )] ref IntPtr rStarTree, [NativeType( "char *" )] byte[] _name, [NativeType( "int" )] int read_only, out GBError delegateError, out IntPtr delegateErrorMessage );

		/// <summary>
		/// The bounds and payload are passed by reference as the managed RStarTree.typrect and
		/// typinfo structs. The inserted argument is a ref int mapped to the native boolean, so the
		/// call can report back through it.
		/// </summary>
		delegate int InsertRecordDelegate( [NativeType( "RSTREE" )] IntPtr rstree, [NativeType( "typinterval" )] ref RStarTree.typrect bounds, [NativeType( "typinfo" )] ref RStarTree.typinfo data, [NativeType( "boolean" )] ref int inserted, out GBError delegateError, out IntPtr delegateErrorMessage );

		delegate int CloseRStarTreeDelegate( [NativeType( "RSTREE" )] ref IntPtr handle, out GBError delegateError, out IntPtr delegateErrorMessage );

		/// <summary>
		/// Takes two query rectangles, three callbacks and an opaque pointer; the callbacks are
		/// managed delegates that the native query can call into while it runs.
		/// </summary>
		delegate int RegionQueryDelegate( [NativeType( "RSTREE" )] IntPtr rst, [NativeType( "typinterval" )] ref RStarTree.typrect queryrect1, [NativeType( "typinterval" )] ref RStarTree.typrect queryrect2, [NativeType( "DirQueryProc" )] RStarTree.DirQueryProc DirQuery, [NativeType( "DataQueryProc" )] RStarTree.DataQueryProc DatQuery, [NativeType( "QueryManageProc" )] RStarTree.QueryManageProc Manage, [NativeType( "void *" )] IntPtr pointer, out GBError delegateError, out IntPtr delegateErrorMessage );

		delegate int AllRectQueryDelegate( [NativeType( "RSTREE" )] IntPtr rst, [NativeType( "RectQueryManageProc" )] RStarTree.RectQueryManageProc ManageProc, [NativeType( "void *" )] IntPtr buf, out GBError delegateError, out IntPtr delegateErrorMessage );

		delegate int AllQueryDelegate( [NativeType( "RSTREE" )] IntPtr rstree, [NativeType( "QueryManageProc" )] RStarTree.QueryManageProc ManageProc, [NativeType( "void *" )] IntPtr buf, out GBError delegateError, out IntPtr delegateErrorMessage );

		delegate int RemoveRStarTreeDelegate( [NativeType( "char *" )] byte[] _name, out GBError delegateError, out IntPtr delegateErrorMessage );

		/// <summary>
		/// The NativeImport attribute ties each static delegate field to a geobase export and the
		/// cdecl convention; the wrappers below invoke only these fields.
		/// </summary>
		[NativeImport( "geobase", EntryPoint = "_interop_NoRSTree", CallingConvention = CallingConvention.Cdecl )]
		static NoRStarTreeDelegate noRSTree;

		[NativeImport( "geobase", EntryPoint = "_interop_CreateRST", CallingConvention = CallingConvention.Cdecl )]
		static CreateRStarTreeDelegate createRST;

		[NativeImport( "geobase", EntryPoint = "_interop_OpenRST", CallingConvention = CallingConvention.Cdecl )]
		static OpenRStarTreeDelegate openRST;

		[NativeImport( "geobase", EntryPoint = "_interop_InsertRecord", CallingConvention = CallingConvention.Cdecl )]
		static InsertRecordDelegate insertRecord;

		[NativeImport( "geobase", EntryPoint = "_interop_CloseRST", CallingConvention = CallingConvention.Cdecl )]
		static CloseRStarTreeDelegate closeRST;

		[NativeImport( "geobase", EntryPoint = "_interop_RegionQuery", CallingConvention = CallingConvention.Cdecl )]
		static RegionQueryDelegate regionQuery;

		[NativeImport( "geobase", EntryPoint = "_interop_AllRectQuery", CallingConvention = CallingConvention.Cdecl )]
		static AllRectQueryDelegate allRectQuery;

		[NativeImport( "geobase", EntryPoint = "_interop_AllQuery", CallingConvention = CallingConvention.Cdecl )]
		static AllQueryDelegate allQuery;

		[NativeImport( "geobase", EntryPoint = "_interop_RemoveRST", CallingConvention = CallingConvention.Cdecl )]
		static RemoveRStarTreeDelegate removeRST;

		/// <summary>
		/// A static constructor runs before the first access to any static member, so the native
		/// library load is attempted before any wrapper touches a delegate field.
		/// </summary>
		static NativeRStarTree()
		{
			NativeMethods.EnsureLoaded();
		}

		/// <summary>
		/// Passes the handle by reference to the native free routine, which can overwrite the
		/// caller's variable. Nothing is returned, so a failure shows up only through
		/// NativeErrorHandler.Process or a thrown Settings.LoadError.
		/// </summary>
		internal static void FreeRStarTree( ref IntPtr rStarTree )
		{
			// If loading failed earlier, the stored exception is rethrown and no native call is
			// made; each wrapper repeats this check.
			if( Settings.LoadError == null )
			{
				try
				{
					GBError delegateError;
					IntPtr delegateErrorMessage;
					noRSTree.Invoke( ref rStarTree, out delegateError, out delegateErrorMessage );
					NativeErrorHandler.Process( delegateError, delegateErrorMessage );
				}
				finally
				{
				}
			}
			else
			{
				throw Settings.LoadError;
			}
		}

		/// <summary>
		/// Creates a tree under the given name with the given page length and unique flag, and
		/// returns the native status unchanged.
		/// </summary>
		internal static int CreateRStarTree( string _name, int pagelen, int unique )
		{
			if( Settings.LoadError == null )
			{
				try
				{
					int _CreateRST_retval = 0;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					// Appending '\0' before encoding gives a null-terminated UTF-8 buffer; for
					// example "roads" becomes six bytes, the last one zero.
					_CreateRST_retval = createRST.Invoke( Encoding.UTF8.GetBytes( _name + '\0' ), pagelen, unique, out delegateError, out delegateErrorMessage );
					// The error outputs are handled right after the call and before the return, on
					// every path that reaches the native function.
					NativeErrorHandler.Process( delegateError, delegateErrorMessage );
					return _CreateRST_retval;
				}
				finally
				{
				}
			}
			else
			{
				throw Settings.LoadError;
			}
		}

		/// <summary>
		/// Opens an existing tree by name. The handle is passed by reference so the native side can
		/// write the opened handle into the caller's variable, and read_only is passed as an int
		/// flag.
		/// </summary>
		internal static int OpenRStarTree( ref IntPtr rStarTree, string _name, int read_only )
		{
			if( Settings.LoadError == null )
			{
				try
				{
					int _OpenRST_retval = 0;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_OpenRST_retval = openRST.Invoke( ref rStarTree, Encoding.UTF8.GetBytes( _name + '\0' ), read_only, out delegateError, out delegateErrorMessage );
					NativeErrorHandler.Process( delegateError, delegateErrorMessage );
					return _OpenRST_retval;
				}
				finally
				{
				}
			}
			else
			{
				throw Settings.LoadError;
			}
		}

		/// <summary>
		/// Inserts one record with the given bounds. Both structs and inserted are passed by
		/// reference, so the native call can write to all three and the caller sees the changes.
		/// </summary>
		internal static int InsertRecord( IntPtr rstree, ref RStarTree.typrect bounds, ref RStarTree.typinfo data, ref int inserted )
		{
			if( Settings.LoadError == null )
			{
				try
				{
					int _InsertRecord_retval = 0;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_InsertRecord_retval = insertRecord.Invoke( rstree, ref bounds, ref data, ref inserted, out delegateError, out delegateErrorMessage );
					NativeErrorHandler.Process( delegateError, delegateErrorMessage );
					return _InsertRecord_retval;
				}
				finally
				{
				}
			}
			else
			{
				throw Settings.LoadError;
			}
		}

		/// <summary>
		/// Closes the tree whose handle is passed by reference, which lets the native side reset
		/// the caller's variable.
		/// </summary>
		internal static int CloseRStarTree( ref IntPtr handle )
		{
			if( Settings.LoadError == null )
			{
				try
				{
					int _CloseRST_retval = 0;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_CloseRST_retval = closeRST.Invoke( ref handle, out delegateError, out delegateErrorMessage );
					NativeErrorHandler.Process( delegateError, delegateErrorMessage );
					return _CloseRST_retval;
				}
				finally
				{
				}
			}
			else
			{
				throw Settings.LoadError;
			}
		}

		/// <summary>
		/// Nothing is collected here: the three callbacks and the pointer go straight to the native
		/// query, and only its integer status comes back.
		/// </summary>
		internal static int RegionQuery( IntPtr rst, ref RStarTree.typrect queryrect1, ref RStarTree.typrect queryrect2, RStarTree.DirQueryProc DirQuery, RStarTree.DataQueryProc DatQuery, RStarTree.QueryManageProc Manage, IntPtr pointer )
		{
			if( Settings.LoadError == null )
			{
				try
				{
					int _RegionQuery_retval = 0;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					// The delegates are parameters of this method, so they stay reachable at least
					// until the native call returns.
					_RegionQuery_retval = regionQuery.Invoke( rst, ref queryrect1, ref queryrect2, DirQuery, DatQuery, Manage, pointer, out delegateError, out delegateErrorMessage );
					NativeErrorHandler.Process( delegateError, delegateErrorMessage );
					return _RegionQuery_retval;
				}
				finally
				{
				}
			}
			else
			{
				throw Settings.LoadError;
			}
		}

		/// <summary>
		/// Passes ManageProc and buf unchanged to the native all-rectangle query and returns its
		/// status.
		/// </summary>
		internal static int AllRectQuery( IntPtr rst, RStarTree.RectQueryManageProc ManageProc, IntPtr buf )
		{
			if( Settings.LoadError == null )
			{
				try
				{
					int _AllRectQuery_retval = 0;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_AllRectQuery_retval = allRectQuery.Invoke( rst, ManageProc, buf, out delegateError, out delegateErrorMessage );
					NativeErrorHandler.Process( delegateError, delegateErrorMessage );
					return _AllRectQuery_retval;
				}
				finally
				{
				}
			}
			else
			{
				throw Settings.LoadError;
			}
		}

		/// <summary>
		/// Same as AllRectQuery, except that it uses the QueryManageProc callback type.
		/// </summary>
		internal static int AllQuery( IntPtr rstree, RStarTree.QueryManageProc ManageProc, IntPtr buf )
		{
			if( Settings.LoadError == null )
			{
				try
				{
					int _AllQuery_retval = 0;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_AllQuery_retval = allQuery.Invoke( rstree, ManageProc, buf, out delegateError, out delegateErrorMessage );
					NativeErrorHandler.Process( delegateError, delegateErrorMessage );
					return _AllQuery_retval;
				}
				finally
				{
				}
			}
			else
			{
				throw Settings.LoadError;
			}
		}

		/// <summary>
		/// Removes a tree by name, using the same null-terminated UTF-8 encoding as create and
		/// open; no handle is involved.
		/// </summary>
		internal static int RemoveRStarTree( string _name )
		{
			if( Settings.LoadError == null )
			{
				try
				{
					int _RemoveRST_retval = 0;
					GBError delegateError;
					IntPtr delegateErrorMessage;
					_RemoveRST_retval = removeRST.Invoke( Encoding.UTF8.GetBytes( _name + '\0' ), out delegateError, out delegateErrorMessage );
					NativeErrorHandler.Process( delegateError, delegateErrorMessage );
					return _RemoveRST_retval;
				}
				finally
				{
				}
			}
			else
			{
				throw Settings.LoadError;
			}
		}
	}
}
