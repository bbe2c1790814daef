/*
 * Declares the private delegate signatures for calls into a native routing and geocoding library.
 * The calls cover routers, routing strategies and profiles, links, intersections, router
 * behaviors, link-edit databases and rectangle queries. Every signature ends with the same pair of
 * out parameters, a GBError and an IntPtr message, so each call hands back an error code and a
 * message pointer alongside any result. Native objects travel as IntPtr or raw pointers, and the
 * NativeType strings record the native type behind each one. The delegates hold no state of their
 * own.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Traffic;

namespace App.Geocoding
{
	internal partial class GeoBaseNativeMethods
	{
		#region Delegates
		/// <summary>
		/// The strategy handle is passed by value, so the native call works on the object it points
		/// to. funcClass and vt select which functional class and vehicle type the setting applies
		/// to.
		/// </summary>
		private delegate void RoutingStrategySetAllowedVehicleTypesDelegate([NativeType("RoutingStrategy*")] IntPtr strat, uint funcClass, VehicleType vt, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The handle parameter is already an IntPtr, so no managed delegate is converted here. The
		/// caller must supply a function pointer that stays valid for as long as native code may
		/// use it.
		/// </summary>
		private delegate void RectangleHandleCallback(Rectangle rec, [Marshaling(UnmanagedType.FunctionPtr)] IntPtr handle, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void ProfileOnlyAction([NativeType("RoutingProfile*")] IntPtr profile, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// When a managed delegate such as this RouteCustomEvalCallback is turned into a native
		/// function pointer, that pointer only works while the delegate object stays reachable. The
		/// caller must keep a reference to it for as long as the strategy may invoke it. customObj
		/// is passed beside the callback as an opaque pointer.
		/// </summary>
		private delegate void RoutingSetStrategyCustomFuncDelegate([NativeType("RoutingStrategy*")] IntPtr UnmanagedStrategy, [Marshaling(UnmanagedType.FunctionPtr)] RouteCustomEvalCallback value, IntPtr customObj, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RouterLocationAction([NativeType("GeoBase::Routing::Router*")] IntPtr routing, LatLon loc, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// constraints is a ref to a LinkConstraintData** slot, so the native side can replace the
		/// pointer the caller holds. The caller must initialise the slot, because C# requires ref
		/// arguments to be assigned before the call. The TimeZone is also passed by reference
		/// rather than copied.
		/// </summary>
		private delegate void RouterConstraintsQuery([NativeType("GeoBase::Routing::Router*")] IntPtr routing, LatLon startLoc, [NativeType("LinkConstraintData**")] ref IntPtr constraints, uint times, ref Zennetia.GeoBase.TimeZone tz, bool wantValidConstraints, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate int RouterIntQuery([NativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The stop is a raw pointer, so its memory must stay at a fixed address for the whole
		/// call. cancelHandle points to a const int the native side only reads. It too must remain
		/// valid until the call returns, which means pinned or unmanaged memory.
		/// </summary>
		private unsafe delegate void RouterStopInsert([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("RouteStopFull*")] void* _stop, int stopIndex, bool isWaypoint, [NativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RouterBasicAction([NativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyGetLazyNetworkLoadingDelegate([NativeType("RoutingStrategy*")] IntPtr strat, [NativeType("LazyNetworkLoadingParamsDataGen")] out LazyNetworkLoadingParamsData lazyNetworkLoadingParams, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyIgnoreDrivingDirectionDelegate([NativeType("RoutingStrategy*")] IntPtr strat, bool ignoreDrivingDirection, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The FeatureClass callback is converted to a function pointer and may be called once per
		/// match with userObj passed back. It must stay referenced until the query returns.
		/// </summary>
		private delegate int GeoBaseQueryStreetLinksWithinRectangleDelegate(ref Rectangle rect, [Marshaling(UnmanagedType.FunctionPtr)] FeatureClass cb, IntPtr userObj, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// linkids marshals as a pointer to its first element, so the native side knows the count
		/// only from length. length must not exceed linkids.Length. fromLink is the link the
		/// sequence starts from, and the three LatLon values give start, first intermediate and end
		/// positions.
		/// </summary>
		private delegate void RouterLinkSequenceCost([NativeType("GeoBase::Routing::Router*")] IntPtr router, [NativeType("uint64")] ulong fromLink, [NativeType("uint64*")] ulong[] linkids, int length, LatLon startLoc, LatLon firstInterLoc, LatLon endLoc, uint penaltyCentiseconds, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RouterVehicleSpec([NativeType("GeoBase::Routing::Router*")] IntPtr routing, VehicleSpec vehicleSpec, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// As with linkids, the array reaches native code without its own length, so numStops
		/// carries the count.
		/// </summary>
		private delegate void RouterStopsSet([NativeType("GeoBase::Routing::Router*")] IntPtr routing, RouteStopFullUnmanaged[] stops, int numStops, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// forbid is an int rather than a bool, so callers pass zero or non-zero directly and no
		/// bool conversion takes place.
		/// </summary>
		private delegate void RoutingStrategyForbidRoadCrossingDelegate([NativeType("RoutingStrategy*")] IntPtr strat, int forbid, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr FindRoutingUnmanagedProfileWithVehicleSpecDelegate([NativeType("RoutingStrategy*")] IntPtr strat, VehicleSpec vehicleSpec, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// Both a native IntersectionAppearance pointer and a ref to the managed
		/// IntersectionAppearanceUnmanaged struct are passed. The struct is passed by reference, so
		/// the native side reads and can write the caller's copy in place.
		/// </summary>
		private delegate void RouterIntersectionAppearanceSet([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("IntersectionAppearance*")] IntPtr appearance, ref IntersectionAppearanceUnmanaged marshalledAppearance, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// Returns a pointer and takes a PathCallback that becomes a function pointer. That
		/// delegate has to stay reachable for as long as native code may call it through the
		/// returned object.
		/// </summary>
		private delegate IntPtr ContractionRouteFunctionQuery([Marshaling(UnmanagedType.FunctionPtr)] ContractionHierarchyRoute.PathCallback func, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyEnhanceShortestRoutingDelegate([NativeType("RoutingStrategy*")] IntPtr routing, int boolval, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RouterRouteCalcInfo([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("RouteCalcInfo*")] IntPtr info, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void CreateCompositeLinksForGbfsDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// Returns an int status and writes the looked-up speed into out_speed. direction selects
		/// which travel direction of the link is queried.
		/// </summary>
		private delegate int LinkEditLookupDelegate([NativeType("LinkEditDatabase*")] IntPtr native, ulong linkid, TrafficDirectionType direction, out int out_speed, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RouterBehaviorSet([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("AbstractRouterBehavior*")] IntPtr UnmanagedBehavior, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetUseFerriesDelegate([NativeType("RoutingStrategy*")] IntPtr strat, bool value, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingDeleteStrategyDelegate([NativeType("RoutingStrategy*")] IntPtr strategy, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void DeleteRoutingDelegate([NativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr RouterEntryIndexQuery([NativeType("GeoBase::Routing::Router*")] IntPtr routing, int entryIdx, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// stops and numStops describe the whole list, while aStop, passed by ref, and stopNum
		/// identify a single stop the native side may update. indexesToCalculate with
		/// numIndexesToCalculate restricts which entries are computed. maxCost and maxStops bound
		/// the search. cancelHandle follows the same pinning rule as the other cancellable calls.
		/// </summary>
		private delegate void RouterFullRouteCalculation([NativeType("GeoBase::Routing::Router*")] IntPtr routing, RouteStopFullUnmanaged[] stops, int numStops, ref RouteStopFullUnmanaged aStop, int stopNum, [NativeType("RoutingStrategy*")] IntPtr strat, bool CalcTimeDist, int maxStops, [NativeType("GeoBase::Routing::LinkCost")] LinkCost maxCost, bool obeyConstraints, int[] indexesToCalculate, int numIndexesToCalculate, [NativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// Reports the stop count through out numStops rather than a return value. The call can be
		/// interrupted through cancelHandle.
		/// </summary>
		private delegate void RouterStrategyStopCountQuery([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("RoutingStrategy*")] IntPtr strat, out int numStops, [NativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyEnableConstraintsDelegate([NativeType("RoutingStrategy*")] IntPtr strat, bool enableConstraints, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RouterSecondsSet([NativeType("GeoBase::Routing::Router*")] IntPtr routing, double seconds, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void BehaviorAction([NativeType("AbstractRouterBehavior*")] IntPtr behavior, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// other and prev are ref IntPtr slots the native side may overwrite. The int return
		/// carries the query's own result, separate from the GBError.
		/// </summary>
		private delegate int LinkIntersectionPrevQuery([NativeType("Link*")] IntPtr link, [NativeType("Intersection*")] ref IntPtr other, [NativeType("Link*")] ref IntPtr prev, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// Default delegate marshaling maps bool to a four-byte native boolean, so discardBadAPs is
		/// read back as such.
		/// </summary>
		private delegate void RoutingStrategyGetDiscardBadAPsDelegate([NativeType("RoutingStrategy*")] IntPtr strat, out bool discardBadAPs, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr RoutingUnmanagedProfileWithVehicleSpecDelegate(VehicleSpec vehicleSpec, bool useAllSuperLinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetAlwaysExpandSuperLinksDelegate([NativeType("RoutingStrategy*")] IntPtr strat, bool alwaysExpandSlinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RouterRefreshAction([NativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr NoArgPointerQuery(out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void ProfileSpeedSet([NativeType("RoutingProfile*")] IntPtr profile, uint speedCat, uint funcClass, double speed, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// Every detail parameter is ref, so each must be initialised before the call, and the
		/// native side writes the link's values into them. flags comes back as a pointer to const
		/// link_flags. It refers to native memory the caller may read but not change.
		/// </summary>
		private delegate void LinkGetUniDetailsDelegate([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("Link*")] IntPtr link, ref uint distance, [NativeType("uint64")] ref ulong linkid, [NativeType("const link_flags*")] ref IntPtr flags, ref ushort linkno, ref FeatureInfo street, [NativeType("Intersection*")] ref IntPtr other, [NativeType("Link*")] ref IntPtr prev, ref uint isMask, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// UIntPtr matches the native pointer width: 32 bits in a 32-bit process and 64 bits in a
		/// 64-bit one. Values above int.MaxValue need a checked conversion on the managed side.
		/// </summary>
		private delegate UIntPtr RouterSizeQuery([NativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The base name arrives as a byte pointer rather than a string, so the caller chooses the
		/// encoding. The caller must keep the buffer fixed until the call returns.
		/// </summary>
		private unsafe delegate void RTreeIndexToWktDelegate(byte* _iBaseName, uint iRepoId, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetEnableHeuristicDelegate([NativeType("RoutingStrategy*")] IntPtr strat, bool enableHeuristic, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// No count accompanies speedsKmh, so the number of elements the native side reads is
		/// decided there. The array must be at least that long.
		/// </summary>
		private delegate void ProfileSpeedsKmhSet([NativeType("RoutingProfile*")] IntPtr profile, double[] speedsKmh, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The result comes back through out double, leaving the return slot free.
		/// </summary>
		private delegate void RouterDoubleResultQuery([NativeType("GeoBase::Routing::Router*")] IntPtr routing, out double result, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RouterIntersectionByIndex([NativeType("GeoBase::Routing::Router*")] IntPtr routing, int num, [NativeType("Intersection*")] ref IntPtr inter, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// RouteResetType selects which part of the router's state is reset.
		/// </summary>
		private delegate void RouterResetTypeAction([NativeType("GeoBase::Routing::Router*")] IntPtr routing, RouteResetType type, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetCostModelDataUTurnDelegate([NativeType("RoutingStrategy*")] IntPtr strat, [NativeType("CostModelDataUTurn*")] IntPtr costModelDataUTurn, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate int IntersectionIntQuery([NativeType("Intersection*")] IntPtr intersection, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The access-key data is passed as an untyped pointer, so its layout is whatever the
		/// native side expects. The caller keeps ownership of that memory.
		/// </summary>
		private unsafe delegate void RouterCustomAccessKeys([NativeType("GeoBase::Routing::Router*")] IntPtr routing, void* _customRoutingAccessKeys, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetPeripheralRadiusKmDelegate([NativeType("RoutingStrategy*")] IntPtr strat, double radius, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate double RoutingStrategyGetPeripheralRadiusKmDelegate([NativeType("RoutingStrategy*")] IntPtr strat, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// NetworkIterator&amp; is a native reference, passed here as the iterator's address. The
		/// returned IntPtr is the next element produced by that iterator.
		/// </summary>
		private delegate IntPtr NetworkIteratorNextQuery([NativeType("NetworkIterator&")] IntPtr iIter, [NativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// shouldRecord is an int flag, like forbid and boolval, so zero means off and any other
		/// value means on.
		/// </summary>
		private delegate void RouterRecordFlagSet([NativeType("GeoBase::Routing::Router*")] IntPtr routing, int shouldRecord, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The file name is a byte pointer, under the same encoding and pinning rules as the base
		/// name in RTreeIndexToWktDelegate. routed is a separate bool passed with it.
		/// </summary>
		private unsafe delegate void RouterRoutedFileName([NativeType("GeoBase::Routing::Router*")] IntPtr routing, byte* _fname, bool routed, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The StrategyCallback instance must remain referenced while the strategy can still call
		/// it, or the function pointer it became stops being valid.
		/// </summary>
		private delegate void RoutingSetKeepoutDelegate([NativeType("RoutingStrategy*")] IntPtr strat, [Marshaling(UnmanagedType.FunctionPtr)] RoutingStrategy.StrategyCallback func, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetAstarSpeedDelegate([NativeType("RoutingStrategy*")] IntPtr strat, double aStarMetresPerSecond, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr RouterPointerQuery([NativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// points is filled by the native side, and num_points is by ref so a count can be written
		/// back. max_points tells the native side how many elements points can take.
		/// </summary>
		private delegate int GeoBaseQueryLinkInfoDelegate(FeatureInfo street, uint link_no, ref GBMarshalHelper.gb_address result, uint[] points, ref int num_points, uint max_points, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RouteStopCalcSet(ref RouteStopFullUnmanaged stop, bool calcTimeAndDist, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// gba and gei are ref structs the native side fills with the address and entry details for
		/// loc. Both must be initialised before the call.
		/// </summary>
		private delegate void RouterLocationAddressQuery([NativeType("GeoBase::Routing::Router*")] IntPtr routing, LatLon loc, ref GBMarshalHelper.gb_address gba, ref GBMarshalHelper.GeoEntryInfo gei, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyGetNetworkLoadingDelegate([NativeType("RoutingStrategy*")] IntPtr strat, out NetworkLoadingParamsData networkLoadingParams, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The stops are a raw pointer with an explicit numStops. quick and routeType choose how
		/// the calculation runs, and cancelHandle allows it to be interrupted.
		/// </summary>
		private unsafe delegate void RouterStopsRouteTypeCalc([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("RouteStopFull*")] void* _stops, int numStops, [NativeType("RoutingStrategy*")] IntPtr strat, bool quick, RouteTypes routeType, [NativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr NoArgPointerFetch(out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RouterVehicleSpecGet([NativeType("GeoBase::Routing::Router*")] IntPtr routing, out VehicleSpec vehicleSpec, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RectangleHandleAction(Rectangle rec, [Marshaling(UnmanagedType.FunctionPtr)] IntPtr handle, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void ProfileSpeedGet([NativeType("RoutingProfile*")] IntPtr profile, uint speedCat, uint funcClass, out double speedKmh, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The appearance pointers, seconds and violations are all ref, so the native side can
		/// replace the caller's values. culled is written through out. illegal_retry and
		/// maxMemoryUsage further constrain the run. The int return is reported separately from the
		/// GBError pair.
		/// </summary>
		private delegate int RouterLegsCalculation([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("RoutingStrategy*")] IntPtr strategy, int startLegIndex, int numberOfLegs, int legStartSecs, RouteTypes routeType, [NativeType("GeoBase::Routing::LinkCost")] LinkCost maxCost, int maxMemoryUsage, [NativeType("IntersectionAppearance*")] ref IntPtr startAppPtr, [NativeType("IntersectionAppearance*")] ref IntPtr endAppPtr, ref double seconds, bool illegal_retry, [NativeType("LinkConstraintData**")] ref IntPtr violations, out int culled, [NativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The progress delegate is marshaled as a function pointer and must stay reachable while
		/// the router may report progress.
		/// </summary>
		private delegate void RouterProgressCallbackSet([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [Marshaling(UnmanagedType.FunctionPtr)] NativeRouting.RoutingProfile2 progress, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// val is a float, the only single-precision parameter in these signatures, so callers
		/// holding a double must narrow it.
		/// </summary>
		private delegate void RoutingStrategyExtraProcessingRatioDelegate([NativeType("RoutingStrategy*")] IntPtr routing, float val, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategySetTollRoadsDelegate([NativeType("RoutingStrategy*")] IntPtr strat, int useTolls, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate UIntPtr RouterCountQuery([NativeType("GeoBase::Routing::Router*")] IntPtr routing, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void LinkEditDatabaseAction([NativeType("LinkEditDatabase*")] IntPtr native, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The RouteMode delegate becomes a function pointer that the router may call later, so the
		/// caller must keep it referenced that long.
		/// </summary>
		private delegate void RouterDeleteCallbackSet([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [Marshaling(UnmanagedType.FunctionPtr)] Route.RouteMode del, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RouterIntersectionUnmanagedSet([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("Intersection*")] IntPtr start, ref IntersectionUnmanaged iu, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// radii marshals without a length, so numRadii must not exceed radii.Length.
		/// </summary>
		private delegate void LinkClassifierClassifyDelegate(LinkClassifierParams parameters, int numRadii, uint[] radii, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr CreateRoutingDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate double RoutingStrategyGetAstarSpeedDelegate([NativeType("RoutingStrategy*")] IntPtr strat, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// The stops arrive as an IntPtr rather than an array, so the caller lays them out in
		/// memory and keeps them valid for the call.
		/// </summary>
		private delegate void RouterFullStopsSet([NativeType("GeoBase::Routing::Router*")] IntPtr routing, [NativeType("RouteStopFull*")] IntPtr fullStops, int numStops, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr RoutingUnmanagedProfileDelegate(bool useAllSuperLinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// Carries the same kinds of values as RouterStopsRouteTypeCalc, but routeType comes before
		/// the stops and no strategy handle is passed.
		/// </summary>
		private unsafe delegate void RouterRouteTypeStopsSet([NativeType("GeoBase::Routing::Router*")] IntPtr routing, RouteTypes routeType, [NativeType("RouteStopFull*")] void* _stops, int numStops, bool quick, [NativeType("const int *")] IntPtr cancelHandle, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate void RoutingStrategyGetAlwaysExpandSuperLinksDelegate([NativeType("RoutingStrategy*")] IntPtr strat, out bool alwaysExpandSlinks, out GBError delegateError, out IntPtr delegateErrorMessage);
		private delegate IntPtr RouterLocationPointerQuery([NativeType("GeoBase::Routing::Router*")] IntPtr routing, LatLon loc, out GBError delegateError, out IntPtr delegateErrorMessage);
		/// <summary>
		/// Both flags are bools marshaled with the default four-byte layout. Each can be set
		/// independently of the other.
		/// </summary>
		private delegate void BehaviorFallbackDetourSet([NativeType("AbstractRouterBehavior*")] IntPtr behavior, bool allowsFallback, bool allowsDetour, out GBError delegateError, out IntPtr delegateErrorMessage);
		#endregion
	}
}
