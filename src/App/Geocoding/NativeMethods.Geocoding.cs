/*
 * Exposes the native geocoding library to the rest of the app through thin static wrappers, each
 * forwarding its arguments to one native entry point. Every wrapper follows the same three steps.
 * It first rethrows any error recorded in Settings.LoadError. It then calls the native function,
 * which reports its status through out parameters. Finally it hands that status and message to
 * NativeErrorChecker.Check, so a failed call surfaces as a managed exception instead of a return
 * code. Several wrappers come in pairs, one producing a handle, struct or pointer and one handing
 * it back to a cleanup entry point.
 */
namespace App.Geocoding {
	using System;
	using System.Security;
	using System.Security.Permissions;
	using System.Windows.Forms;
	using Zennetia.GeoBase;
	
	internal partial class NativeMethods {

		/// <summary>
		/// The runtime runs this once, before the first static member of the class is used, so the
		/// library is initialized before any wrapper runs. If Initialize throws, the runtime wraps
		/// that in a TypeInitializationException, and every later use of the class throws again.
		/// </summary>
		static NativeMethods() {
			Zennetia.GeoBase.GbInit.Initialize();
		}
		public NativeMethods()
		{
		}
		/// <summary>
		/// The body is empty, but calling it still forces the static constructor to run, so callers
		/// can trigger library initialization at a moment they choose.
		/// </summary>
		public static void EnsureLoaded()
		{
		}
		internal static unsafe void ReleaseHandle2(System.IntPtr handle)
		{
			// Every wrapper starts with this guard, so an earlier load failure is rethrown as the
			// same exception object on every call instead of reaching native code.
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				// Passes the handle to freeErrorMessage; this wrapper reads no error status of its
				// own.
				freeErrorMessage(handle);
			}
			finally
			{
			}
		}
		internal static unsafe void GetError()
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// The native call fills in both an error code and a message pointer; Check then
				// decides whether they amount to an exception.
				rethrowStartupError(out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe System.IntPtr OpenHandle(System.IntPtr allocator, int size)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				System.IntPtr result = default(System.IntPtr);
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Check runs before the return, so if the native side reports an error, the
				// pointer it returned never reaches the caller.
				result = allocatorAlloc(allocator, size, out error, out message);
				NativeErrorChecker.Check(error, message);
				return result;
			}
			finally
			{
			}
		}
		internal static unsafe System.IntPtr SearchAddress(int country, int flags, ref System.IntPtr context, byte[] query, ref Zennetia.GeoBase.GBMarshalHelper.gb_address address)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				System.IntPtr result = default(System.IntPtr);
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// context is passed by ref, so any value the native side writes into it, and into
				// address, is visible to the caller once Check passes.
				result = geoBaseGetCityState(country, flags, ref context, query, ref address, out error, out message);
				NativeErrorChecker.Check(error, message);
				return result;
			}
			finally
			{
			}
		}
		internal static unsafe void CalculateRoute(System.IntPtr handle, int count, System.IntPtr[] items, int itemCount, uint flags, int country, System.IntPtr options, uint optionFlags)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Despite the wrapper's name, this forwards to geoBaseGetFullPostcode with every
				// argument in the same order; items goes over as an array of pointers with
				// itemCount beside it.
				geoBaseGetFullPostcode(handle, count, items, itemCount, flags, country, options, optionFlags, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void CalculateRouteStatus(System.IntPtr handle, System.IntPtr context, System.IntPtr[] items, int itemCount, uint flags, int country, System.IntPtr options, uint optionFlags, ref bool completed, ref int status)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// completed and status are ref parameters, so the caller sees whatever values the
				// native side leaves in them, even when the error-status check later throws.
				geoBaseGetSuffixFromPartialSuffix(handle, context, items, itemCount, flags, country, options, optionFlags, ref completed, ref status, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe uint SearchStreets(ref Zennetia.GeoBase.GBMarshalHelper.gb_searchStreetParams searchParams)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				uint count = 0;
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// The native side receives the parameter struct by reference and may write results
				// into it; the returned count is only handed back if Check passes.
				count = searchStreets(ref searchParams, out error, out message);
				NativeErrorChecker.Check(error, message);
				return count;
			}
			finally
			{
			}
		}
		internal static unsafe void FreeStreetSearch(ref Zennetia.GeoBase.GBMarshalHelper.gb_searchStreetParams searchParams)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Counterpart to SearchStreets: it hands the same parameter struct to
				// searchStreetsCleanup.
				searchStreetsCleanup(ref searchParams, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void ApplyFilter(System.IntPtr handle, System.IntPtr items, int flags, int country, Zennetia.GeoBase.GBMarshalHelper.SendBackPostcodeDelegate filter)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// filter is marshaled as a native callback. The delegate stays reachable for the
				// length of this call because it is an argument, so callbacks made during the call
				// are covered.
				geoBaseGetFullPostcodesOnStreet(handle, items, flags, country, filter, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void SetDrivingSide(Zennetia.GeoBase.Country country, Zennetia.GeoBase.Navigation.DrivingSide side)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Country and DrivingSide enum values pass straight through to
				// geoBaseSetDrivingSide.
				geoBaseSetDrivingSide(country, side, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe System.IntPtr OpenDataset(int flags, int country)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				System.IntPtr result = default(System.IntPtr);
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Returns the reader pointer from createPostcodeReader. The other reader wrappers
				// take this pointer, and CloseHandle4 passes it to disposePostcodeReader.
				result = createPostcodeReader(flags, country, out error, out message);
				NativeErrorChecker.Check(error, message);
				return result;
			}
			finally
			{
			}
		}
		internal static unsafe void CloseHandle4(System.IntPtr reader)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Takes a reader from OpenDataset and hands it to disposePostcodeReader.
				disposePostcodeReader(reader, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void GetFeatureAttribute(System.IntPtr reader, System.IntPtr handle, System.IntPtr prefix, ref uint count)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// count is passed by ref, so the native side can both read the caller's value and
				// replace it.
				postcodeReaderGetFakezipsFromPrefix(reader, handle, prefix, ref count, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void GetLocation(System.IntPtr reader, System.IntPtr postcode, ref Zennetia.GeoBase.LatLon location)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// The native side writes the centroid into the caller's LatLon through the ref
				// parameter.
				postcodeReaderGetCentroidOfPostcode(reader, postcode, ref location, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void LoadDatabase(string path)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
			// The string is encoded as UTF-8 with a terminating zero byte appended, and the array
			// is pinned only for this block. For example, "C:\data" becomes 8 bytes, 7 characters
			// plus the zero byte. A null path concatenates to "\0", so the native side receives an
			// empty string.
			fixed (byte* pathBytes = System.Text.Encoding.UTF8.GetBytes(path + "\0"))
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				setGeoBaseNetPath(pathBytes, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
				// Returns inside the try only after the pinned block has ended and Check has
				// passed.
				return ;
			}
			finally
			{
			}
		}
		internal static unsafe int CheckFile(string fileName)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
			int result = 0;
			// Uses the same null-terminated UTF-8 encoding and pinning as LoadDatabase; a
			// non-ASCII character such as é takes two bytes before the terminator.
			fixed (byte* fileNameBytes = System.Text.Encoding.UTF8.GetBytes(fileName + "\0"))
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// The int from geoBaseFileContains is returned unchanged; this wrapper gives it no
				// meaning.
				result = geoBaseFileContains(fileNameBytes, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
				return result;
			}
			finally
			{
			}
		}
		internal static unsafe void Shutdown2()
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Calls geoBaseCleanUp. Like every wrapper, it still checks LoadError first, so
				// after a load failure it throws instead of cleaning up.
				geoBaseCleanUp(out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void SetFailHandler(Zennetia.GeoBase.GBMarshalHelper.FailDelegate handler)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// If the native side stores this callback for later use, the caller must keep
				// handler referenced, because the marshaled function pointer does not keep the
				// delegate alive.
				geoBaseFailHandler(handler, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void FindNearestFeature(Zennetia.GeoBase.FeatureInfo feature, Zennetia.GeoBase.LatLon location, ref Zennetia.GeoBase.FeatureInfo nearest, double heading, double radius, ref Zennetia.GeoBase.LatLon nearestLocation)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// feature and location go in by value, while nearest and nearestLocation are ref
				// parameters that the native side can fill with its result.
				geoBaseGetCrossStreet(feature, location, ref nearest, heading, radius, ref nearestLocation, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe System.IntPtr OpenRecord(System.IntPtr allocator, ulong id, int country)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				System.IntPtr result = default(System.IntPtr);
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Returns the pointer from getPointAddressListInterop for the given id and
				// country; allocator is passed through, as in OpenHandle.
				result = getPointAddressListInterop(allocator, id, country, out error, out message);
				NativeErrorChecker.Check(error, message);
				return result;
			}
			finally
			{
			}
		}
		internal static unsafe int ReverseGeocode(ref Zennetia.GeoBase.GBMarshalHelper.gb_address address, Zennetia.GeoBase.LatLon location)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				int result = 0;
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// The native side fills address through the ref parameter. FreeAddress passes such
				// a struct to geoBaseReverseGeoCoderCleanup.
				result = geoBaseReverseGeoCoderRgc(ref address, location, out error, out message);
				NativeErrorChecker.Check(error, message);
				return result;
			}
			finally
			{
			}
		}
		internal static unsafe int ReverseGeocodeWithArgs(ref Zennetia.GeoBase.GBMarshalHelper.gb_address address, ref Zennetia.GeoBase.GBMarshalHelper.GeoEntryInfo entry, ref Zennetia.GeoBase.GBMarshalHelper.ReverseGeocodeInteropArgs args)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				int result = 0;
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Passes address, entry and args by reference, so the native side can both read
				// and update all three structs.
				result = geoBaseReverseGeoCoderRgcFull(ref address, ref entry, ref args, out error, out message);
				NativeErrorChecker.Check(error, message);
				return result;
			}
			finally
			{
			}
		}
		internal static unsafe void FreeAddress(ref Zennetia.GeoBase.GBMarshalHelper.gb_address address)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Counterpart of the reverse-geocode wrappers: it hands the filled address struct
				// to geoBaseReverseGeoCoderCleanup.
				geoBaseReverseGeoCoderCleanup(ref address, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void GetSpeedLimit(Zennetia.GeoBase.FeatureInfo link, uint index, int direction, Zennetia.GeoBase.Routing.VehicleSpec vehicle, System.IntPtr profile, long time, out double speed, out Zennetia.GeoBase.SpeedUnit unit, out Zennetia.GeoBase.Routing.SpeedLimitSource source)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// speed, unit and source are out parameters assigned by the native call; if Check
				// then throws, the caller never uses them.
				getSpeedLimitFromLink(link, index, direction, vehicle, profile, time, out speed, out unit, out source, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void GetSpeedLimitAt(Zennetia.GeoBase.LatLon location, double radius, Zennetia.GeoBase.Routing.VehicleSpec vehicle, System.IntPtr profile, long time, out double speed, out Zennetia.GeoBase.SpeedUnit unit, out Zennetia.GeoBase.Routing.SpeedLimitSource source)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Looks up the limit by location and radius instead of by link and index; the
				// vehicle, profile, time and outputs are the same as in GetSpeedLimit.
				getSpeedLimit(location, radius, vehicle, profile, time, out speed, out unit, out source, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void GetStreetLink(Zennetia.GeoBase.FeatureInfo feature, uint index, ref Zennetia.GeoBase.UnmanagedStreetLink link)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Fills link through the ref parameter. FreeStreetLink passes such a link to
				// geoBaseUnrefLink.
				geoBaseBuildLink(feature, index, ref link, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe void FreeStreetLink(ref Zennetia.GeoBase.UnmanagedStreetLink link)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Hands the link to geoBaseUnrefLink by reference, so the native side can update
				// the caller's struct.
				geoBaseUnrefLink(ref link, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe int GetCount(uint country, uint zip)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				int count = 0;
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Returns the int from geoBaseGetCountryForFakeZip unchanged, only after Check
				// passes.
				count = geoBaseGetCountryForFakeZip(country, zip, out error, out message);
				NativeErrorChecker.Check(error, message);
				return count;
			}
			finally
			{
			}
		}
		internal static unsafe void GetString(uint fileId, uint offset, out Zennetia.GeoBase.GBMarshalHelper.gb_string result)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// result is an out parameter written by geoBaseLookupString from fileId and
				// offset.
				geoBaseLookupString(fileId, offset, out result, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
		internal static unsafe Zennetia.GeoBase.GBMarshalHelper.gb_street* GetStreets(Zennetia.GeoBase.FeatureInfo feature)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				Zennetia.GeoBase.GBMarshalHelper.gb_street* streets = null;
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				// Returns a raw typed pointer into native memory; FreeStreets is the wrapper that
				// passes it to geoBaseCleanupQueryStreets.
				streets = geoBaseLookupStreet(feature, out error, out message);
				NativeErrorChecker.Check(error, message);
				return streets;
			}
			finally
			{
			}
		}
		internal static unsafe void FreeStreets(Zennetia.GeoBase.GBMarshalHelper.gb_street* streets)
		{
			if (Zennetia.GeoBase.Settings.LoadError != null)
			{
				throw Zennetia.GeoBase.Settings.LoadError;
			}
			try
			{
				// The native cleanup takes an untyped pointer, so the typed street pointer is
				// converted to void* first.
				void* streetsPointer = streets;
				Zennetia.GeoBase.Internal.GBError error;
				System.IntPtr message;
				geoBaseCleanupQueryStreets(streetsPointer, out error, out message);
				NativeErrorChecker.Check(error, message);
			}
			finally
			{
			}
		}
	}
}
