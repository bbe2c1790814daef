/*
 * Thin static wrappers forward calls to native routing, link-classification and link-edit entry
 * points that are held in delegate fields of this partial class. Each wrapper first rethrows
 * Settings.LoadError if it is set, so no native delegate is invoked after a failed library load.
 * It then invokes its delegate with two trailing out parameters for a GBError status and a native
 * message pointer, and hands both to NativeErrorHandler.CheckError before returning any value.
 * Native objects travel as IntPtr handles that callers obtain from and pass back into these
 * wrappers. The private delegate types at the end describe native signatures, with NativeType
 * attributes naming native parameter types, and every one ends with the same status-and-message
 * pair.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Routing.LinkEdit;
using Zennetia.GeoBase.Traffic;

namespace App.Geocoding
 {
	/// <summary>
	/// Provides direct interop with the native geobase dll.
	/// </summary>
	internal partial class GeoBaseNativeMethods
	 {
		/// <summary>
		/// Returns the int result of linkEditLookup unchanged and delivers the per-link setting
		/// through the out parameter. The native call writes the setting before CheckError runs, so
		/// callers should read it only after this method returns normally.
		/// </summary>
		internal static int GetLinkTrafficSetting(IntPtr network, ulong linkId, TrafficDirectionType direction, out int setting)
		 {
			// The stored exception object itself is thrown, so every call after a failed load
			// surfaces that same instance, and throwing it again in .NET replaces its stack trace
			// with this call site.
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			// Left unassigned because the native call writes both status values as out parameters.
			GBError error;
			IntPtr errorMessage;
			int result = linkEditLookup.Invoke(network, linkId, direction, out setting, out error, out errorMessage);
			// Runs before the result is returned, so a caller never receives linkEditLookup's
			// result without the native status having been examined.
			NativeErrorHandler.CheckError(error, errorMessage);
			return result;
		 }

		internal static void ReleaseNetwork(IntPtr network)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// Only the handle goes in and nothing comes back, so the status check is the only
			// feedback from this call.
			linkEditDelete.Invoke(network, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static void SetLinkClassifierParams(LinkClassifierParams parameters, int count, uint[] values)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// count and values are forwarded as given; nothing here checks count against
			// values.Length.
			linkClassifierClassify.Invoke(parameters, count, values, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static void InitializeLibrary()
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// Takes no inputs; only the status pair is exchanged with createCompositeLinksForGbfs.
			createCompositeLinksForGbfs.Invoke(out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static void LoadNetworkRegion(Rectangle region, IntPtr network)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// Region and network are forwarded in that order; UnloadNetworkRegion below has the
			// same shape but invokes routingQueryNewLinkClassificationInfo.
			routingQuerySuperLinkInfo.Invoke(region, network, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static void UnloadNetworkRegion(Rectangle region, IntPtr network)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			routingQueryNewLinkClassificationInfo.Invoke(region, network, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static unsafe void OpenDataset(string path, uint flags)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			// Native code receives a zero-terminated byte string, so the path is encoded as UTF-8
			// with an explicit terminating zero byte. For example, "maps/a.gb" becomes 9 bytes
			// plus 1, and a character such as é takes two bytes. A null path concatenates to "\0"
			// alone, so the native side sees an empty string rather than a null pointer.
			byte[] pathBytes = Encoding.UTF8.GetBytes(path + "\0");
			// fixed pins the byte array so the garbage collector cannot move it while native code
			// reads it. pathPointer is valid only inside this block, which is why the invoke and
			// the status check both stay within it.
			fixed (byte* pathPointer = pathBytes)
			 {
				GBError error;
				IntPtr errorMessage;
				rTreeIndexToWkt.Invoke(pathPointer, flags, out error, out errorMessage);
				NativeErrorHandler.CheckError(error, errorMessage);
			 }
		 }

		internal static void SetVehicleType(IntPtr strategy, uint functionalClass, VehicleType vehicleType)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// functionalClass and vehicleType are forwarded to routingSetAllowedVehicleTypes;
			// GetVehicleType below passes the same strategy and class to
			// routingGetAllowedVehicleTypes to read a value back.
			routingSetAllowedVehicleTypes.Invoke(strategy, functionalClass, vehicleType, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static void GetVehicleType(IntPtr strategy, uint functionalClass, out VehicleType vehicleType)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// vehicleType is assigned by the native call through the out parameter before the
			// status is checked.
			routingGetAllowedVehicleTypes.Invoke(strategy, functionalClass, out vehicleType, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static void AssignStrategyProfile(IntPtr handle, IntPtr profile)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// Both handle and profile are opaque native pointers forwarded in that order; nothing
			// comes back except the status.
			routingGetCalcInfo.Invoke(handle, profile, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static IntPtr CreateRouter2()
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// The returned pointer is whatever the native call produced; nothing here tests it
			// against IntPtr.Zero before returning it.
			IntPtr router = routingUnmanagedBehaviorDijkstra.Invoke(out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
			return router;
		 }

		internal static IntPtr CreateRouteFromHierarchy(ContractionHierarchyRoute.PathCallback routeData)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// routeData is a managed callback marshaled to native code as a function pointer. The
			// caller must keep the delegate instance referenced for as long as native code may
			// call it, or the garbage collector can collect it.
			IntPtr route = routingUnmanagedBehaviorContractionHierarchy.Invoke(routeData, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
			return route;
		 }

		internal static void ApplyStrategyOverride(IntPtr handle, IntPtr strategyOverride)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// handle and strategyOverride are forwarded to routingSetBehavior in that order.
			routingSetBehavior.Invoke(handle, strategyOverride, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static void ReleaseRouter(IntPtr router)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			routingDeleteBehavior.Invoke(router, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static void SetRoutingOptions(IntPtr router, bool primaryOption, bool secondaryOption)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// The two booleans are forwarded positionally, so swapping the arguments at a call
			// site changes which native property each one sets.
			behaviorSetProperties.Invoke(router, primaryOption, secondaryOption, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static unsafe void SetCustomAccessKeys(IntPtr handle, CustomRoutingAccess.CustomRoutingAccessKeyList* keys)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// keys is a raw pointer, so the memory it points to must stay pinned or unmanaged for
			// the whole call; the method is unsafe only so that it can accept this pointer.
			routingSetCustomRoutingAccessKeys.Invoke(handle, keys, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static void GetEnabledFlag(IntPtr strategy, out bool enabled)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// enabled is written by routingStrategyGetDiscardBadAPs; SetEnabledFlag below sends a
			// value through routingStrategySetDiscardBadAPs.
			routingStrategyGetDiscardBadAPs.Invoke(strategy, out enabled, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static void SetEnabledFlag(IntPtr strategy, bool enabled)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			routingStrategySetDiscardBadAPs.Invoke(strategy, enabled, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static IntPtr GetRouteEntry(IntPtr handle, int index)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// index is forwarded with no range check; GetHandleSize returns the count from
			// routingGetNumberOfDiscardedApEntries.
			IntPtr entry = routingGetDiscardedApsPtr.Invoke(handle, index, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
			return entry;
		 }

		internal static void SetRouteEntry(IntPtr handle, int index, IntPtr entry, int size)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// The wrapper neither allocates nor frees the buffer behind entry; it forwards the
			// pointer and size exactly as the caller supplies them.
			routingGetDiscardedApMessage.Invoke(handle, index, entry, size, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
		 }

		internal static UIntPtr GetHandleSize(IntPtr handle)
		 {
			if (Settings.LoadError != null)
				throw Settings.LoadError;
			GBError error;
			IntPtr errorMessage;
			// UIntPtr is pointer-sized, 32 bits in a 32-bit process and 64 in a 64-bit one, so
			// converting it to int at a call site can overflow in a 64-bit process.
			UIntPtr size = routingGetNumberOfDiscardedApEntries.Invoke(handle, out error, out errorMessage);
			NativeErrorHandler.CheckError(error, errorMessage);
			return size;
		 }

		/// <summary>
		/// Returns an int and also fills NewClassificationData through an out parameter for the
		/// given 64-bit link id and rectangle.
		/// </summary>
		private delegate int LinkClassifyDelegate([NativeType("uint64")] ulong linkid, Rectangle rect, out NewClassificationData ncData, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void SetProfileVehicleDelegate([NativeType("RoutingProfile*")] IntPtr profile, VehicleSpec vehicleSpec, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void StreetLinkCostDelegate([NativeType("RoutingStrategy*")] IntPtr strat, [NativeType("CostModelDataStreetLinks*")] IntPtr costModelDataStreeLinks, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void StrategyCountryProfileDelegate([NativeType("RoutingStrategy*")] IntPtr strat, Country country, [NativeType("RoutingProfile*")] IntPtr profile, out GBError delegateError, out IntPtr delegateErrorMessage);

		/// <summary>
		/// _filename is a raw byte pointer, so a caller must supply a pinned, zero-terminated
		/// buffer like the one OpenDataset builds.
		/// </summary>
		private unsafe delegate void RouterLoadFileDelegate([NativeType("GeoBase::Routing::Router*")] IntPtr routing, byte* _filename, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void DiscardBadApsDelegate([NativeType("RoutingStrategy*")] IntPtr strat, bool discardBadAPs, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void LazyLoadingDelegate([NativeType("RoutingStrategy*")] IntPtr strat, [NativeType("LazyNetworkLoadingParamsDataGen")] LazyNetworkLoadingParamsData lazyNetworkLoadingParams, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void LinkEditsDelegate([NativeType("RoutingStrategy*")] IntPtr strat, [NativeType("LinkEditDatabase*")] IntPtr linkEdits, out GBError delegateError, out IntPtr delegateErrorMessage);

		/// <summary>
		/// maxSize travels with the char* buffer pointer, so the native side is given the buffer's
		/// limit along with its address.
		/// </summary>
		private delegate void RouterMessageDelegate([NativeType("GeoBase::Routing::Router*")] IntPtr routing, int entryIdx, [NativeType("char*")] IntPtr managedMessage, int maxSize, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void RouteStopsDelegate([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("RouteStopFull*")] IntPtr stops, out GBError delegateError, out IntPtr delegateErrorMessage);

		/// <summary>
		/// The cost model struct is returned by value through out, unlike StreetLinkCostDelegate
		/// and GeneralCostDelegate, which pass native pointers instead.
		/// </summary>
		private delegate void UTurnCostDelegate([NativeType("RoutingStrategy*")] IntPtr strat, [NativeType("CostModelDataUTurn")] out CostModelDataUTurn costModelDataUTurn, out GBError delegateError, out IntPtr delegateErrorMessage);

		/// <summary>
		/// The predicate is marshaled as a function pointer, so the same lifetime rule as for
		/// routeData applies: the managed delegate must stay referenced while native code can call
		/// it.
		/// </summary>
		private delegate void KeyAccessPredicateDelegate([NativeType("RoutingStrategy*")] IntPtr UnmanagedStrategy, [NativeType("KeyAccessPredicate")] [Marshaling(UnmanagedType.FunctionPtr)] KeyAccessPredicate value, out GBError delegateError, out IntPtr delegateErrorMessage);

		/// <summary>
		/// The ulong[] is marshaled as a pointer to its first element and carries no length of its
		/// own, so length must be passed separately and must match the array.
		/// </summary>
		private delegate void RouteFromLinkDelegate([NativeType("GeoBase::Routing::Router*")] IntPtr router, [NativeType("uint64")] ulong fromLink, [NativeType("uint64*")] ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc, uint speedMph, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void LinkConstraintsDelegate([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("LinkConstraintData**")] IntPtr entries, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void VehicleTypeQueryDelegate([NativeType("RoutingStrategy*")] IntPtr strat, uint funcClass, out VehicleType vt, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate IntPtr CreateObjectDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

		/// <summary>
		/// ref lets the native call both read and replace the two appearance pointers, while
		/// cancelHandle points to a const int.
		/// </summary>
		private delegate void RouteAppearanceDelegate([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("IntersectionAppearance*")] ref IntPtr startApp, [NativeType("IntersectionAppearance*")] ref IntPtr finalApp, [NativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);

		/// <summary>
		/// _links is an untyped pointer to uint64 values, and numLinks gives how many of them the
		/// native side may read.
		/// </summary>
		private unsafe delegate void LinkSetDelegate([NativeType("GeoBase::Routing::Router*")] IntPtr router, [NativeType("uint64*")] void* _links, int numLinks, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void GeneralCostDelegate([NativeType("RoutingStrategy*")] IntPtr strat, [NativeType("CostModelDataGeneral*")] IntPtr costModelDataGeneral, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate IntPtr AllocateHandleDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void CountryProfileDelegate([NativeType("RoutingStrategy*")] IntPtr strat, Country country, [NativeType("RoutingProfile*")] IntPtr profile, out GBError delegateError, out IntPtr delegateErrorMessage);

		/// <summary>
		/// Two managed callbacks are passed as native delegates, so both must stay referenced while
		/// the native link-edit database can invoke them.
		/// </summary>
		private delegate void LinkEditDatabaseDelegate([NativeType("LinkEditDatabase*")] IntPtr native, [NativeType("TransactionalRepository*")] IntPtr transactionalRepo, [NativeType("LinkEditDatabase::WarningDelegate")] CompiledLinkEdits.WarningDelegate warnDel, [NativeType("LinkEditDatabase::PolygonQueryDelegate")] CompiledLinkEdits.PolygonQueryDelegate polyDel, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void NetworkIteratorDelegate([NativeType("NetworkIterator*")] IntPtr iIter, out GBError delegateError, out IntPtr delegateErrorMessage);

		/// <summary>
		/// The out struct counterpart of GeneralCostDelegate, in which native code fills a
		/// CostModelDataGeneral value instead of reading through a pointer.
		/// </summary>
		private delegate void GeneralCostModelDelegate([NativeType("RoutingStrategy*")] IntPtr strat, [NativeType("CostModelDataGeneral")] out CostModelDataGeneral costModelDataGeneral, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void AllowUTurnsDelegate([NativeType("RoutingStrategy*")] IntPtr strat, bool allowUTurns, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void StreetLinkModelDelegate([NativeType("RoutingStrategy*")] IntPtr strat, [NativeType("CostModelDataStreetLinks")] out CostModelDataStreetLinks costModelDataStreeLinks, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate IntPtr LocationRouteDelegate([NativeType("GeoBase::Routing::Router*")] IntPtr routing, LatLon loc, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void PenaltyDelegate([NativeType("RoutingStrategy*")] IntPtr strat, uint penalty, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void HeuristicDelegate([NativeType("RoutingStrategy*")] IntPtr strat, out bool enableHeuristic, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void DeadendUTurnDelegate([NativeType("RoutingStrategy*")] IntPtr strat, DeadendUTurnBehavior allowUTurns, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate IntPtr CreateRouterDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

		/// <summary>
		/// Returns an int alongside the status pair; _filename follows the same pinned,
		/// zero-terminated convention as RouterLoadFileDelegate.
		/// </summary>
		private unsafe delegate int RouterSaveDelegate([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("RoutingStrategy*")] IntPtr strategy, Rectangle bounds, byte* _filename, bool includeTurnCosts, bool includeConstraints, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void NetworkLoadingDelegate([NativeType("RoutingStrategy*")] IntPtr strat, NetworkLoadingParamsData networkLoadingParams, out GBError delegateError, out IntPtr delegateErrorMessage);

		private delegate void PreferredConstraintsDelegate([NativeType("RoutingStrategy*")] IntPtr strat, bool obeyPreferredConstraints, out GBError delegateError, out IntPtr delegateErrorMessage);
	 }
 }
