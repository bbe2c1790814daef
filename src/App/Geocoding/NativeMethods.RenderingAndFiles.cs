/*
 * Forwards managed calls to native entry points brought in through the static import of
 * GpcWrapper: regex matching, polygon clipping, 8-bpp conversion, coordinate lookup, masks,
 * mappers, a VM built from bytes, and gbfs file calls. Every wrapper runs the same sequence:
 * rethrow Settings.LoadError if it is set, call the native function with out error and context,
 * hand both to NativeErrorChecker.CheckError, then return any result. These methods keep no
 * managed state of their own. Native state lives behind the IntPtr handles the native side returns
 * and later takes back as a first argument.
 */
using App.Geocoding;
using Zennetia.GeoBase.Internal;
using System;
using System.Drawing.Imaging;
using Zennetia.GeoBase;
using static Zennetia.GeoBase.GpcWrapper;
using Zennetia.GeoBase.ImageUtils;


namespace App.Geocoding {
	internal partial class NativeMethods {

		/// <summary>
		/// Passes both strings to geoBaseRegexMatch and returns its int unchanged.
		/// </summary>
		internal static unsafe int ProcessStringPair(string first, string second) {
			// The check comes before any marshalling or native call. If loading failed, each
			// wrapper throws that same stored exception object instead of reaching a native
			// function.
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				int result__ = 0;
				GBError error;
				System.IntPtr errorContext;
				// Appending '\0' before encoding gives the native side a NUL-terminated UTF-8
				// buffer. For example, "ab" becomes the bytes 61 62 00, and "é" becomes two bytes
				// plus 00. A null string concatenated with '\0' yields "\0", so null arrives as an
				// empty string. The fixed statements pin both temporary arrays for the call.
				fixed (byte* p = System.Text.Encoding.UTF8.GetBytes(first + '\0'))
				fixed (byte* p2 = System.Text.Encoding.UTF8.GetBytes(second + '\0'))
				{
					// The pointers are valid only inside this fixed block, so the native call must
					// stay within it.
					result__ = geoBaseRegexMatch(p, p2, out error, out errorContext);
					// The status is checked before the result leaves the method; if CheckError
					// throws, result__ is never returned.
					NativeErrorChecker.CheckError(error, errorContext);
				}
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Passes the gb_string by value to gbToStringPointer and returns the pointer it gives,
		/// unchanged.
		/// </summary>
		internal static System.IntPtr GetStringHandle(GBMarshalHelper.gb_string value) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				System.IntPtr result__ = default(System.IntPtr);
				result__ = gbToStringPointer(value, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Differs from ClipPolygonsUnscaled only in taking mode and calling gpcPolygonClipThread
		/// instead of gpcPolygonClip. All three polygons are passed by ref, so the native side can
		/// write the output into result.
		/// </summary>
		internal static void ClipPolygons(int mode, Zennetia.GeoBase.GpcWrapper.GpcOperation operation, ref Zennetia.GeoBase.GpcWrapper.gpc_polygon subject, ref Zennetia.GeoBase.GpcWrapper.gpc_polygon clip, ref Zennetia.GeoBase.GpcWrapper.gpc_polygon result) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gpcPolygonClipThread(mode, operation, ref subject, ref clip, ref result, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Same as ClipPolygons without the mode argument, forwarding to gpcPolygonClip.
		/// </summary>
		internal static void ClipPolygonsUnscaled(Zennetia.GeoBase.GpcWrapper.GpcOperation operation, ref Zennetia.GeoBase.GpcWrapper.gpc_polygon subject, ref Zennetia.GeoBase.GpcWrapper.gpc_polygon clip, ref Zennetia.GeoBase.GpcWrapper.gpc_polygon result) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gpcPolygonClip(operation, ref subject, ref clip, ref result, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Forwards the polygon by ref to gpcFreePolygon, so any change the native side makes to
		/// the struct is visible to the caller.
		/// </summary>
		internal static void FreePolygon(ref Zennetia.GeoBase.GpcWrapper.gpc_polygon polygon) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gpcFreePolygon(ref polygon, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Passes bitmaps and states through as raw pointers to gbTo8Bpp, which writes the
		/// CompressorHandle through the ref argument. ReleaseCompressor takes that handle back by
		/// value.
		/// </summary>
		internal static void CompressImage(int x, int y, System.IntPtr bitmaps, System.IntPtr states, int index, ref Zennetia.GeoBase.ImageUtils.ImageCompressor.CompressorHandle result) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbTo8Bpp(x, y, bitmaps, states, index, ref result, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Forwards the handle to gbDeleteBitmap8Bpp.
		/// </summary>
		internal static void ReleaseCompressor(Zennetia.GeoBase.ImageUtils.ImageCompressor.CompressorHandle handle) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbDeleteBitmap8Bpp(handle, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Forwards to latLontoXY. The out IntPair is filled by the native call, which meets C#'s
		/// definite-assignment rule for out. The query is passed by ref.
		/// </summary>
		internal static void FindMapEntries(out IntPair result, uint left, uint top, bool option, ref Zennetia.GeoBase.MapQuery query) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				latLontoXY(out result, left, top, option, ref query, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Longitude comes before latitude here and in the call to latLonDegreesToXY. Both are
		/// double, so swapping them at a call site still compiles.
		/// </summary>
		internal static void FindMapEntriesByCoordinates(out IntPair result, double longitude, double latitude, bool option, ref Zennetia.GeoBase.MapQuery query) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				latLonDegreesToXY(out result, longitude, latitude, option, ref query, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Takes the same arguments as SetRouteValue but calls gbMaskTry and returns its int.
		/// </summary>
		internal static int GetRouteValue(System.IntPtr handle, int width, int height, int x, int y, int level, double value) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				int result__ = 0;
				result__ = gbMaskTry(handle, width, height, x, y, level, value, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Same argument list as GetRouteValue, forwarded to gbMaskPlace with no result.
		/// </summary>
		internal static void SetRouteValue(System.IntPtr handle, int width, int height, int x, int y, int level, double value) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbMaskPlace(handle, width, height, x, y, level, value, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Returns the IntPtr from gbCreateMask(width, height). The mask wrappers above and below
		/// take this kind of value as their handle.
		/// </summary>
		internal static System.IntPtr GetNamedHandle(int width, int height) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				System.IntPtr result__ = default(System.IntPtr);
				result__ = gbCreateMask(width, height, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Despite the name, this calls gbDestroyMask.
		/// </summary>
		internal static void CloseHandle(System.IntPtr handle) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbDestroyMask(handle, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Despite the name, this calls gbResetMask rather than gbDestroyMask; CloseHandle is the
		/// wrapper that reaches gbDestroyMask.
		/// </summary>
		internal static void DestroyHandle(System.IntPtr handle) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbResetMask(handle, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Returns the IntPtr from gbCreateAuxiliaryMapper for the given handle.
		/// </summary>
		internal static System.IntPtr GetHandleName(System.IntPtr handle) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				System.IntPtr result__ = default(System.IntPtr);
				result__ = gbCreateAuxiliaryMapper(handle, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Returns the int from gbGetAuxStreetLayer for the handle.
		/// </summary>
		internal static int GetHandleCount(System.IntPtr handle) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				int result__ = 0;
				result__ = gbGetAuxStreetLayer(handle, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Forwards the handle and flag to gbFreeMapper.
		/// </summary>
		internal static void SetHandleFlag(System.IntPtr handle, bool flag) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbFreeMapper(handle, flag, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Forwards the mapper and mode to gbFreeUp; ApplyMapperFreeUpMode is the counterpart that
		/// calls gbFreeUpVectorMapper.
		/// </summary>
		internal static void SetMapperFreeUpMode(System.IntPtr mapper, Zennetia.GeoBase.Internal.MapperFreeUpMode mode) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbFreeUp(mapper, mode, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Forwards the handle and bool to gbFreeVectorMapper.
		/// </summary>
		internal static void SetHandleEnabled(System.IntPtr handle, bool enabled) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbFreeVectorMapper(handle, enabled, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Forwards to gbFreeUpVectorMapper with the same argument shape as SetMapperFreeUpMode.
		/// </summary>
		internal static void ApplyMapperFreeUpMode(System.IntPtr mapper, Zennetia.GeoBase.Internal.MapperFreeUpMode mode) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbFreeUpVectorMapper(mapper, mode, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Passes target first and mapper second to gbDoBlt. Both are IntPtr, so the compiler will
		/// not catch them swapped.
		/// </summary>
		internal static void AttachHandle(System.IntPtr target, System.IntPtr mapper) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbDoBlt(target, mapper, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// The length is passed separately and not taken from buffer.Length. A 100-byte array with
		/// length 40 hands geoBaseVMCreate the array together with 40.
		/// </summary>
		internal static System.IntPtr LoadFromBytes(byte[] buffer, int length) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				System.IntPtr result__ = default(System.IntPtr);
				result__ = geoBaseVMCreate(buffer, length, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Forwards the handle from LoadFromBytes-style creation to geoBaseVMDestroy.
		/// </summary>
		internal static void ReleaseBuffer(System.IntPtr buffer) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				geoBaseVMDestroy(buffer, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Returns the IntPtr from geoBaseVMGetTimeMeasurements unchanged; this wrapper does not
		/// read or copy what it points to.
		/// </summary>
		internal static System.IntPtr GetBufferData(System.IntPtr buffer) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				System.IntPtr result__ = default(System.IntPtr);
				result__ = geoBaseVMGetTimeMeasurements(buffer, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Returns the int from geoBaseWarningCount for the same kind of handle that GetStringArray
		/// reads.
		/// </summary>
		internal static int GetBufferLength(System.IntPtr buffer) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				int result__ = 0;
				result__ = geoBaseWarningCount(buffer, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Returns the raw char** from geoBaseGetWarnings. In C#, char is a 16-bit UTF-16 unit, so
		/// each element points to 16-bit characters.
		/// </summary>
		internal static unsafe char** GetStringArray(System.IntPtr buffer) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				char** result__ = default(char**);
				result__ = geoBaseGetWarnings(buffer, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Forwards the OptionKind value to setGetPostcodeSplitterFunction.
		/// </summary>
		internal static void ApplyOption(LocationTrie.OptionKind option) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				setGetPostcodeSplitterFunction(option, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// The name is sent NUL-terminated in UTF-8, as in ProcessStringPair, so a null name
		/// becomes an empty string. The handle from gbfsOpen is returned as is.
		/// </summary>
		internal static unsafe System.IntPtr OpenNamedResource(string name) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				System.IntPtr result__ = default(System.IntPtr);
				fixed (byte* p = System.Text.Encoding.UTF8.GetBytes(name + '\0'))
				{
					result__ = gbfsOpen(p, out error, out errorContext);
					NativeErrorChecker.CheckError(error, errorContext);
				}
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Forwards the resource handle to gbfsClose.
		/// </summary>
		internal static void CloseResource(System.IntPtr resource) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbfsClose(resource, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Passes the destination pointer and max to gbfsRead and returns its uint. The wrapper
		/// itself does not check value or bound the count.
		/// </summary>
		internal static uint GetResourceValue(System.IntPtr resource, System.IntPtr value, uint max) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				uint result__ = 0;
				result__ = gbfsRead(resource, value, max, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Forwards index and width to gbfsSeek. Index is uint while width is int.
		/// </summary>
		internal static void SetResourceValue(System.IntPtr resource, uint index, int width) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				gbfsSeek(resource, index, width, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
			}
			finally {
			}
		}

		
		/// <summary>
		/// Returns the uint from gbfsTell for the resource.
		/// </summary>
		internal static uint GetResourceFlags(System.IntPtr resource) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				uint result__ = 0;
				result__ = gbfsTell(resource, out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Encodes the name like OpenNamedResource and returns the uint from gbfsFileExists
		/// unchanged.
		/// </summary>
		internal static unsafe uint ParseResourceId(string name) {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				uint result__ = 0;
				fixed (byte* p = System.Text.Encoding.UTF8.GetBytes(name + '\0'))
				{
					result__ = gbfsFileExists(p, out error, out errorContext);
					NativeErrorChecker.CheckError(error, errorContext);
				}
				return result__;
			}
			finally {
			}
		}

		
		/// <summary>
		/// Returns the uint from geoBaseGetVersion, still subject to the LoadError check and error
		/// handling like every other wrapper.
		/// </summary>
		internal static uint GetLibraryVersion() {
			if (Settings.LoadError != null) throw Settings.LoadError;
			try {
				GBError error;
				System.IntPtr errorContext;
				uint result__ = 0;
				result__ = geoBaseGetVersion(out error, out errorContext);
				NativeErrorChecker.CheckError(error, errorContext);
				return result__;
			}
			finally {
			}
		}
	}
}
