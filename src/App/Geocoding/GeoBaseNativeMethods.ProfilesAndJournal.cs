/*
 * Wraps native routing entry points, each reached through a delegate field of this partial class,
 * behind internal static methods that take and return raw IntPtr handles. Every method here has
 * the same shape. A non-null Settings.LoadError is thrown before any delegate is touched.
 * Otherwise the matching delegate is invoked with two extra out arguments, a GBError and an
 * error-info pointer. Both go to NativeErrorHandler.CheckError before any native result is
 * returned. The two methods that take text first turn it into pinned, null-terminated UTF-8 bytes.
 * Handles returned here carry no ownership tracking, so callers hold them and pass them back in.
 */
namespace App.Geocoding {
    using System;
    
    
    internal partial class GeoBaseNativeMethods {
        
        /// <summary>
        /// Forwards every route argument to routingCalculateRoute unchanged. path, directions, cost
        /// and extra are ref, so the caller's current values go in and whatever the native call
        /// writes comes back. resultCount is filled by the call, and the int result is handed back
        /// only after CheckError has seen the error outputs.
        /// </summary>
        internal static int CalculateRoute(
                    System.IntPtr handle, 
                    System.IntPtr queryHandle, 
                    int startIndex, 
                    int endIndex, 
                    int flags, 
                    Zennetia.GeoBase.Routing.RouteTypes routeType, 
                    Zennetia.GeoBase.Routing.LinkCost linkCost, 
                    int costLimit, 
                    ref System.IntPtr path, 
                    ref System.IntPtr directions, 
                    ref double cost, 
                    bool includeDetails, 
                    ref System.IntPtr extra, 
                    out int resultCount, 
                    System.IntPtr progress) {
            // This guard comes before every native call in this class. The same stored exception
            // object is thrown by each method, and throwing an existing instance replaces its
            // stack trace with this call site.
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    int result = 0;
                    // The final two out arguments exist only inside this try and carry the native
                    // error report. They are declared inline so each call gets fresh ones.
                    result = routingCalculateRoute.Invoke(handle, queryHandle, startIndex, endIndex, flags, routeType, linkCost, costLimit, ref path, ref directions, ref cost, includeDetails, ref extra, out resultCount, progress, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    // Invoke has already returned by this point, so the ref and out values are
                    // already in the caller's variables even if CheckError throws and result is
                    // discarded.
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes a raw block of count RouteStopFullUnmanaged structs to
        /// routingAddStreetLinksAroundLocations. Nothing here pins, copies or bounds-checks the
        /// stops, so the caller must keep that memory fixed and valid for count elements until the
        /// call returns. append and progress pass through as given.
        /// </summary>
        internal static unsafe void SetRouteStops(
                    System.IntPtr handle, 
                    Zennetia.GeoBase.Routing.RouteTypes routeType, 
                    Zennetia.GeoBase.Routing.RouteStopFullUnmanaged* stops, 
                    int count, 
                    bool append, 
                    System.IntPtr progress) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    // The typed pointer is widened to void* only to match the delegate's parameter
                    // type; the address itself is unchanged.
                    void* stopsPointer = ((void*)(stops));
                    routingAddStreetLinksAroundLocations.Invoke(handle, routeType, stopsPointer, count, append, progress, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Sends bounds and text to routingWriteNetworkToFile and returns the int it yields.
        /// exactMatch and includePartial pass through untouched, and text is converted to
        /// terminated UTF-8 first.
        /// </summary>
        internal static unsafe int SearchPlaces(
                    System.IntPtr handle, 
                    System.IntPtr queryHandle, 
                    Zennetia.GeoBase.Rectangle bounds, 
                    string text, 
                    bool exactMatch, 
                    bool includePartial) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    int count = 0;
                    // Appending "\0" before encoding puts a terminator at the end of the bytes,
                    // e.g. "abc" becomes 61 62 63 00, four bytes. A null text concatenates to just
                    // "\0", so it arrives as an empty string. Because the array always holds at
                    // least one byte, the pinned pointer is never null. The pin lasts only while
                    // this block runs.
                    fixed (byte* textBytes = System.Text.Encoding.UTF8.GetBytes(text + "\0")) {
                        count = routingWriteNetworkToFile.Invoke(handle, queryHandle, bounds, textBytes, exactMatch, includePartial, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                        NativeErrorHandler.CheckError(error, errorInfo);
                    }
                    // count was assigned inside the fixed block; it is returned after the pin on
                    // the byte array has been released.
                    return count;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Hands intersection by ref to routingGetIntersection, so the native call works directly
        /// on the caller's IntersectionUnmanaged and may overwrite its fields in place. Nothing is
        /// returned.
        /// </summary>
        internal static void UpdateIntersection(
                    System.IntPtr handle, 
                    System.IntPtr intersectionHandle, 
                    ref Zennetia.GeoBase.Routing.IntersectionUnmanaged intersection) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingGetIntersection.Invoke(handle, intersectionHandle, ref intersection, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Returns the IntPtr produced by routingGetOrCreateIntersectionAtPoint for location as is.
        /// A zero pointer reaches the caller unchanged unless CheckError throws first.
        /// </summary>
        internal static System.IntPtr FindNearestNode(
                    System.IntPtr handle, 
                    Zennetia.GeoBase.LatLon location) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    System.IntPtr result = default(System.IntPtr);
                    result = routingGetOrCreateIntersectionAtPoint.Invoke(handle, location, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Same shape as FindNearestNode, but it calls routingQueryIntersectionAtPoint. The
        /// returned pointer is passed through without inspection.
        /// </summary>
        internal static System.IntPtr FindNearestLink(
                    System.IntPtr handle, 
                    Zennetia.GeoBase.LatLon location) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    System.IntPtr result = default(System.IntPtr);
                    result = routingQueryIntersectionAtPoint.Invoke(handle, location, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes records to routingIntersectionIsDeadend and returns its int result unchanged once
        /// CheckError has run.
        /// </summary>
        internal static int GetRecordCount(System.IntPtr records) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    int recordCount = 0;
                    recordCount = routingIntersectionIsDeadend.Invoke(records, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return recordCount;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Obtains a handle from routingUnmanagedProfile given only the enabled flag. The caller
        /// becomes the holder of that pointer.
        /// </summary>
        internal static System.IntPtr CreateContext(bool enabled) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    System.IntPtr result = default(System.IntPtr);
                    result = routingUnmanagedProfile.Invoke(enabled, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Applies vehicleSpec to an existing handle through routingUnmanagedProfileSetVehicleSpec.
        /// objectHandle is not checked here, so a zero or stale pointer reaches native code.
        /// </summary>
        internal static void SetVehicleSpec(System.IntPtr objectHandle, Zennetia.GeoBase.Routing.VehicleSpec vehicleSpec) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingUnmanagedProfileSetVehicleSpec.Invoke(objectHandle, vehicleSpec, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Hands the weights array to routingUnmanagedProfileSetSpeedsKmh whole. This method checks
        /// neither its length nor its values.
        /// </summary>
        internal static void SetWeights(System.IntPtr objectHandle, double[] weights) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingUnmanagedProfileSetSpeedsKmh.Invoke(objectHandle, weights, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Differs from CreateContext in that a vehicleSpec is supplied together with enabled, in
        /// one call to routingUnmanagedProfileWithVehicleSpec. The resulting pointer is returned.
        /// </summary>
        internal static System.IntPtr CreateVehicleHandle(Zennetia.GeoBase.Routing.VehicleSpec vehicleSpec, bool enabled) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    System.IntPtr result = default(System.IntPtr);
                    result = routingUnmanagedProfileWithVehicleSpec.Invoke(vehicleSpec, enabled, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes owner and vehicleSpec to findRoutingUnmanagedProfileWithVehicleSpec and returns
        /// the pointer it yields, zero included.
        /// </summary>
        internal static System.IntPtr AddVehicle(System.IntPtr owner, Zennetia.GeoBase.Routing.VehicleSpec vehicleSpec) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    System.IntPtr result = default(System.IntPtr);
                    result = findRoutingUnmanagedProfileWithVehicleSpec.Invoke(owner, vehicleSpec, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Parameterless; returns the handle from routingUnmanagedStrategyFastest. CreateMap and
        /// CreateNetwork follow the same pattern with the Shortest and ForPedestrian delegates.
        /// </summary>
        internal static System.IntPtr CreateRouter() {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    System.IntPtr result = default(System.IntPtr);
                    result = routingUnmanagedStrategyFastest.Invoke(out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Returns the handle produced by routingUnmanagedStrategyShortest, which takes no inputs
        /// besides the error outputs.
        /// </summary>
        internal static System.IntPtr CreateMap() {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    System.IntPtr result = default(System.IntPtr);
                    result = routingUnmanagedStrategyShortest.Invoke(out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Returns the handle produced by routingUnmanagedStrategyForPedestrian; like its two
        /// siblings it has no inputs.
        /// </summary>
        internal static System.IntPtr CreateNetwork() {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    System.IntPtr result = default(System.IntPtr);
                    result = routingUnmanagedStrategyForPedestrian.Invoke(out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes objectHandle to routingDeleteProfile. No state in this class records that a
        /// handle has been passed here, so calling again with the same value reaches native code
        /// again.
        /// </summary>
        internal static void ReleaseHandle(System.IntPtr objectHandle) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingDeleteProfile.Invoke(objectHandle, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes queryHandle to routingDeleteStrategy. As with ReleaseHandle, repeated calls with
        /// one value are not detected in managed code.
        /// </summary>
        internal static void CloseHandle(System.IntPtr queryHandle) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingDeleteStrategy.Invoke(queryHandle, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Calls routingGetIntersectionInfo for location and lets it fill the caller's gb_address
        /// and GeoEntryInfo through their ref parameters. Both hold whatever was written even if
        /// CheckError then throws.
        /// </summary>
        internal static void GetAddress(System.IntPtr handle, Zennetia.GeoBase.LatLon location, ref Zennetia.GeoBase.GBMarshalHelper.gb_address address, ref Zennetia.GeoBase.GBMarshalHelper.GeoEntryInfo details) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingGetIntersectionInfo.Invoke(handle, location, ref address, ref details, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Forwards the int option to routingSetRecordJournal without any range check.
        /// </summary>
        internal static void SetOption(System.IntPtr handle, int option) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingSetRecordJournal.Invoke(handle, option, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes text to routingSetJournalFile as pinned, null-terminated UTF-8, using the same
        /// conversion as SearchPlaces. A null text therefore arrives as an empty string.
        /// </summary>
        internal static unsafe void LoadFile(System.IntPtr handle, string text) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    // The byte array is a temporary that only this fixed statement pins, so the
                    // native side can use the pointer only for the length of this call.
                    fixed (byte* textBytes = System.Text.Encoding.UTF8.GetBytes(text + "\0")) {
                        routingSetJournalFile.Invoke(handle, textBytes, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                        NativeErrorHandler.CheckError(error, errorInfo);
                    }
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Reports through out count rather than a return value; routingReplayJournal assigns it.
        /// When LoadError is set the method throws, and count is never assigned.
        /// </summary>
        internal static void GetItemCount(System.IntPtr handle, System.IntPtr owner, out int count, System.IntPtr progress) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingReplayJournal.Invoke(handle, owner, out count, progress, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes handle and item to routingGetFullStops and returns nothing, so any effect shows
        /// only in native state.
        /// </summary>
        internal static void RemoveItem(System.IntPtr handle, System.IntPtr item) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingGetFullStops.Invoke(handle, item, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Single-handle call into routingResumeJournal with no other inputs.
        /// </summary>
        internal static void Reset(System.IntPtr handle) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingResumeJournal.Invoke(handle, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Forwards handle, key and count to routingEndJournal. count is not checked against
        /// anything here, so zero or negative values pass through.
        /// </summary>
        internal static void SetValue(System.IntPtr handle, System.IntPtr key, int count) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingEndJournal.Invoke(handle, key, count, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes location to routingEnsureIntersectionExists for the given handle. No handle or
        /// pointer comes back to the caller.
        /// </summary>
        internal static void SetLocation(System.IntPtr handle, Zennetia.GeoBase.LatLon location) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingEnsureIntersectionExists.Invoke(handle, location, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Forwards the int mode to routingStrategyEnhanceShortestRouting unvalidated.
        /// </summary>
        internal static void SetMode(System.IntPtr handle, int mode) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingStrategyEnhanceShortestRouting.Invoke(handle, mode, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes the float speed to routingStrategyExtraProcessingRatio as is. NaN or negative
        /// values are not filtered here.
        /// </summary>
        internal static void SetSpeed(System.IntPtr handle, float speed) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingStrategyExtraProcessingRatio.Invoke(handle, speed, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Returns the pointer that routingCreateNetworkIterator yields for handle. Destroy takes a
        /// pointer and hands it to routingDeleteNetworkIterator.
        /// </summary>
        internal static System.IntPtr GetHandle(System.IntPtr handle) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    System.IntPtr result = default(System.IntPtr);
                    result = routingCreateNetworkIterator.Invoke(handle, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes target to routingDeleteNetworkIterator. Repeated calls with the same pointer are
        /// not detected in managed code.
        /// </summary>
        internal static void Destroy(System.IntPtr target) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingDeleteNetworkIterator.Invoke(target, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Calls routingNetworkIteratorNext with target and handle in that order and returns the
        /// pointer it yields. A zero return is passed back unchanged.
        /// </summary>
        internal static System.IntPtr Merge(System.IntPtr target, System.IntPtr handle) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    System.IntPtr result = default(System.IntPtr);
                    result = routingNetworkIteratorNext.Invoke(target, handle, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Passes owner and other to routingStrategySetLinkEdits; argument order matters because
        /// they are forwarded positionally.
        /// </summary>
        internal static void Connect(System.IntPtr owner, System.IntPtr other) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    routingStrategySetLinkEdits.Invoke(owner, other, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Parameterless; returns the pointer produced by linkEditCreate.
        /// </summary>
        internal static System.IntPtr CreateCache() {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    System.IntPtr result = default(System.IntPtr);
                    result = linkEditCreate.Invoke(out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                    return result;
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
        
        /// <summary>
        /// Forwards first, second and the two delegates to linkEditBuild. Any callbacks in edits
        /// and options stay reachable from this method only while the call runs, so a caller whose
        /// native side keeps them afterwards must hold its own references to them.
        /// </summary>
        internal static void ApplyLinkEdits(System.IntPtr first, System.IntPtr second, Zennetia.GeoBase.Routing.LinkEdit.CompiledLinkEdits.WarningDelegate edits, Zennetia.GeoBase.Routing.LinkEdit.CompiledLinkEdits.PolygonQueryDelegate options) {
            if ((Zennetia.GeoBase.Settings.LoadError == null)) {
                try {
                    linkEditBuild.Invoke(first, second, edits, options, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorInfo);
                    NativeErrorHandler.CheckError(error, errorInfo);
                }
                finally {
                }
            }
            else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }
    }
}
