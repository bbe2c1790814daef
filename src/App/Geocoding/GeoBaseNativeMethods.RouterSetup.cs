/*
 * Thin static wrappers that forward routing and geobase calls to native entry points held in
 * delegate members such as createRouting and routingInitNetwork. Every method follows the same
 * sequence: throw Settings.LoadError when it is set, invoke exactly one delegate with out
 * parameters for an error code and an exception handle, then pass both to
 * NativeErrorHandler.ThrowOnError before returning anything. Most calls take an IntPtr session or
 * handle that the caller supplies; CreateSession produces one from createRouting, and CloseSession
 * passes one to deleteRouting. No state is kept here beyond those shared delegates and Settings.
 */
using System;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;

namespace App.Geocoding
{
    internal partial class GeoBaseNativeMethods
    {
        /// <summary>
        /// Forwards handle and item unchanged to routingStrategySetUTurnPenalty; nothing is
        /// returned, so a failure can surface only through ThrowOnError.
        /// </summary>
        internal static void ReleaseItem(IntPtr handle, uint item)
        {
            // The load check runs before any delegate is touched, so once Settings.LoadError is
            // set every wrapper in this class throws that same stored exception instead of
            // invoking native code.
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingStrategySetUTurnPenalty.Invoke(handle, item, out error, out exception);
                // The error code and exception handle are produced by the native call itself, so
                // this must follow the Invoke; running it earlier would inspect uninitialized out
                // values.
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Returns the UIntPtr from routingGetTotalMemoryUsage for the given session.
        /// </summary>
        internal static UIntPtr GetSize(IntPtr session)
        {
            var _result = default(UIntPtr);
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                _result = routingGetTotalMemoryUsage.Invoke(session, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
                // The result is returned only after ThrowOnError has seen the error outputs, so a
                // caller never receives a value from a call that reported an error but was not
                // checked.
                return _result;
            }finally{
            }
        }

        /// <summary>
        /// Forwards to routingGetConstraints; zones and timeZone are passed by ref, so the native
        /// side can write new values back into the caller's variables.
        /// </summary>
        internal static void LookupTimeZone(IntPtr session, LatLon location, ref IntPtr zones, uint zoneCount, ref Zennetia.GeoBase.TimeZone timeZone, bool exact)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                // zoneCount is passed as given and is not compared with anything reachable through
                // zones here, so the caller keeps the two consistent.
                routingGetConstraints.Invoke(session, location, ref zones, zoneCount, ref timeZone, exact, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Passes session and item to routingFreeConstraints.
        /// </summary>
        internal static void AttachItem(IntPtr session, IntPtr item)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingFreeConstraints.Invoke(session, item, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Hands the appearance struct by ref to routingGetIntersectionAppearance, so the caller's
        /// IntersectionAppearanceUnmanaged can be filled or changed in place.
        /// </summary>
        internal static void SetIntersectionAppearance(IntPtr session, IntPtr route, ref IntersectionAppearanceUnmanaged appearance)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingGetIntersectionAppearance.Invoke(session, route, ref appearance, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Forwards the integer priority unchanged to routingStrategySetTollRoads; no range check
        /// is made here, so any int reaches native code.
        /// </summary>
        internal static void SetPriority(IntPtr handle, int priority)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingStrategySetTollRoads.Invoke(handle, priority, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// vehicle_spec is an out parameter filled by routingGetVehicleSpec, so the caller needs no
        /// initialized value.
        /// </summary>
        internal static void GetVehicleSpec(IntPtr session, out VehicleSpec vehicle_spec)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingGetVehicleSpec.Invoke(session, out vehicle_spec, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Passes the VehicleSpec by value to routingSetVehicleSpec, so changes the callee makes to
        /// its copy are not seen by the caller.
        /// </summary>
        internal static void SetVehicleSpec2(IntPtr session, VehicleSpec vehicle_spec)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingSetVehicleSpec.Invoke(session, vehicle_spec, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Sends a raw ulong buffer and its element count to routingSetBondedLinks.
        /// </summary>
        internal static unsafe void SetIdBuffer(IntPtr target, ulong* ids, int count)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                // The pointer is only reinterpreted as void*, with no pinning or copying, so the
                // caller supplies memory that stays fixed for the call, for example from a fixed
                // block or stackalloc, holding at least count ulong values.
                var buffer = (void*)ids;
                GBError error;
                IntPtr exception;
                routingSetBondedLinks.Invoke(target, buffer, count, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Forwards every argument unchanged to routingCreateConstraintWithSpeedLimit; flags is
        /// passed through as a plain uint and count is passed separately from ids.
        /// </summary>
        internal static void AddRestrictedArea(IntPtr target, ulong key, ulong[] ids, int count, LatLon location, LatLon first, LatLon second, uint flags)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                // count is not compared with ids.Length here; a caller passing an array of 4 ids
                // with count 4 keeps them in step, while any mismatch reaches native code as
                // given.
                routingCreateConstraintWithSpeedLimit.Invoke(target, key, ids, count, location, first, second, flags, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Same argument list as AddRestrictedArea, but it invokes
        /// routingCreateConstraintWithTimePenalty instead, so the two differ only in which native
        /// entry point receives the data.
        /// </summary>
        internal static void UpdateRestrictedArea(IntPtr target, ulong key, ulong[] ids, int count, LatLon location, LatLon first, LatLon second, uint flags)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingCreateConstraintWithTimePenalty.Invoke(target, key, ids, count, location, first, second, flags, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Forwards limit unchanged to routingStrategyForbidRoadCrossing.
        /// </summary>
        internal static void SetLimit(IntPtr handle, int limit)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingStrategyForbidRoadCrossing.Invoke(handle, limit, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Forwards the bool to routingStrategySetUseFerries for the given handle.
        /// </summary>
        internal static void SetEnabled(IntPtr handle, bool enabled)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingStrategySetUseFerries.Invoke(handle, enabled, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Passes the RouteResetType value to routingResetNetwork, which selects what is reset for
        /// the session.
        /// </summary>
        internal static void ResetRoute(IntPtr session, RouteResetType reset)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingResetNetwork.Invoke(session, reset, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// first and second are passed by ref to routingCullRoute, so after the call the caller's
        /// variables hold whatever handles the native side left in them; context is passed through
        /// unchanged.
        /// </summary>
        internal static void ExchangeHandles(IntPtr session, ref IntPtr first, ref IntPtr second, IntPtr context)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingCullRoute.Invoke(session, ref first, ref second, context, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Returns the int produced by geoBaseQueryLinkInfo, which also receives address and
        /// idCount by ref, so both can be updated for the caller.
        /// </summary>
        internal static int GetFeatureAddresses(FeatureInfo feature, uint classId, ref GBMarshalHelper.gb_address address, uint[] ids, ref int idCount, uint bufferSize)
        {
            var _result = 0;
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                // ids and bufferSize are passed independently; with a 16-element ids array the
                // caller would pass bufferSize 16, since nothing here derives one from the other.
                _result = geoBaseQueryLinkInfo.Invoke(feature, classId, ref address, ids, ref idCount, bufferSize, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
                return _result;
            }finally{
            }
        }

        /// <summary>
        /// bounds is passed by ref to geoBaseQueryStreetLinksWithinRectangle along with the class
        /// filter and classMap pointer; the int it returns is handed back once ThrowOnError has
        /// run.
        /// </summary>
        internal static int FindClassifiedFeatures(ref Rectangle bounds, FeatureClass featureClass, IntPtr classMap)
        {
            var _result = 0;
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                _result = geoBaseQueryStreetLinksWithinRectangle.Invoke(ref bounds, featureClass, classMap, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
                return _result;
            }finally{
            }
        }

        /// <summary>
        /// Unlike FindClassifiedFeatures, bounds goes by value here, and data is an out struct
        /// filled by geoBaseQueryStreetLinkRouteClass.
        /// </summary>
        internal static int GetClassificationData(ulong key, Rectangle bounds, out NewClassificationData data)
        {
            var _result = 0;
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                _result = geoBaseQueryStreetLinkRouteClass.Invoke(key, bounds, out data, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
                return _result;
            }finally{
            }
        }

        /// <summary>
        /// Produces a new session handle from createRouting; this is the IntPtr the session-based
        /// wrappers here take as their first argument.
        /// </summary>
        internal static IntPtr CreateSession()
        {
            IntPtr _result = default(IntPtr);
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                // If ThrowOnError throws, the handle in _result is never returned to the caller.
                _result = createRouting.Invoke(out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
                return _result;
            }finally{
            }
        }

        /// <summary>
        /// Passes the session to deleteRouting; the handle is not cleared here, so the caller
        /// should not pass it to other wrappers afterwards.
        /// </summary>
        internal static void CloseSession(IntPtr session)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                deleteRouting.Invoke(session, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Calls routingClearNetwork on the session, which is distinct from CloseSession: the
        /// handle is not given to deleteRouting.
        /// </summary>
        internal static void FlushSession(IntPtr session)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingClearNetwork.Invoke(session, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Forwards the Route.RouteMode value to routingSetOnLinkDone for the session.
        /// </summary>
        internal static void SetRouteMode(IntPtr session, Route.RouteMode mode)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingSetOnLinkDone.Invoke(session, mode, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Passes the callback delegate and the opaque user_data pointer to
        /// routingSetStrategyCustomFunc; user_data is not interpreted here.
        /// </summary>
        internal static void SetRouteOption(IntPtr route, RouteCustomEvalCallback callback, IntPtr user_data)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingSetStrategyCustomFunc.Invoke(route, callback, user_data, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Passes the KeyAccessPredicate delegate to routingSetStrategyKeyAccessPredicate for the
        /// given route.
        /// </summary>
        internal static void SetRouteFlag(IntPtr route, KeyAccessPredicate predicate)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingSetStrategyKeyAccessPredicate.Invoke(route, predicate, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Forwards the RoutingProfile2 value to routingSetRouteProgress.
        /// </summary>
        internal static void SetRoutingProfile(IntPtr session, NativeRouting.RoutingProfile2 profile)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingSetRouteProgress.Invoke(session, profile, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Sends a managed stops array and a separate count to routingBuildStopNodes; count is not
        /// checked against stops.Length.
        /// </summary>
        internal static void SetRouteStops(IntPtr session, RouteStopFullUnmanaged[] stops, int count)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingBuildStopNodes.Invoke(session, stops, count, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Forwards thirteen arguments unchanged to routingCalculateMatrix; stop is passed by ref
        /// so it can be updated in place, while indices and index_count, like stops and count,
        /// travel as separate array and length pairs.
        /// </summary>
        internal static void InsertRouteStop(IntPtr session, RouteStopFullUnmanaged[] stops, int count, ref RouteStopFullUnmanaged stop, int insert_index, IntPtr options, bool optimize, int mode, LinkCost link_cost, bool keep_order, int[] indices, int index_count, IntPtr context)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingCalculateMatrix.Invoke(session, stops, count, ref stop, insert_index, options, optimize, mode, link_cost, keep_order, indices, index_count, context, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Passes a single stop by ref together with the done flag to routingFreeStopCosts.
        /// </summary>
        internal static void UpdateRouteStop(ref RouteStopFullUnmanaged stop, bool done)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                GBError error;
                IntPtr exception;
                routingFreeStopCosts.Invoke(ref stop, done, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Pointer counterpart of SetRouteStops: the stops go as raw memory to routingAddStopNode
        /// together with done and context.
        /// </summary>
        internal static unsafe void ApplyRouteStops(IntPtr session, RouteStopFullUnmanaged* stops, int count, bool done, IntPtr context)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                // The cast does no pinning, so the caller keeps the RouteStopFullUnmanaged block
                // fixed and at least count elements long for the duration of the call.
                var buffer = (void*)stops;
                GBError error;
                IntPtr exception;
                routingAddStopNode.Invoke(session, buffer, count, done, context, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }

        /// <summary>
        /// Sends the raw stop buffer, options, free_buffer flag and route_type to
        /// routingInitNetwork; free_buffer is passed through as given, and nothing here frees the
        /// buffer.
        /// </summary>
        internal static unsafe void CalculateRoute(IntPtr session, RouteStopFullUnmanaged* stops, int count, IntPtr options, bool free_buffer, RouteTypes route_type, IntPtr context)
        {
            if(Settings.LoadError != null) throw Settings.LoadError;
            try
            {
                var buffer = (void*)stops;
                GBError error;
                IntPtr exception;
                // The void* buffer comes from the caller's pointer with no copy, so the memory
                // behind stops has to stay valid until this Invoke returns.
                routingInitNetwork.Invoke(session, buffer, count, options, free_buffer, route_type, context, out error, out exception);
                NativeErrorHandler.ThrowOnError(error, exception);
            }finally{
            }
        }
    }
}
