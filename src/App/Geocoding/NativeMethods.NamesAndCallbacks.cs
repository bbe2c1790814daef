/*
 * Wraps native entry points, each reached through a delegate member, behind static methods that
 * all follow one pattern. A method first checks Settings.LoadError and, when it holds an
 * exception, throws it without touching native code. Otherwise it invokes the delegate with the
 * caller's arguments plus two trailing out parameters, an error code and a message pointer. It
 * passes that pair to NativeErrorChecker.Check before returning, so callers never inspect GBError
 * themselves. The private delegate types at the end describe native signatures in the same form,
 * each ending with that error pair, with NativeType attributes naming the native type behind a
 * pointer.
 */
namespace App.Geocoding
{
    using System;
    using System.Runtime.InteropServices;

    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Indexes;
    using Zennetia.GeoBase.Internal;
    using Zennetia.GeoBase.Routing;

    internal partial class NativeMethods
    {
        /// <summary>
        /// Both out values are filled by the loadPng delegate. Because they are passed as out
        /// arguments to Invoke, C# treats them as assigned once Invoke returns, which is what lets
        /// the method compile without setting them itself.
        /// </summary>
        internal static void QueryIntPairs(
            IntPtr handle,
            out int first,
            out int second
            )
        {
            // The guard runs before any native call. While Settings.LoadError is non-null, every
            // wrapper in this class ends in the else branch and throws the same stored exception
            // object on every call.
            if (Settings.LoadError == null)
            {
                try
                {
                    // These locals exist only to receive the native error code and message pointer
                    // and hand them to NativeErrorChecker.Check; nothing else reads them.
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    loadPng.Invoke(
                        handle,
                        out first,
                        out second,
                        out gbErr,
                        out gbErrMessage);
                    // The check has to come after Invoke and before the return. Callers reach the
                    // normal return only once Check has seen the error pair from this call.
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                // Rethrows the stored exception rather than creating a new one, so all wrappers
                // report the same object until Settings.LoadError changes.
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Same shape as QueryIntPairs, but it calls inflatePngGdi and also hands back a pointer.
        /// The method does not take ownership of resultHandle, so releasing whatever it refers to
        /// is left to the caller.
        /// </summary>
        internal static void QueryIntPairsAndHandle(
            IntPtr handle,
            out int first,
            out int second,
            out IntPtr resultHandle
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    inflatePngGdi.Invoke(
                        handle,
                        out first,
                        out second,
                        out resultHandle,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Has the same parameter list as QueryIntPairsAndHandle but routes to inflatePngRaw
        /// instead of inflatePngGdi. The two methods are not interchangeable even though their
        /// signatures match.
        /// </summary>
        internal static void QueryHandleWithIntPairs(
            IntPtr handle,
            out int first,
            out int second,
            out IntPtr resultHandle
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    inflatePngRaw.Invoke(
                        handle,
                        out first,
                        out second,
                        out resultHandle,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes no input and returns the pointer from geoBaseUtilSanityCheckStructUnpacking
        /// unchanged once the error check has run. IntPtr.Zero is not filtered out here.
        /// </summary>
        internal static IntPtr CreateHandle()
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    IntPtr ret = geoBaseUtilSanityCheckStructUnpacking.Invoke(
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                    return ret;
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
        /// Forwards fileNo and id to createNameInformation and returns the resulting pointer.
        /// Neither argument is range-checked here, so invalid values are judged only by the native
        /// side and surface through the error pair.
        /// </summary>
        internal static IntPtr OpenHandle(
            int fileNo,
            uint id
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    IntPtr ret = createNameInformation.Invoke(
                        fileNo,
                        id,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                    return ret;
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
        /// Passes the handle to deleteNameInformation and leaves the caller's IntPtr unchanged.
        /// This class keeps no record of released handles, so the caller must stop using that value
        /// itself.
        /// </summary>
        internal static void ReleaseHandle(IntPtr handle)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    deleteNameInformation.Invoke(
                        handle,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Fills nameInfo through getMoreNameInformation. The layout of
        /// GBMarshalHelper.gb_name_info has to match what the native side writes into it.
        /// </summary>
        internal static void GetNameInfo(
            IntPtr handle,
            out GBMarshalHelper.gb_name_info nameInfo
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    getMoreNameInformation.Invoke(
                        handle,
                        out nameInfo,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Forwards a file number, two caller-owned pointers and a length to getNormalizedString.
        /// The method neither allocates nor checks the pointers or the length. The caller must
        /// supply buffers that stay valid for the whole call.
        /// </summary>
        internal static void InitializeBuffer(
            int fileNo,
            IntPtr input,
            IntPtr output,
            uint length
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    getNormalizedString.Invoke(
                        fileNo,
                        input,
                        output,
                        length,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes the same arguments as InitializeBuffer but routes them to getNormalizedStringSet.
        /// The two methods differ only in which delegate receives the buffers.
        /// </summary>
        internal static void ProcessBuffer(
            int fileNo,
            IntPtr input,
            IntPtr output,
            uint length
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    getNormalizedStringSet.Invoke(
                        fileNo,
                        input,
                        output,
                        length,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Passes a handle and three integers, in order, to createWordLevenshtein and returns its
        /// pointer. There are no range checks, so the meaning and limits of the three values are
        /// set entirely by the native function.
        /// </summary>
        internal static IntPtr AllocateRegion(
            IntPtr handle,
            int firstValue,
            int secondValue,
            int thirdValue
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    IntPtr ret = createWordLevenshtein.Invoke(
                        handle,
                        firstValue,
                        secondValue,
                        thirdValue,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                    return ret;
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
        /// Returns the integer from wordLevenshteinGetDistance for two handles. Zero or released
        /// pointers are not filtered here, so both must be values the native side accepts.
        /// </summary>
        internal static int CompareHandles(
            IntPtr first,
            IntPtr second
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    int ret = wordLevenshteinGetDistance.Invoke(
                        first,
                        second,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                    return ret;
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
        /// Hands the handle to freeWordLevenshtein. Like ReleaseHandle, it leaves the caller's
        /// IntPtr as it was, so that value must not be reused by the caller after this returns.
        /// </summary>
        internal static void CloseHandle3(IntPtr handle)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    freeWordLevenshtein.Invoke(
                        handle,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Forwards an int array, a managed LinkCallback and a float to geoBaseVMInit. If native
        /// code keeps the callback after this call returns, the caller must hold a reference to the
        /// delegate, because this method stores none and the delegate could otherwise be
        /// garbage-collected.
        /// </summary>
        internal static void SetLayerStyle(
            IntPtr handle,
            int[] qualifiers,
            LinkCallback callback,
            float value
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    geoBaseVMInit.Invoke(
                        handle,
                        qualifiers,
                        callback,
                        value,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Passes the flag to setBufferedReadsDisabled exactly as given, without inverting it.
        /// </summary>
        internal static void SetEnabled(bool enabled)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    setBufferedReadsDisabled.Invoke(
                        enabled,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Forwards level unchanged to gbfsSetDecompressionCacheSize. Any uint is accepted at this
        /// level, zero included.
        /// </summary>
        internal static void SetLogLevel(uint level)
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    gbfsSetDecompressionCacheSize.Invoke(
                        level,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes no input and calls gbfsEnableProfiling. Apart from whatever the native side does,
        /// the only outcome visible here is the error pair passed to NativeErrorChecker.Check.
        /// </summary>
        internal static void ClearState()
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    gbfsEnableProfiling.Invoke(
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Passes both byte arrays to gbfsDecompress as they are. Their lengths are not checked or
        /// compared here, so the arrays must already be sized as the native call expects.
        /// </summary>
        internal static void LoadBytePair(
            byte[] first,
            byte[] second
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    gbfsDecompress.Invoke(
                        first,
                        second,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Sends the feature, point and precision to geoBaseGetCorrectedLocationPoints. It returns
        /// the native integer result together with two points. Precision is forwarded without
        /// bounds checks.
        /// </summary>
        internal static int FindNearestLink(
            FeatureInfo linkId,
            LatLon point,
            int precision,
            out LatLon firstPoint,
            out LatLon secondPoint
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    int ret = geoBaseGetCorrectedLocationPoints.Invoke(
                        linkId,
                        point,
                        precision,
                        out firstPoint,
                        out secondPoint,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                    return ret;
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
        /// Returns a signed and an unsigned 64-bit value produced by
        /// geoBaseReverseGeoCoderUtilsGetDistanceToStreet for a feature and a point. Both out
        /// values come straight from the native side.
        /// </summary>
        internal static void GetLinkTimestamps(
            FeatureInfo linkId,
            LatLon point,
            out long signedValue,
            out ulong unsignedValue
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    geoBaseReverseGeoCoderUtilsGetDistanceToStreet.Invoke(
                        linkId,
                        point,
                        out signedValue,
                        out unsignedValue,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Mirrors GetLinkTimestamps but adds linkNo and calls geoBaseGetDistanceToLinkWithNumber
        /// instead. The link number is passed through without validation.
        /// </summary>
        internal static void GetLinkTimestampsAt(
            FeatureInfo linkId,
            LatLon point,
            uint linkNo,
            out long signedValue,
            out ulong unsignedValue
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    geoBaseGetDistanceToLinkWithNumber.Invoke(
                        linkId,
                        point,
                        linkNo,
                        out signedValue,
                        out unsignedValue,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Forwards hVM, min and max and reads back a 64-bit result. This method does not require
        /// min to be at most max; any such rule is left to the native side.
        /// </summary>
        internal static void ComputeRangeValue(
            IntPtr hVM,
            ulong min,
            ulong max,
            out ulong result
            )
        {
            if (Settings.LoadError == null)
            {
                try
                {
                    GBError gbErr;
                    IntPtr gbErrMessage;
                    geoBaseUtilGetXXHash64Value.Invoke(
                        hVM,
                        min,
                        max,
                        out result,
                        out gbErr,
                        out gbErrMessage);
                    NativeErrorChecker.Check(gbErr, gbErrMessage);
                }
                finally
                {
                }
                return;
            }
            else
            {
                throw Settings.LoadError;
            }
        }

        /// <summary>
        /// Each delegate type below ends with out GBError and out IntPtr, the same tail the
        /// wrappers above hand to NativeErrorChecker.Check. A new delegate type needs that tail for
        /// the convention to hold.
        /// </summary>
        private delegate int FileLookupCallback(
            uint file_no,
            uint fakeZip,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Returns two native pointers through out parameters, annotated as a query handle and a
        /// results list. It reads the table as a raw byte pointer and takes a uint array of offsets
        /// with a separate int count.
        /// </summary>
        private unsafe delegate void RangeQueryCallback(
            [NativeType("QueryHandle*")] out IntPtr handle,
            [NativeType("LinkedList<NativeFeature*>*")] out IntPtr results,
            byte* _table,
            double simpMeters,
            uint fileNum,
            uint[] offsets,
            int count,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Takes the index pointer by ref, so the native side can both read the value the caller
        /// passes and replace it.
        /// </summary>
        private unsafe delegate void IndexOpenCallback(
            [NativeType("RSTREE")] ref IntPtr index,
            byte* _name,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Returns a speed together with its unit and source as three separate out values. The time
        /// argument is a 64-bit value annotated as OS_TIME_T.
        /// </summary>
        private delegate void SpeedLimitCallback(
            FeatureInfo streetOffset,
            uint linkno,
            int forwards,
            VehicleSpec spec,
            [NativeType("GeoBase::SpeedLimits::RegionalSpeedLimits*")] IntPtr regionalSpeedLimits,
            [NativeType("OS_TIME_T")] long time,
            out double speed,
            out SpeedUnit units,
            out SpeedLimitSource source,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Passes the time zone by ref and returns a 64-bit result, also annotated as OS_TIME_T,
        /// through an out parameter.
        /// </summary>
        private delegate void TimeZoneOffsetCallback(
            ref Zennetia.GeoBase.TimeZone timezone,
            [NativeType("OS_TIME_T")] long atTime,
            [NativeType("OS_TIME_T")] out long result,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Returns a uint directly alongside the error pair, with no other input.
        /// </summary>
        private delegate uint ErrorCodeCallback(
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// The result struct is passed by ref, so the caller provides the UnmanagedStreetLink
        /// storage that the native side fills.
        /// </summary>
        private delegate void GetStreetLinkCallback(
            FeatureInfo linkid,
            uint linkno,
            ref UnmanagedStreetLink result,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        private delegate void ResetCallback(
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// MapDisposeCallback and VectorMapDisposeCallback share one shape and differ only in the
        /// annotated native map type.
        /// </summary>
        private delegate void MapDisposeCallback(
            [NativeType("gbmap_t*")] IntPtr map,
            bool disposing,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Returns a uint for a file handle pointer annotated as GBFSFileHandle*; the @ prefix lets
        /// the C# keyword file serve as the parameter name.
        /// </summary>
        private delegate uint FileHandleCallback(
            [NativeType("GBFSFileHandle*")] IntPtr @file,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        private delegate int BitmapCallback(
            [NativeType("HBITMAP")] IntPtr bitmap,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Returns a native pointer for a file number and a country value; the pointer is returned
        /// raw, with no handle wrapper.
        /// </summary>
        private delegate IntPtr CountryFileCallback(
            int fileNo,
            int country,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        private delegate int StatusCallback(
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Takes the filename and a prefix as raw byte pointers plus region and tree-offset values,
        /// and passes meta by ref so the native side can fill StringBTreeSearchMeta in place.
        /// </summary>
        private unsafe delegate void StringSearchCallback(
            int reposNo,
            byte* _filename,
            byte* _prefixStart,
            byte* _prefixEnd,
            int regionId,
            uint innerTreeOffset,
            ref StringBTreeSearchMeta meta,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Reads a byte pointer annotated as const char* and returns a 64-bit value through an out
        /// parameter.
        /// </summary>
        private unsafe delegate void StringToUlongCallback(
            [NativeType("const char*")] byte* _input,
            out ulong output,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Passes a managed DebugLog.DebugLogCallback as a function pointer. Any delegate given to
        /// it must stay referenced for as long as native code may call it.
        /// </summary>
        private delegate void SetDebugLogCallback2(
            [Marshaling(UnmanagedType.FunctionPtr)] DebugLog.DebugLogCallback logCb,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Both the rectangle and buffersize are passed by ref, so the native side can read the
        /// size offered and overwrite it, while the buffer itself is an untyped pointer.
        /// </summary>
        private unsafe delegate void FillBufferCallback(
            ref Rectangle rect,
            void* _buffer,
            ref int buffersize,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Returns a native pointer for a file number and a raw offset, without any handle wrapper.
        /// </summary>
        private delegate IntPtr ReadRawOffsetCallback(
            int fileNo,
            uint rawOffset,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Shares the handle, results, table and simpMeters prefix with RangeQueryCallback but
        /// narrows the query with a Rectangle passed by ref instead of offsets.
        /// </summary>
        private unsafe delegate void RectangleQueryCallback(
            [NativeType("QueryHandle*")] out IntPtr handle,
            [NativeType("LinkedList<NativeFeature*>*")] out IntPtr results,
            byte* _table,
            double simpMeters,
            ref Rectangle rect,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Has exactly the same parameter list as NearestQueryCallback, so only the native function
        /// bound to each tells them apart.
        /// </summary>
        private unsafe delegate void LocationQueryCallback(
            [NativeType("QueryHandle*")] out IntPtr handle,
            [NativeType("LinkedList<NativeFeature*>*")] out IntPtr results,
            byte* _table,
            double simpMeters,
            LatLon loc,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Takes a size and returns nothing but the error pair.
        /// </summary>
        private delegate void AllocateCallback(
            uint size,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        private delegate IntPtr CreateCallback(
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Writes into an output pointer annotated as char* with no length argument, so the caller
        /// must provide storage large enough for whatever the native side writes.
        /// </summary>
        private delegate void FormatCallback(
            ulong input,
            [NativeType("char*")] IntPtr output,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        private delegate IntPtr BKTreeOpenCallback(
            [NativeType("BKTreeAndFile*")] IntPtr bktree,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// CopyStringCallback and TransformStringCallback have identical parameter lists: a file
        /// number, an input and output pointer and an output length.
        /// </summary>
        private delegate void CopyStringCallback(
            int fileNo,
            [NativeType("const char*")] IntPtr input,
            [NativeType("char*")] IntPtr output,
            uint outputLength,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        private delegate void VectorMapDisposeCallback(
            [NativeType("gbvectormap_t*")] IntPtr map,
            bool disposing,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Takes a pointer annotated as gbmap_t* and returns a new native pointer without any
        /// handle wrapper.
        /// </summary>
        private delegate IntPtr MapperCreateCallback(
            [NativeType("gbmap_t*")] IntPtr mapper_data,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        private delegate void TransformStringCallback(
            int fileNo,
            [NativeType("const char*")] IntPtr input,
            [NativeType("char*")] IntPtr output,
            uint outputLength,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Returns a raw pointer to GBMarshalHelper.gb_street, which is why the delegate is
        /// declared unsafe.
        /// </summary>
        private unsafe delegate GBMarshalHelper.gb_street* GetStreetCallback(
            FeatureInfo linkid,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// The [In] and [Out] attributes on result_polygon mark it to be marshaled both into and
        /// back out of the native call. subject_polygon and clip_polygon are marked [In] only.
        /// </summary>
        private delegate void PolygonClipCallback(
            int stackSize,
            [In]
            GpcWrapper.GpcOperation set_operation,
            [In]
            ref GpcWrapper.gpc_polygon subject_polygon,
            [In]
            ref GpcWrapper.gpc_polygon clip_polygon,
            [In]
            [Out]
            ref GpcWrapper.gpc_polygon result_polygon,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        private unsafe delegate void NearestQueryCallback(
            [NativeType("QueryHandle*")] out IntPtr handle,
            [NativeType("LinkedList<NativeFeature*>*")] out IntPtr results,
            byte* _table,
            double simpMeters,
            LatLon loc,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        private delegate int GetStatusCallback(
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        private delegate int VmCloseCallback(
            [NativeType("MdlVm*")] IntPtr hVM,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Returns a point annotated as POINT_TYPE through an out parameter, takes coordinates as
        /// two doubles, and passes MapQuery by ref along with a bool flag.
        /// </summary>
        private delegate void PointQueryCallback(
            [NativeType("POINT_TYPE")] out IntPair p,
            double lat,
            double lon,
            bool forReal,
            ref MapQuery info,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Fills a gb_address passed by ref for a location and also returns an int.
        /// </summary>
        private delegate int AddressLookupCallback(
            ref GBMarshalHelper.gb_address result,
            LatLon location,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Takes a file name as a raw byte pointer and returns an int.
        /// </summary>
        private unsafe delegate int FileOpenCallback(
            byte* _file,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );

        /// <summary>
        /// Returns a string pointer annotated as const utf8char* and an item count through out
        /// parameters for the iterator passed in.
        /// </summary>
        private delegate void BKIteratorNextCallback(
            [NativeType("BKResultIterator*")] IntPtr bktreeiter,
            [NativeType("const utf8char*")] out IntPtr str,
            out uint numitems,
            out GBError delegateError,
            out IntPtr delegateErrorMessage
        );
    }
}
