/*
 * Declares the entry points of the native "geobase" routing library as private static
 * delegate-typed fields. They cover network setup, reset and clearing, strategy and profile
 * settings, route and matrix calculation, journals, network iteration, link edits, link
 * classification and discarded access-point queries. Each field carries a NativeImport attribute
 * naming the library, an export prefixed with "_interop_" and the Cdecl calling convention. The
 * field's delegate type fixes the arguments and result of the call. No field has an initializer,
 * so each holds null until assigned, and invoking a null delegate throws NullReferenceException.
 * Only code inside GeoBaseNativeMethods can reach these private fields.
 */
namespace App.Geocoding
{
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Lifetime;
    using System.Runtime.Versioning;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Permissions;
    using System.Web;
    using System.Web.Caching;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Microsoft.Win32;

    [GeneratedNative]
    internal partial class GeoBaseNativeMethods
    {
        /// <summary>
        /// EntryPoint spells the export exactly, prefix included, and is the field's only link to
        /// the native symbol. Renaming the field or its delegate type leaves the export unchanged,
        /// while editing this string points the field at a different one. Cdecl is the convention
        /// where the caller removes the arguments from the stack. On 32-bit x86 it has to match how
        /// the export was compiled, or the stack is left unbalanced after each call.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetNumVirtuals", CallingConvention=CallingConvention.Cdecl)]
        private static RouterIntQuery routingGetNumVirtuals;
        /// <summary>
        /// Nothing in these declarations checks an index against the count that
        /// RoutingGetNumVirtuals returns. Any range test has to be made before this call is
        /// invoked.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetVirtual", CallingConvention=CallingConvention.Cdecl)]
        private static RouterIntersectionByIndex routingGetVirtual;
        /// <summary>
        /// The delegate type LinkGetUniDetailsDelegate is what fixes the argument list and return
        /// type of this call. A change to the export's parameters has to be mirrored in that type,
        /// because nothing here compares the two.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_LinkGetUniDetails", CallingConvention=CallingConvention.Cdecl)]
        private static LinkGetUniDetailsDelegate linkGetUniDetails;
        /// <summary>
        /// The current-time getter and setter use different delegate types, RouterDoubleResultQuery
        /// and RouterSecondsSet. The managed type of the time value is therefore declared
        /// separately on each side, and the two can drift apart without any error at this point.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetCurrentTime", CallingConvention=CallingConvention.Cdecl)]
        private static RouterDoubleResultQuery routingGetCurrentTime;
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetCurrentTime", CallingConvention=CallingConvention.Cdecl)]
        private static RouterSecondsSet routingSetCurrentTime;
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetKeepout", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingSetKeepoutDelegate routingSetKeepout;
        [NativeImport("geobase", EntryPoint="_interop_RoutingDumpNetwork", CallingConvention=CallingConvention.Cdecl)]
        private static RouterRoutedFileName routingDumpNetwork;
        /// <summary>
        /// The delegate type's name says nothing about super links. The call's arguments and result
        /// are whatever LinkIntersectionPrevQuery declares, whatever its name suggests.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_LinkIsSuper", CallingConvention=CallingConvention.Cdecl)]
        private static LinkIntersectionPrevQuery linkIsSuper;
        /// <summary>
        /// Two separate exports set a profile on a strategy, and the next one also takes a vehicle
        /// spec. They are distinct fields with distinct delegate types, so the caller decides which
        /// one applies.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetProfile", CallingConvention=CallingConvention.Cdecl)]
        private static CountryProfileDelegate routingStrategySetProfile;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetProfileWithVehicleSpec", CallingConvention=CallingConvention.Cdecl)]
        private static StrategyCountryProfileDelegate routingStrategySetProfileWithVehicleSpec;
        /// <summary>
        /// Only the getter's export name states a unit (Kmh); the setter's name carries none. The
        /// unit of the value passed to the setter cannot be read from this declaration.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingProfileSetSpeed", CallingConvention=CallingConvention.Cdecl)]
        private static ProfileSpeedSet routingProfileSetSpeed;
        [NativeImport("geobase", EntryPoint="_interop_RoutingProfileGetSpeedKmh", CallingConvention=CallingConvention.Cdecl)]
        private static ProfileSpeedGet routingProfileGetSpeedKmh;
        /// <summary>
        /// Cost-model data for street links, general data and U-turns comes as separate get and set
        /// exports. Each direction has its own delegate type, so a getter and its setter are
        /// declared independently and are not required to agree.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyGetCostModelDataStreetLinks", CallingConvention=CallingConvention.Cdecl)]
        private static StreetLinkModelDelegate routingStrategyGetCostModelDataStreetLinks;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetCostModelDataStreetLinks", CallingConvention=CallingConvention.Cdecl)]
        private static StreetLinkCostDelegate routingStrategySetCostModelDataStreetLinks;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyGetCostModelDataGeneral", CallingConvention=CallingConvention.Cdecl)]
        private static GeneralCostModelDelegate routingStrategyGetCostModelDataGeneral;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetCostModelDataGeneral", CallingConvention=CallingConvention.Cdecl)]
        private static GeneralCostDelegate routingStrategySetCostModelDataGeneral;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyGetCostModelDataUTurn", CallingConvention=CallingConvention.Cdecl)]
        private static UTurnCostDelegate routingStrategyGetCostModelDataUTurn;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetCostModelDataUTurn", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategySetCostModelDataUTurnDelegate routingStrategySetCostModelDataUTurn;
        /// <summary>
        /// The two U-turn switches here and the U-turn penalty export further down are separate
        /// exports from the U-turn cost-model getter and setter above. Setting one does not go
        /// through the others.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyAllowUTurns", CallingConvention=CallingConvention.Cdecl)]
        private static AllowUTurnsDelegate routingStrategyAllowUTurns;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyAllowUTurnsAtDeadend", CallingConvention=CallingConvention.Cdecl)]
        private static DeadendUTurnDelegate routingStrategyAllowUTurnsAtDeadend;
        /// <summary>
        /// The field name drops "RouteNonpenalized" from the export name. Looking up the native
        /// symbol has to use the EntryPoint string, not the field name.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetRoutePeripheralNonpenalizedRadiusKm", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategySetPeripheralRadiusKmDelegate routingStrategySetPeripheralRadiusKm;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyGetRoutePeripheralNonpenalizedRadiusKm", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategyGetPeripheralRadiusKmDelegate routingStrategyGetPeripheralRadiusKm;
        /// <summary>
        /// Only the export names mention meters per second; the setter and getter fields and their
        /// delegate types drop the unit.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetAstarSpeedMetersPerSecond", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategySetAstarSpeedDelegate routingStrategySetAstarSpeed;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyGetAstarSpeedMetersPerSecond", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategyGetAstarSpeedDelegate routingStrategyGetAstarSpeed;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetEnableHeuristic", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategySetEnableHeuristicDelegate routingStrategySetEnableHeuristic;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyGetEnableHeuristic", CallingConvention=CallingConvention.Cdecl)]
        private static HeuristicDelegate routingStrategyGetEnableHeuristic;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyGetAlwaysExpandSuperLinks", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategyGetAlwaysExpandSuperLinksDelegate routingStrategyGetAlwaysExpandSuperLinks;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetAlwaysExpandSuperLinks", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategySetAlwaysExpandSuperLinksDelegate routingStrategySetAlwaysExpandSuperLinks;
        /// <summary>
        /// Eager and lazy network-loading parameters are four separate exports, one get and one set
        /// for each mode. The setters use the shorter delegate type names NetworkLoadingDelegate
        /// and LazyLoadingDelegate.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyGetNetworkLoadingParameters", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategyGetNetworkLoadingDelegate routingStrategyGetNetworkLoading;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetNetworkLoadingParameters", CallingConvention=CallingConvention.Cdecl)]
        private static NetworkLoadingDelegate routingStrategySetNetworkLoading;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyGetLazyNetworkLoadingParameters", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategyGetLazyNetworkLoadingDelegate routingStrategyGetLazyNetworkLoading;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetLazyNetworkLoadingParameters", CallingConvention=CallingConvention.Cdecl)]
        private static LazyLoadingDelegate routingStrategySetLazyNetworkLoading;
        /// <summary>
        /// Enabling constraints, obeying preferred constraints and ignoring driving direction are
        /// three independent exports. Each has its own delegate type, so switching one does not
        /// touch the others.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyEnableConstraints", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategyEnableConstraintsDelegate routingStrategyEnableConstraints;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyObeyPreferredConstraints", CallingConvention=CallingConvention.Cdecl)]
        private static PreferredConstraintsDelegate routingStrategyObeyPreferredConstraints;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyIgnoreDrivingDirection", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategyIgnoreDrivingDirectionDelegate routingStrategyIgnoreDrivingDirection;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetUTurnPenalty", CallingConvention=CallingConvention.Cdecl)]
        private static PenaltyDelegate routingStrategySetUTurnPenalty;
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetTotalMemoryUsage", CallingConvention=CallingConvention.Cdecl)]
        private static RouterCountQuery routingGetTotalMemoryUsage;
        /// <summary>
        /// The export names pair RoutingGetConstraints with RoutingFreeConstraints on the next
        /// field. That pairing shows only in the entry-point names, since the free call's delegate
        /// type is named LinkConstraintsDelegate.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetConstraints", CallingConvention=CallingConvention.Cdecl)]
        private static RouterConstraintsQuery routingGetConstraints;
        [NativeImport("geobase", EntryPoint="_interop_RoutingFreeConstraints", CallingConvention=CallingConvention.Cdecl)]
        private static LinkConstraintsDelegate routingFreeConstraints;
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetIntersectionAppearance", CallingConvention=CallingConvention.Cdecl)]
        private static RouterIntersectionAppearanceSet routingGetIntersectionAppearance;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetTollRoads", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategySetTollRoadsDelegate routingStrategySetTollRoads;
        /// <summary>
        /// The vehicle-spec getter and setter use RouterVehicleSpecGet and RouterVehicleSpec. The
        /// setter's type name carries no "Set", so the field name is the better guide to direction.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetVehicleSpec", CallingConvention=CallingConvention.Cdecl)]
        private static RouterVehicleSpecGet routingGetVehicleSpec;
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetVehicleSpec", CallingConvention=CallingConvention.Cdecl)]
        private static RouterVehicleSpec routingSetVehicleSpec;
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetBondedLinks", CallingConvention=CallingConvention.Cdecl)]
        private static LinkSetDelegate routingSetBondedLinks;
        /// <summary>
        /// Speed-limit and time-penalty constraints are created through two different exports and
        /// delegate types, RouteFromLinkDelegate and RouterLinkSequenceCost. Their argument lists
        /// are defined separately.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingCreateConstraintWithSpeedLimit", CallingConvention=CallingConvention.Cdecl)]
        private static RouteFromLinkDelegate routingCreateConstraintWithSpeedLimit;
        [NativeImport("geobase", EntryPoint="_interop_RoutingCreateConstraintWithTimePenalty", CallingConvention=CallingConvention.Cdecl)]
        private static RouterLinkSequenceCost routingCreateConstraintWithTimePenalty;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyForbidRoadCrossing", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategyForbidRoadCrossingDelegate routingStrategyForbidRoadCrossing;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetUseFerries", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategySetUseFerriesDelegate routingStrategySetUseFerries;
        /// <summary>
        /// RoutingResetNetwork and RoutingClearNetwork further down are distinct exports with
        /// distinct delegate types (RouterResetTypeAction and RouterBasicAction). Neither field can
        /// be assigned in place of the other.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingResetNetwork", CallingConvention=CallingConvention.Cdecl)]
        private static RouterResetTypeAction routingResetNetwork;
        [NativeImport("geobase", EntryPoint="_interop_RoutingCullRoute", CallingConvention=CallingConvention.Cdecl)]
        private static RouteAppearanceDelegate routingCullRoute;
        [NativeImport("geobase", EntryPoint="_interop_GeoBaseQueryLinkInfo", CallingConvention=CallingConvention.Cdecl)]
        private static GeoBaseQueryLinkInfoDelegate geoBaseQueryLinkInfo;
        /// <summary>
        /// The export name carries namespace-like segments that the field name shortens to
        /// geoBaseQueryStreetLinksWithinRectangle. Searching for the symbol has to use the full
        /// EntryPoint string.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_GeoBase_Routing_InflatingBoxesNetworkBuilder_QueryStreetLinksWithinRectangle", CallingConvention=CallingConvention.Cdecl)]
        private static GeoBaseQueryStreetLinksWithinRectangleDelegate geoBaseQueryStreetLinksWithinRectangle;
        [NativeImport("geobase", EntryPoint="_interop_GeoBase_Routing_NewLinkClassificationNetworkBuilder_QueryStreetLinkRouteClass", CallingConvention=CallingConvention.Cdecl)]
        private static LinkClassifyDelegate geoBaseQueryStreetLinkRouteClass;
        /// <summary>
        /// The export names pair CreateRouting with DeleteRouting on the next field. Each has its
        /// own delegate type, and nothing here ties a created object to its deletion.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_CreateRouting", CallingConvention=CallingConvention.Cdecl)]
        private static CreateRoutingDelegate createRouting;
        [NativeImport("geobase", EntryPoint="_interop_DeleteRouting", CallingConvention=CallingConvention.Cdecl)]
        private static DeleteRoutingDelegate deleteRouting;
        [NativeImport("geobase", EntryPoint="_interop_RoutingClearNetwork", CallingConvention=CallingConvention.Cdecl)]
        private static RouterBasicAction routingClearNetwork;
        /// <summary>
        /// These setters register behaviour with the native side: link-done, custom strategy
        /// function, key-access predicate and route progress. Where a managed delegate is passed as
        /// a callback, the well-known interop rule applies. Native code keeps only a function
        /// pointer, so the delegate must stay referenced from managed code for as long as native
        /// code may call it.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetOnLinkDone", CallingConvention=CallingConvention.Cdecl)]
        private static RouterDeleteCallbackSet routingSetOnLinkDone;
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetStrategyCustomFunc", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingSetStrategyCustomFuncDelegate routingSetStrategyCustomFunc;
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetStrategyKeyAccessPredicate", CallingConvention=CallingConvention.Cdecl)]
        private static KeyAccessPredicateDelegate routingSetStrategyKeyAccessPredicate;
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetRouteProgress", CallingConvention=CallingConvention.Cdecl)]
        private static RouterProgressCallbackSet routingSetRouteProgress;
        [NativeImport("geobase", EntryPoint="_interop_RoutingBuildStopNodes", CallingConvention=CallingConvention.Cdecl)]
        private static RouterStopsSet routingBuildStopNodes;
        /// <summary>
        /// The export names pair matrix calculation with RoutingFreeStopCosts on the next field.
        /// The delegate type names RouterFullRouteCalculation and RouteStopCalcSet do not show that
        /// link.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingCalculateMatrix", CallingConvention=CallingConvention.Cdecl)]
        private static RouterFullRouteCalculation routingCalculateMatrix;
        [NativeImport("geobase", EntryPoint="_interop_RoutingFreeStopCosts", CallingConvention=CallingConvention.Cdecl)]
        private static RouteStopCalcSet routingFreeStopCosts;
        [NativeImport("geobase", EntryPoint="_interop_RoutingAddStopNode", CallingConvention=CallingConvention.Cdecl)]
        private static RouterStopInsert routingAddStopNode;
        /// <summary>
        /// The delegate type's name speaks of a calculation, while the export initializes the
        /// network. The shape of the call is set by RouterStopsRouteTypeCalc, whatever its name
        /// suggests.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingInitNetwork", CallingConvention=CallingConvention.Cdecl)]
        private static RouterStopsRouteTypeCalc routingInitNetwork;
        /// <summary>
        /// Route calculation and matrix calculation are separate exports with separate delegate
        /// types, RouterLegsCalculation and RouterFullRouteCalculation. A change to one signature
        /// does not carry over to the other.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingCalculateRoute", CallingConvention=CallingConvention.Cdecl)]
        private static RouterLegsCalculation routingCalculateRoute;
        [NativeImport("geobase", EntryPoint="_interop_RoutingAddStreetLinksAroundLocations", CallingConvention=CallingConvention.Cdecl)]
        private static RouterRouteTypeStopsSet routingAddStreetLinksAroundLocations;
        [NativeImport("geobase", EntryPoint="_interop_RoutingWriteNetworkToFile", CallingConvention=CallingConvention.Cdecl)]
        private static RouterSaveDelegate routingWriteNetworkToFile;
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetIntersection", CallingConvention=CallingConvention.Cdecl)]
        private static RouterIntersectionUnmanagedSet routingGetIntersection;
        /// <summary>
        /// Several point-based intersection exports sit side by side: GetOrCreate here,
        /// QueryIntersectionAtPoint next, and RoutingEnsureIntersectionExists further down. Each
        /// one is a distinct native symbol with its own delegate type.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetOrCreateIntersectionAtPoint", CallingConvention=CallingConvention.Cdecl)]
        private static LocationRouteDelegate routingGetOrCreateIntersectionAtPoint;
        [NativeImport("geobase", EntryPoint="_interop_RoutingQueryIntersectionAtPoint", CallingConvention=CallingConvention.Cdecl)]
        private static RouterLocationPointerQuery routingQueryIntersectionAtPoint;
        [NativeImport("geobase", EntryPoint="_interop_RoutingIntersectionIsDeadend", CallingConvention=CallingConvention.Cdecl)]
        private static IntersectionIntQuery routingIntersectionIsDeadend;
        /// <summary>
        /// Profile exports come in plain and vehicle-spec forms, plus setters for vehicle spec and
        /// speeds in km/h. RoutingDeleteProfile further down is the export whose name matches their
        /// removal.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingUnmanagedProfile", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingUnmanagedProfileDelegate routingUnmanagedProfile;
        [NativeImport("geobase", EntryPoint="_interop_RoutingUnmanagedProfileSetVehicleSpec", CallingConvention=CallingConvention.Cdecl)]
        private static SetProfileVehicleDelegate routingUnmanagedProfileSetVehicleSpec;
        [NativeImport("geobase", EntryPoint="_interop_RoutingUnmanagedProfileSetSpeedsKmh", CallingConvention=CallingConvention.Cdecl)]
        private static ProfileSpeedsKmhSet routingUnmanagedProfileSetSpeedsKmh;
        [NativeImport("geobase", EntryPoint="_interop_RoutingUnmanagedProfileWithVehicleSpec", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingUnmanagedProfileWithVehicleSpecDelegate routingUnmanagedProfileWithVehicleSpec;
        /// <summary>
        /// This Find export sits next to the RoutingUnmanagedProfileWithVehicleSpec export above
        /// but uses its own delegate type. The two are not interchangeable at the call site.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_FindRoutingUnmanagedProfileWithVehicleSpec", CallingConvention=CallingConvention.Cdecl)]
        private static FindRoutingUnmanagedProfileWithVehicleSpecDelegate findRoutingUnmanagedProfileWithVehicleSpec;
        /// <summary>
        /// The fastest, shortest and pedestrian strategy exports each have a different delegate
        /// type: CreateRouterDelegate, NoArgPointerQuery and NoArgPointerFetch.
        /// RoutingDeleteStrategy is the export named for their removal.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingUnmanagedStrategyFastest", CallingConvention=CallingConvention.Cdecl)]
        private static CreateRouterDelegate routingUnmanagedStrategyFastest;
        [NativeImport("geobase", EntryPoint="_interop_RoutingUnmanagedStrategyShortest", CallingConvention=CallingConvention.Cdecl)]
        private static NoArgPointerQuery routingUnmanagedStrategyShortest;
        [NativeImport("geobase", EntryPoint="_interop_RoutingUnmanagedStrategyForPedestrian", CallingConvention=CallingConvention.Cdecl)]
        private static NoArgPointerFetch routingUnmanagedStrategyForPedestrian;
        [NativeImport("geobase", EntryPoint="_interop_RoutingDeleteProfile", CallingConvention=CallingConvention.Cdecl)]
        private static ProfileOnlyAction routingDeleteProfile;
        [NativeImport("geobase", EntryPoint="_interop_RoutingDeleteStrategy", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingDeleteStrategyDelegate routingDeleteStrategy;
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetIntersectionInfo", CallingConvention=CallingConvention.Cdecl)]
        private static RouterLocationAddressQuery routingGetIntersectionInfo;
        /// <summary>
        /// The journal exports set recording, set the file, replay, resume and end. They are
        /// declared independently, and no call order among them is enforced in this class's fields.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetRecordJournal", CallingConvention=CallingConvention.Cdecl)]
        private static RouterRecordFlagSet routingSetRecordJournal;
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetJournalFile", CallingConvention=CallingConvention.Cdecl)]
        private static RouterLoadFileDelegate routingSetJournalFile;
        [NativeImport("geobase", EntryPoint="_interop_RoutingReplayJournal", CallingConvention=CallingConvention.Cdecl)]
        private static RouterStrategyStopCountQuery routingReplayJournal;
        /// <summary>
        /// RoutingGetFullStops sits among the journal exports but its name is not journal-specific.
        /// Its delegate type RouteStopsDelegate is unrelated to theirs.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetFullStops", CallingConvention=CallingConvention.Cdecl)]
        private static RouteStopsDelegate routingGetFullStops;
        [NativeImport("geobase", EntryPoint="_interop_RoutingResumeJournal", CallingConvention=CallingConvention.Cdecl)]
        private static RouterRefreshAction routingResumeJournal;
        [NativeImport("geobase", EntryPoint="_interop_RoutingEndJournal", CallingConvention=CallingConvention.Cdecl)]
        private static RouterFullStopsSet routingEndJournal;
        [NativeImport("geobase", EntryPoint="_interop_RoutingEnsureIntersectionExists", CallingConvention=CallingConvention.Cdecl)]
        private static RouterLocationAction routingEnsureIntersectionExists;
        /// <summary>
        /// The shortest-routing enhancement and the extra processing ratio are two separate
        /// strategy exports. Each is reached only through its own field.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyEnhanceShortestRouting", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategyEnhanceShortestRoutingDelegate routingStrategyEnhanceShortestRouting;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyExtraProcessingRatio", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategyExtraProcessingRatioDelegate routingStrategyExtraProcessingRatio;
        /// <summary>
        /// The export names form a network iterator sequence: create, next and delete. Nothing in
        /// these fields links an iterator returned by the create call to the later next or delete
        /// calls.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingCreateNetworkIterator", CallingConvention=CallingConvention.Cdecl)]
        private static RouterPointerQuery routingCreateNetworkIterator;
        [NativeImport("geobase", EntryPoint="_interop_RoutingDeleteNetworkIterator", CallingConvention=CallingConvention.Cdecl)]
        private static NetworkIteratorDelegate routingDeleteNetworkIterator;
        [NativeImport("geobase", EntryPoint="_interop_RoutingNetworkIteratorNext", CallingConvention=CallingConvention.Cdecl)]
        private static NetworkIteratorNextQuery routingNetworkIteratorNext;
        /// <summary>
        /// RoutingStrategySetLinkEdits takes link edits onto a strategy. The LinkEdit exports that
        /// follow are named create, build, lookup and delete, each with its own delegate type.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetLinkEdits", CallingConvention=CallingConvention.Cdecl)]
        private static LinkEditsDelegate routingStrategySetLinkEdits;
        [NativeImport("geobase", EntryPoint="_interop_LinkEditCreate", CallingConvention=CallingConvention.Cdecl)]
        private static CreateObjectDelegate linkEditCreate;
        [NativeImport("geobase", EntryPoint="_interop_LinkEditBuild", CallingConvention=CallingConvention.Cdecl)]
        private static LinkEditDatabaseDelegate linkEditBuild;
        [NativeImport("geobase", EntryPoint="_interop_LinkEditLookup", CallingConvention=CallingConvention.Cdecl)]
        private static LinkEditLookupDelegate linkEditLookup;
        [NativeImport("geobase", EntryPoint="_interop_LinkEditDelete", CallingConvention=CallingConvention.Cdecl)]
        private static LinkEditDatabaseAction linkEditDelete;
        /// <summary>
        /// The classification and composite-link exports keep their native namespace segments in
        /// the EntryPoint while the fields use short names. A symbol lookup has to follow the
        /// EntryPoint strings.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_GeoBase_Routing_LinkClassifier_Classify", CallingConvention=CallingConvention.Cdecl)]
        private static LinkClassifierClassifyDelegate linkClassifierClassify;
        [NativeImport("geobase", EntryPoint="_interop_GeoBase_Routing_CreateCompositeLinksAndSaveForGBFS", CallingConvention=CallingConvention.Cdecl)]
        private static CreateCompositeLinksForGbfsDelegate createCompositeLinksForGbfs;
        /// <summary>
        /// Both the super-link query and the link-classification query use delegate types named
        /// after rectangles and handles. Only the export names tell the two queries apart.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingQuerySuperLinkInfo", CallingConvention=CallingConvention.Cdecl)]
        private static RectangleHandleCallback routingQuerySuperLinkInfo;
        [NativeImport("geobase", EntryPoint="_interop_RoutingQueryNewLinkClassificationInfo", CallingConvention=CallingConvention.Cdecl)]
        private static RectangleHandleAction routingQueryNewLinkClassificationInfo;
        /// <summary>
        /// The export name ends in WKT, the well-known text format for geometry. The field spells
        /// it Wkt and expands Idx to Index, so the symbol has to be found under the EntryPoint
        /// spelling.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_GeoBase_Routing_Utils_RTreeIdxToWKT", CallingConvention=CallingConvention.Cdecl)]
        private static RTreeIndexToWktDelegate rTreeIndexToWkt;
        /// <summary>
        /// The field names drop "Strategy", although both exports are
        /// RoutingStrategy...AllowedVehicleTypes. The getter uses VehicleTypeQueryDelegate rather
        /// than a name matching its setter.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetAllowedVehicleTypes", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategySetAllowedVehicleTypesDelegate routingSetAllowedVehicleTypes;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyGetAllowedVehicleTypes", CallingConvention=CallingConvention.Cdecl)]
        private static VehicleTypeQueryDelegate routingGetAllowedVehicleTypes;
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetCalcInfo", CallingConvention=CallingConvention.Cdecl)]
        private static RouterRouteCalcInfo routingGetCalcInfo;
        /// <summary>
        /// The Dijkstra and contraction-hierarchy behavior exports, RoutingSetBehavior and
        /// RoutingDeleteBehavior are four separate exports. The first two use unrelated delegate
        /// types, AllocateHandleDelegate and ContractionRouteFunctionQuery.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingUnmanagedBehaviorDijkstra", CallingConvention=CallingConvention.Cdecl)]
        private static AllocateHandleDelegate routingUnmanagedBehaviorDijkstra;
        [NativeImport("geobase", EntryPoint="_interop_RoutingUnmanagedBehaviorContractionHierarchy", CallingConvention=CallingConvention.Cdecl)]
        private static ContractionRouteFunctionQuery routingUnmanagedBehaviorContractionHierarchy;
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetBehavior", CallingConvention=CallingConvention.Cdecl)]
        private static RouterBehaviorSet routingSetBehavior;
        [NativeImport("geobase", EntryPoint="_interop_RoutingDeleteBehavior", CallingConvention=CallingConvention.Cdecl)]
        private static BehaviorAction routingDeleteBehavior;
        /// <summary>
        /// This export's name starts with Behavior rather than Routing. Its delegate type
        /// BehaviorFallbackDetourSet alone defines what the call takes.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_BehaviorSetProperties", CallingConvention=CallingConvention.Cdecl)]
        private static BehaviorFallbackDetourSet behaviorSetProperties;
        /// <summary>
        /// Custom routing access keys go through this export, separate from the key-access
        /// predicate set earlier through RoutingSetStrategyKeyAccessPredicate.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingSetCustomRoutingAccessKeys", CallingConvention=CallingConvention.Cdecl)]
        private static RouterCustomAccessKeys routingSetCustomRoutingAccessKeys;
        /// <summary>
        /// The discard-bad-access-point switch has a get and a set export. The three exports after
        /// it return a pointer, a message and an entry count for discarded entries.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategyGetDiscardBadAPs", CallingConvention=CallingConvention.Cdecl)]
        private static RoutingStrategyGetDiscardBadAPsDelegate routingStrategyGetDiscardBadAPs;
        [NativeImport("geobase", EntryPoint="_interop_RoutingStrategySetDiscardBadAPs", CallingConvention=CallingConvention.Cdecl)]
        private static DiscardBadApsDelegate routingStrategySetDiscardBadAPs;
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetDiscardedAPsPtr", CallingConvention=CallingConvention.Cdecl)]
        private static RouterEntryIndexQuery routingGetDiscardedApsPtr;
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetDiscardedAPMessage", CallingConvention=CallingConvention.Cdecl)]
        private static RouterMessageDelegate routingGetDiscardedApMessage;
        /// <summary>
        /// The field names spell "Aps" where the exports spell "APs". Searching for the native
        /// symbols has to use the EntryPoint strings.
        /// </summary>
        [NativeImport("geobase", EntryPoint="_interop_RoutingGetNumberOfDiscardedAPEntries", CallingConvention=CallingConvention.Cdecl)]
        private static RouterSizeQuery routingGetNumberOfDiscardedApEntries;
    }
}
