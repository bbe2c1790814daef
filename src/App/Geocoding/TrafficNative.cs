/*
 * Bridges managed code to the native geobase library for traffic data. It creates and deletes
 * native traffic objects, historical, real-time and managed-callback sources, registers a source
 * with a traffic object, fills link-speed buffers and attaches speed overrides to routing
 * strategies. Native objects cross the boundary as raw IntPtr handles; nothing here frees them
 * apart from the matching Delete method. Each wrapper rethrows any stored Settings.LoadError,
 * calls the imported function through its delegate field with two out parameters for an error code
 * and a message pointer, then passes both to NativeErrorHandler.Check.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;

namespace App.Geocoding {
    /// <summary>
    /// The class is static in use: nothing creates an instance, and all state is the delegate
    /// fields below. Each field names a geobase entry point with the Cdecl convention through its
    /// NativeImport attribute, and the class itself never assigns them.
    /// </summary>
    [GeneratedNative]
    internal class TrafficNative
    {
        /* Constructors/destructors */
        [NativeImport("geobase", EntryPoint = "_interop_TrafficCreateUnmanaged", CallingConvention = CallingConvention.Cdecl)]
        private static TrafficCreateCallback trafficCreateUnmanaged;
        /// <summary>
        /// Releases a handle produced by trafficCreateUnmanaged; it is reached only through
        /// DeleteTraffic.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_TrafficDeleteUnmanaged", CallingConvention = CallingConvention.Cdecl)]
        private static TrafficDeleteCallback trafficDeleteUnmanaged;
        /// <summary>
        /// Takes two handles, one typed Traffic* and one ITrafficSource*, so the source is attached
        /// to an existing traffic object rather than created here.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_TrafficRegisterSource", CallingConvention = CallingConvention.Cdecl)]
        private static TrafficRegisterSourceCallback trafficRegisterSource;
        /* Functions */
        [NativeImport("geobase", EntryPoint = "_interop_TrafficFillLinkSpeedsMph", CallingConvention = CallingConvention.Cdecl)]
        private static TrafficFillLinkSpeedsCallback trafficFillLinkSpeedsMph;
        /// <summary>
        /// Works on a single source handle, unlike trafficFillLinkSpeedsMph, which works on a whole
        /// traffic object.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_TrafficSourceFillLinkSpeedsMph", CallingConvention = CallingConvention.Cdecl)]
        private static TrafficSourceFillLinkSpeedsCallback trafficSourceFillLinkSpeedsMph;
        /// <summary>
        /// Turns a managed ManagedTrafficSource into a native handle, so native code can use
        /// managed code as a traffic source.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_ManagedSourceWrapperCreate", CallingConvention = CallingConvention.Cdecl)]
        private static ManagedSourceWrapperCreateCallback managedSourceWrapperCreate;
        [NativeImport("geobase", EntryPoint = "_interop_ManagedSourceWrapperDelete", CallingConvention = CallingConvention.Cdecl)]
        private static ManagedSourceWrapperDeleteCallback managedSourceWrapperDelete;
        /// <summary>
        /// Historical sources start empty and get their data through historicalTrafficLoadFile.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_HistoricalTrafficCreate", CallingConvention = CallingConvention.Cdecl)]
        private static HistoricalTrafficCreateCallback historicalTrafficCreate;
        [NativeImport("geobase", EntryPoint = "_interop_HistoricalTrafficDelete", CallingConvention = CallingConvention.Cdecl)]
        private static HistoricalTrafficDeleteCallback historicalTrafficDelete;
        [NativeImport("geobase", EntryPoint = "_interop_HistoricalTrafficLoadFile", CallingConvention = CallingConvention.Cdecl)]
        private static HistoricalTrafficLoadFileCallback historicalTrafficLoadFile;
        /// <summary>
        /// Real-time sources are filled entry by entry through realTimeAddEntry, and their units
        /// are set through realTimeSetTrafficUnits.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_RealTimeTrafficSourceCreate", CallingConvention = CallingConvention.Cdecl)]
        private static RealTimeTrafficSourceCreateCallback realTimeTrafficSourceCreate;
        [NativeImport("geobase", EntryPoint = "_interop_RealTimeTrafficSourceDelete", CallingConvention = CallingConvention.Cdecl)]
        private static RealTimeTrafficSourceDeleteCallback realTimeTrafficSourceDelete;
        [NativeImport("geobase", EntryPoint = "_interop_RealTimeAddEntry", CallingConvention = CallingConvention.Cdecl)]
        private static RealTimeAddEntryCallback realTimeAddEntry;
        [NativeImport("geobase", EntryPoint = "_interop_RealTimeSetTrafficUnits", CallingConvention = CallingConvention.Cdecl)]
        private static RealTimeSetTrafficUnitsCallback realTimeSetTrafficUnits;
        /// <summary>
        /// Set takes both a traffic handle and a strategy handle, while Get and Remove below take
        /// only the strategy handle.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_TrafficSetLinkSpeedOverride", CallingConvention = CallingConvention.Cdecl)]
        private static TrafficSetLinkSpeedOverrideCallback trafficSetLinkSpeedOverride;
        [NativeImport("geobase", EntryPoint = "_interop_TrafficGetLinkSpeedOverride", CallingConvention = CallingConvention.Cdecl)]
        private static TrafficGetLinkSpeedOverrideCallback trafficGetLinkSpeedOverride;
        [NativeImport("geobase", EntryPoint = "_interop_TrafficRemoveLinkSpeedOverride", CallingConvention = CallingConvention.Cdecl)]
        private static TrafficRemoveLinkSpeedOverrideCallback trafficRemoveLinkSpeedOverride;

        /// <summary>
        /// Running EnsureLoaded in the static constructor means it has run before any wrapper in
        /// this class can call a delegate field.
        /// </summary>
        static TrafficNative() { NativeMethods.EnsureLoaded(); }

        /* Constructors/destructors */
        internal static IntPtr CreateTraffic()
        {
            // A load failure recorded earlier in Settings.LoadError is rethrown here before the
            // delegate field is touched, and the same check opens every wrapper in this class.
            if (Settings.LoadError != null) throw Settings.LoadError;
            // Starts as IntPtr.Zero, and the native call always overwrites it.
            IntPtr return_ = default(IntPtr);
            GBError delegateError; IntPtr delegateErrorMessage;

            // The native side reports failure through the two out values rather than by throwing.
            // The returned handle is passed back only after Check has seen them.
            return_ = trafficCreateUnmanaged(out delegateError, out delegateErrorMessage);
            // The message comes back as a raw pointer, not a string, so reading it is left to
            // NativeErrorHandler.Check.
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);

            return return_;
        }

        /// <summary>
        /// The handle should not be used after this call. Nothing here sets it to zero, so the
        /// caller must drop its own copy.
        /// </summary>
        internal static void DeleteTraffic(IntPtr traffic)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            GBError delegateError; IntPtr delegateErrorMessage;
            trafficDeleteUnmanaged(traffic, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);
        }

        /// <summary>
        /// Both handles are passed through unchanged. This class keeps no record of the
        /// registration, so any ownership link between them is up to the native side.
        /// </summary>
        internal static void RegisterSource(IntPtr traffic, IntPtr source)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            GBError delegateError; IntPtr delegateErrorMessage;
            trafficRegisterSource(traffic, source, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);
        }

        /* Functions */
        internal unsafe static void FillLinkSpeedsMph(IntPtr traffic, Zennetia.GeoBase.Traffic.LinkInfo* linkInfo, int numLinkInfos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            // The cast only changes the static pointer type, and the same address goes to native
            // code. The caller must keep the buffer fixed and valid for numLinkInfos LinkInfo
            // entries until the call returns, since numLinkInfos is not checked here.
            void* _linkInfo = (void*)linkInfo;
            GBError delegateError; IntPtr delegateErrorMessage;
            trafficFillLinkSpeedsMph(traffic, _linkInfo, numLinkInfos, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);
        }

        /// <summary>
        /// Same buffer rules as FillLinkSpeedsMph, but it is asked of a single source handle
        /// instead of the traffic object.
        /// </summary>
        internal unsafe static void FillSourceLinkSpeedsMph(IntPtr source, Zennetia.GeoBase.Traffic.LinkInfo* linkInfos, int numLinkInfos)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            void* _linkInfos = (void*)linkInfos;
            GBError delegateError; IntPtr delegateErrorMessage;
            trafficSourceFillLinkSpeedsMph(source, _linkInfos, numLinkInfos, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);
        }

        /// <summary>
        /// The callback is handed to native code during this call, and this class keeps no
        /// reference to it afterwards, so keeping it alive for as long as the wrapper handle is
        /// used falls to the caller.
        /// </summary>
        internal static IntPtr CreateManagedSourceWrapper(ManagedTrafficSource callback)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            IntPtr return_ = default(IntPtr);
            GBError delegateError; IntPtr delegateErrorMessage;

            return_ = managedSourceWrapperCreate(callback, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);

            return return_;
        }

        /// <summary>
        /// Pairs with CreateManagedSourceWrapper; the handle is typed ManagedTrafficSource* on the
        /// native side.
        /// </summary>
        internal static void DeleteManagedSourceWrapper(IntPtr wrapper)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            GBError delegateError; IntPtr delegateErrorMessage;
            managedSourceWrapperDelete(wrapper, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);
        }

        internal static IntPtr CreateHistoricalTraffic()
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            IntPtr return_ = default(IntPtr);
            GBError delegateError; IntPtr delegateErrorMessage;

            return_ = historicalTrafficCreate(out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);

            return return_;
        }

        /// <summary>
        /// Pairs with CreateHistoricalTraffic, and the handle must not be passed to
        /// LoadHistoricalFile after this call.
        /// </summary>
        internal static void DeleteHistoricalTraffic(IntPtr traff)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            GBError delegateError; IntPtr delegateErrorMessage;
            historicalTrafficDelete(traff, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);
        }

        internal unsafe static void LoadHistoricalFile(IntPtr traff, string fname)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            // Appending "\0" gives native code a NUL-terminated UTF-8 string. For example "a.dat"
            // becomes six bytes, and a non-ASCII character such as "é" takes two bytes before the
            // terminator. A null fname joins to "\0" alone, an empty string. The fixed block pins
            // the array only until the closing brace, so the pointer is valid just for the native
            // call.
            fixed (byte* _fname = System.Text.Encoding.UTF8.GetBytes(fname + "\0"))
            {
                // Declared inside the fixed block because the call that fills them must run while
                // the array is pinned.
                GBError delegateError; IntPtr delegateErrorMessage;
                historicalTrafficLoadFile(traff, _fname, out delegateError, out delegateErrorMessage);
                NativeErrorHandler.Check(delegateError, delegateErrorMessage);
            }
        }

        internal static IntPtr CreateRealTimeSource()
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            IntPtr return_ = default(IntPtr);
            GBError delegateError; IntPtr delegateErrorMessage;

            return_ = realTimeTrafficSourceCreate(out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);

            return return_;
        }

        /// <summary>
        /// Pairs with CreateRealTimeSource.
        /// </summary>
        internal static void DeleteRealTimeSource(IntPtr source)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            GBError delegateError; IntPtr delegateErrorMessage;
            realTimeTrafficSourceDelete(source, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);
        }

        /// <summary>
        /// startTime and endTime are OS_TIME_T values on the native side and are passed as ulong.
        /// packed and mph go through unchanged, and no range or order check is made here, so even
        /// startTime greater than endTime reaches native code.
        /// </summary>
        internal static void AddRealTimeEntry(IntPtr source, ulong startTime, ulong endTime, uint packed, int mph)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            GBError delegateError; IntPtr delegateErrorMessage;
            realTimeAddEntry(source, startTime, endTime, packed, mph, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);
        }

        /// <summary>
        /// The SpeedUnit value is passed through as is to the real-time source handle, with no
        /// check that it is a defined member.
        /// </summary>
        internal static void SetTrafficUnits(IntPtr source, Zennetia.GeoBase.SpeedUnit units)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            GBError delegateError; IntPtr delegateErrorMessage;
            realTimeSetTrafficUnits(source, units, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);
        }

        /// <summary>
        /// strategy is a RoutingStrategy* handle; this call gives it the traffic object as its
        /// link-speed override.
        /// </summary>
        internal static void SetLinkSpeedOverride(IntPtr traffic, IntPtr strategy)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            GBError delegateError; IntPtr delegateErrorMessage;
            trafficSetLinkSpeedOverride(traffic, strategy, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);
        }

        /// <summary>
        /// Looks up by strategy alone and returns whatever handle native code gives back; this code
        /// does not test it for IntPtr.Zero.
        /// </summary>
        internal static IntPtr GetLinkSpeedOverride(IntPtr strategy)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            IntPtr return_ = default(IntPtr);
            GBError delegateError; IntPtr delegateErrorMessage;

            return_ = trafficGetLinkSpeedOverride(strategy, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);

            return return_;
        }

        /// <summary>
        /// Takes only the strategy handle, so it undoes SetLinkSpeedOverride without needing the
        /// traffic handle that was set.
        /// </summary>
        internal static void RemoveLinkSpeedOverride(IntPtr strategy)
        {
            if (Settings.LoadError != null) throw Settings.LoadError;
            GBError delegateError; IntPtr delegateErrorMessage;
            trafficRemoveLinkSpeedOverride(strategy, out delegateError, out delegateErrorMessage);
            NativeErrorHandler.Check(delegateError, delegateErrorMessage);
        }

        // Function Pointers
        private delegate IntPtr TrafficCreateCallback(out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// NativeType attributes record the native pointer type behind each IntPtr. The managed
        /// signature can't tell a Traffic* from a RoutingStrategy*, so passing the wrong handle
        /// type is not caught here.
        /// </summary>
        private delegate void TrafficDeleteCallback([NativeType("Traffic*")] IntPtr traffic, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void TrafficRegisterSourceCallback([NativeType("Traffic*")] IntPtr traffic, [NativeType("ITrafficSource*")] IntPtr source, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// Declared unsafe because the buffer crosses as void*, which the marshaller passes as a
        /// bare address with no copying or conversion.
        /// </summary>
        private unsafe delegate void TrafficFillLinkSpeedsCallback([NativeType("Traffic*")] IntPtr traffic, void* _linkInfo, int numLinkInfos, out GBError delegateError, out IntPtr delegateErrorMessage);
        private unsafe delegate void TrafficSourceFillLinkSpeedsCallback([NativeType("ITrafficSource*")] IntPtr source, void* _linkInfos, int numLinkInfos, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// The only signature here that takes a managed object instead of an IntPtr or raw pointer,
        /// so the runtime marshaller converts the ManagedTrafficSource argument.
        /// </summary>
        private delegate IntPtr ManagedSourceWrapperCreateCallback(ManagedTrafficSource cb, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void ManagedSourceWrapperDeleteCallback([NativeType("ManagedTrafficSource*")] IntPtr wrapper, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate IntPtr HistoricalTrafficCreateCallback(out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void HistoricalTrafficDeleteCallback([NativeType("HistoricalTrafficSource*")] IntPtr traff, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// Takes byte* rather than string, so the runtime does no string marshalling;
        /// LoadHistoricalFile has already built the terminated UTF-8 bytes.
        /// </summary>
        private unsafe delegate void HistoricalTrafficLoadFileCallback([NativeType("HistoricalTrafficSource*")] IntPtr traff, byte* _fname, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate IntPtr RealTimeTrafficSourceCreateCallback(out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void RealTimeTrafficSourceDeleteCallback([NativeType("RealTimeTrafficSource*")] IntPtr source, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// Both time parameters are ulong here, so the managed side must match the native OS_TIME_T
        /// width.
        /// </summary>
        private delegate void RealTimeAddEntryCallback([NativeType("RealTimeTrafficSource*")] IntPtr source, [NativeType("OS_TIME_T")] ulong startTime, [NativeType("OS_TIME_T")] ulong endTime, uint packed, int mph, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void RealTimeSetTrafficUnitsCallback([NativeType("RealTimeTrafficSource*")] IntPtr source, SpeedUnit units, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void TrafficSetLinkSpeedOverrideCallback([NativeType("Traffic*")] IntPtr traffic, [NativeType("RoutingStrategy*")] IntPtr strategy, out GBError delegateError, out IntPtr delegateErrorMessage);
        /// <summary>
        /// Returns a bare IntPtr with no NativeType attribute, so its native pointer type is not
        /// recorded in this signature.
        /// </summary>
        private delegate IntPtr TrafficGetLinkSpeedOverrideCallback([NativeType("RoutingStrategy*")] IntPtr strategy, out GBError delegateError, out IntPtr delegateErrorMessage);
        private delegate void TrafficRemoveLinkSpeedOverrideCallback([NativeType("RoutingStrategy*")] IntPtr strategy, out GBError delegateError, out IntPtr delegateErrorMessage);
    }
}
