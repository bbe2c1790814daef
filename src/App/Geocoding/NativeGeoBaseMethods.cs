/*
 * Binds managed wrappers to entry points of the native "geobase" library for geocoding, city
 * lookup, street-number and mile-marker positioning, and geocoder allocator lifetime. Each entry
 * point has a private delegate type and a static delegate field tagged with its export name and
 * the Cdecl convention. Every internal static wrapper first checks Settings.LoadError and rethrows
 * it when set. Otherwise it pins any string arguments as NUL-terminated UTF-8, calls through the
 * field, and passes the out error code and message pointer to NativeErrorHandler.CheckError before
 * returning. The NativeMethods partial declares further signatures that share the same trailing
 * error pair.
 */
namespace App.Geocoding
{
    internal partial class NativeMethods
    {
        /// <summary>
        /// Every native signature ends with an out GBError code and an out IntPtr message pointer;
        /// the native side reports failure through these instead of unwinding into managed code.
        /// Here the result struct is passed by ref, so the caller's value is both read and
        /// overwritten.
        /// </summary>
        private delegate void StreetLinkResultDelegate(ref Zennetia.GeoBase.UnmanagedStreetLink result, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// FeatureInfo and linkNo are passed by value, and the native call fills LinkExtraData
        /// through the out parameter.
        /// </summary>
        private delegate void LinkExtraDataDelegate(Zennetia.GeoBase.FeatureInfo streetOffset, uint linkNo, out Zennetia.GeoBase.LinkExtraData extraData, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// The IntPtr is annotated as AddressRangeInfo*, so the caller must pass memory the native
        /// side can treat as that structure, valid for the whole call.
        /// </summary>
        private delegate void AddressRangeInfoDelegate([NativeTypeAttribute("AddressRangeInfo*")] System.IntPtr info, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// Both arguments are raw pointers: lev must point to a native WordLevenshtein object, and
        /// test to a NUL-terminated byte string. Neither is marshaled by the runtime.
        /// </summary>
        private delegate int WordLevenshteinDelegate([NativeTypeAttribute("WordLevenshtein*")] System.IntPtr lev, [NativeTypeAttribute("const char*")] System.IntPtr test, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        private delegate void VoidErrorDelegate(out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// Takes a native MdlVm* and returns another native pointer; no managed ownership of either
        /// pointer is implied by the signature.
        /// </summary>
        private delegate System.IntPtr GetVmHandleDelegate([NativeTypeAttribute("MdlVm*")] System.IntPtr hVM, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// Takes the profile as an untyped void* pointer, so any pointer value is accepted without
        /// a type check at the boundary.
        /// </summary>
        private delegate void FreeProfileDelegate([NativeTypeAttribute("void*")] System.IntPtr nativeProfile, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        private delegate void FreeMemoryDelegate(System.IntPtr tofree, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// Both handle and results come back as raw pointers annotated QueryHandle* and
        /// LinkConstraintData**, for a query started at startLoc; the caller receives them without
        /// any managed wrapper.
        /// </summary>
        private delegate void QueryLinkConstraintsDelegate([NativeTypeAttribute("QueryHandle*")] out System.IntPtr handle, [NativeTypeAttribute("LinkConstraintData**")] out System.IntPtr results, Zennetia.GeoBase.LatLon startLoc, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// The file name is passed as byte*, so the caller must supply pinned, NUL-terminated
        /// bytes, as the wrappers below do with fixed.
        /// </summary>
        private unsafe delegate int OpenRepositoryFileDelegate(int reposNo, byte* _filename, int treeId, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// The returned IntPtr is a native pointer; the three integer costs are passed through
        /// unchanged to weight edit distance, missing words and extra words.
        /// </summary>
        private delegate System.IntPtr FuzzyQueryDelegate([NativeTypeAttribute("const char*")] System.IntPtr query, int maxEditDistance, int missingWordCost, int extraWordCost, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// Like PopulationQueryDelegate, this returns a query handle and a native linked list of
        /// feature pointers for the table named by _table within rect, here tuned by simpMeters.
        /// </summary>
        private unsafe delegate void SimplifiedQueryDelegate([NativeTypeAttribute("QueryHandle*")] out System.IntPtr handle, [NativeTypeAttribute("LinkedList<NativeFeature*>*")] out System.IntPtr results, byte* _table, double simpMeters, ref Zennetia.GeoBase.Rectangle rect, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// The subject and clip polygons are marked In, while result_polygon is In and Out. The
        /// struct is copied back after the call, so the native writes to it become visible to the
        /// caller.
        /// </summary>
        private delegate void GpcClipDelegate([System.Runtime.InteropServices.In] Zennetia.GeoBase.GpcWrapper.GpcOperation set_operation, [System.Runtime.InteropServices.In] ref Zennetia.GeoBase.GpcWrapper.gpc_polygon subject_polygon, [System.Runtime.InteropServices.In] ref Zennetia.GeoBase.GpcWrapper.gpc_polygon clip_polygon, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref Zennetia.GeoBase.GpcWrapper.gpc_polygon result_polygon, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// Looks up zone tznum within file file_no and returns the TimeZone struct by value through
        /// the out parameter.
        /// </summary>
        private delegate void TimeZoneLookupDelegate(int file_no, int tznum, out Zennetia.GeoBase.TimeZone tzInfo, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// Both pattern and text are raw byte pointers to NUL-terminated strings; the int return is
        /// the native match result.
        /// </summary>
        private unsafe delegate int PatternMatchDelegate([NativeTypeAttribute("const char*")] byte* _pattern, [NativeTypeAttribute("const char*")] byte* _text, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// Returns a handle and native result list as raw pointers for features in the table named
        /// by _table within rect, limited by maxPop.
        /// </summary>
        private unsafe delegate void PopulationQueryDelegate([NativeTypeAttribute("QueryHandle*")] out System.IntPtr handle, [NativeTypeAttribute("LinkedList<NativeFeature*>*")] out System.IntPtr results, byte* _table, uint maxPop, ref Zennetia.GeoBase.Rectangle rect, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// The street names are passed as an array of native string pointers, with numNames giving
        /// how many to read. The output goes into the caller-owned suffixBuffer, whose capacity is
        /// given by suffixBufferSize.
        /// </summary>
        private delegate void StreetPrefixSuffixDelegate([NativeTypeAttribute("const char*")] System.IntPtr prefix, int Number, [NativeTypeAttribute("const char**")] System.IntPtr[] street, int numNames, uint fileNo, int country, [NativeTypeAttribute("char *")] System.IntPtr suffixBuffer, uint suffixBufferSize, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// The managed callback is marshaled as a function pointer. If the native side keeps that
        /// pointer after the call, the delegate instance must stay referenced on the managed side,
        /// or the garbage collector can reclaim it.
        /// </summary>
        private delegate void RegisterStackExtractorDelegate([MarshalingAttribute(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] Zennetia.GeoBase.GBMarshalHelper.ExtractStackDelegate f, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
    }

    /// <summary>
    /// Each wrapper has the same shape: a LoadError guard, one native call through a static
    /// delegate field, then CheckError, then return.
    /// </summary>
    [GeneratedNativeAttribute]
    internal class NativeGeoBaseMethods
    {
        /// <summary>
        /// Static delegate field for the native export named in the attribute; GetPointFromNum
        /// calls through it.
        /// </summary>
        [NativeImportAttribute("geobase", EntryPoint = "_interop_internalManagedGetPointFromNum", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static NativeGeoBaseMethods.FindPointFromNumDelegate getPointFromNum;
        /// <summary>
        /// The runtime runs a static constructor before any static member of the class is first
        /// used. NativeMethods.EnsureLoaded therefore always executes before the first wrapper
        /// call.
        /// </summary>
        static NativeGeoBaseMethods()
        {
            NativeMethods.EnsureLoaded();
        }
        public NativeGeoBaseMethods()
        {
        }

        [NativeImportAttribute("geobase", EntryPoint = "_interop_internalManagedGetPointFromMileMarker", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static NativeGeoBaseMethods.PointFromMileMarkerDelegate getPointFromMileMarker;

        [NativeImportAttribute("geobase", EntryPoint = "_interop_AreNeighbours", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static unsafe NativeGeoBaseMethods.AreNeighboursDelegate areNeighbours;

        [NativeImportAttribute("geobase", EntryPoint = "_interop_GetCityLocation", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static unsafe NativeGeoBaseMethods.GetCityLocationDelegate getCityLocation;

        [NativeImportAttribute("geobase", EntryPoint = "_interop_GetCityLocationWithinBounds", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static unsafe NativeGeoBaseMethods.GetCityLocationWithinBoundsDelegate getCityLocationWithinBounds;

        [NativeImportAttribute("geobase", EntryPoint = "_interop_GeoBaseGeocode", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static unsafe NativeGeoBaseMethods.GeocodeDelegate geoBaseGeocode;

        [NativeImportAttribute("geobase", EntryPoint = "_interop_GeoBaseGetFileType", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static NativeGeoBaseMethods.GetFileTypeDelegate getFileType;

        [NativeImportAttribute("geobase", EntryPoint = "_interop_LookForCity", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static unsafe NativeGeoBaseMethods.LookForCityDelegate lookForCity;

        [NativeImportAttribute("geobase", EntryPoint = "_interop_CreateGeocoderAllocator", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static NativeGeoBaseMethods.CreateAllocatorDelegate createGeocoderAllocator;

        [NativeImportAttribute("geobase", EntryPoint = "_interop_DeleteGeocoderAllocator", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static NativeGeoBaseMethods.DeleteAllocatorDelegate deleteGeocoderAllocator;

        [NativeImportAttribute("geobase", EntryPoint = "_interop_GetSideOfStreetForNumber", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static NativeGeoBaseMethods.SideOfStreetDelegate getSideOfStreetForNumber;

        [NativeImportAttribute("geobase", EntryPoint = "_interop_ApproximateLocationForInvalidStreetNumber", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static NativeGeoBaseMethods.ApproximateLocationDelegate approximateLocationForInvalidStreetNumber;

        internal static void GetPointFromNum(Zennetia.GeoBase.FeatureInfo featureInfo, int number, ref Zennetia.GeoBase.LatLon result, ref Zennetia.GeoBase.LatLon intersection, ref int linkIndex)
        {
            // When Settings.LoadError is set, the stored exception is thrown instead of calling
            // into a library that failed to load; every wrapper in this class repeats this guard.
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.GeoBase.Internal.GBError error;
                    System.IntPtr errorMessage;
                    // result, intersection and linkIndex are passed by ref, so the native call
                    // reads and overwrites the caller's variables.
                    getPointFromNum(featureInfo, number, ref result, ref intersection, ref linkIndex, out error, out errorMessage);
                    // The error code and message pointer filled by the native call go to
                    // CheckError before control returns to the caller.
                    NativeErrorHandler.CheckError(error, errorMessage);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Positions a mile marker on the feature at fileOffset in file fileNo, using the start and
        /// end marker values. The result is written into the caller's LatLon by ref.
        /// </summary>
        internal static void GetPointFromMileMarker(int fileNo, int fileOffset, double startMileMarker, double endMileMarker, double mileMarkerNumber, ref Zennetia.GeoBase.LatLon result)
        {
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    Zennetia.GeoBase.Internal.GBError error;
                    System.IntPtr errorMessage;
                    getPointFromMileMarker(fileNo, fileOffset, startMileMarker, endMileMarker, mileMarkerNumber, ref result, out error, out errorMessage);
                    NativeErrorHandler.CheckError(error, errorMessage);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// searchFiles is a raw pointer owned by the caller; it must stay valid and must not move
        /// for the length of the call, because it is passed straight to native code.
        /// </summary>
        internal static unsafe int AreNeighbours(int* searchFiles, string city1, string city2, Zennetia.GeoBase.Country country)
        {
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    int result = 0;
                    // The native signature takes void*, so the typed int* is converted implicitly,
                    // without copying the data it points to.
                    void* searchFilesPtr = searchFiles;
                    // Appending "\x0" makes the UTF-8 bytes NUL-terminated for native code, and
                    // fixed pins the array so the garbage collector cannot move it during the
                    // call. A null city1 concatenates to "\x0" alone, so native code sees an empty
                    // string. For example, "Rome" becomes the five bytes R, o, m, e, 0.
                    fixed (System.Byte* city1Bytes = System.Text.Encoding.UTF8.GetBytes(city1 + "\x0"))
                    {
                        // The second pin is nested inside the first, so both buffers stay pinned
                        // together while areNeighbours runs.
                        fixed (System.Byte* city2Bytes = System.Text.Encoding.UTF8.GetBytes(city2 + "\x0"))
                        {
                            Zennetia.GeoBase.Internal.GBError error;
                            System.IntPtr errorMessage;
                            result = areNeighbours(searchFilesPtr, city1Bytes, city2Bytes, country, out error, out errorMessage);
                            NativeErrorHandler.CheckError(error, errorMessage);
                        }
                    }
                    // The result is returned only after CheckError returns, so a native failure is
                    // handled before the caller sees the value.
                    var value = result;

                    return value;
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes an allocator handle of the kind returned by CreateGeocoderAllocator and passes it
        /// through unchanged. The found location is written into point by ref, and the int result
        /// comes from the native call.
        /// </summary>
        internal static unsafe int GetCityLocation(System.IntPtr allocator, int* searchFiles, string name, string state, Zennetia.GeoBase.Country country, ref Zennetia.GeoBase.LatLon point)
        {
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    int result = 0;
                    void* searchFilesPtr = searchFiles;
                    // name and state are each encoded as NUL-terminated UTF-8 and pinned, just as
                    // the city names are in AreNeighbours.
                    fixed (System.Byte* nameBytes = System.Text.Encoding.UTF8.GetBytes(name + "\x0"))
                    {
                        fixed (System.Byte* stateBytes = System.Text.Encoding.UTF8.GetBytes(state + "\x0"))
                        {
                            Zennetia.GeoBase.Internal.GBError error;
                            System.IntPtr errorMessage;
                            result = getCityLocation(allocator, searchFilesPtr, nameBytes, stateBytes, country, ref point, out error, out errorMessage);
                            NativeErrorHandler.CheckError(error, errorMessage);
                        }
                    }
                    var value = result;

                    return value;
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Same as GetCityLocation, but bounds is also passed by ref, so native code can both read
        /// the rectangle and write to it.
        /// </summary>
        internal static unsafe int GetCityLocationWithinBounds(System.IntPtr allocator, int* searchFiles, string name, string state, Zennetia.GeoBase.Country country, ref Zennetia.GeoBase.LatLon point, ref Zennetia.GeoBase.Rectangle bounds)
        {
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    int result = 0;
                    void* searchFilesPtr = searchFiles;
                    fixed (System.Byte* nameBytes = System.Text.Encoding.UTF8.GetBytes(name + "\x0"))
                    {
                        fixed (System.Byte* stateBytes = System.Text.Encoding.UTF8.GetBytes(state + "\x0"))
                        {
                            Zennetia.GeoBase.Internal.GBError error;
                            System.IntPtr errorMessage;
                            result = getCityLocationWithinBounds(allocator, searchFilesPtr, nameBytes, stateBytes, country, ref point, ref bounds, out error, out errorMessage);
                            NativeErrorHandler.CheckError(error, errorMessage);
                        }
                    }
                    var value = result;

                    return value;
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// results is the address of the caller's result pointer; it is passed as void*, so native
        /// code receives that slot rather than a marshaled array. currentRequestId is a raw pointer
        /// annotated int*, passed through alongside requestId.
        /// </summary>
        internal static unsafe int GeoBaseGeocode(System.IntPtr allocator, ref Zennetia.GeoBase.Internal.gb_geocode_addr address, int* searchFiles, Zennetia.GeoBase.Internal.gb_geocode_addr** results, Zennetia.GeoBase.SEARCH_TYPE searchType, int requestId, System.IntPtr currentRequestId)
        {
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    int result = 0;
                    void* searchFilesPtr = searchFiles;
                    // As with searchFiles, converting to void* changes only the pointer type; the
                    // caller must keep the memory behind results valid for the call.
                    void* resultsPtr = results;
                    {
                        Zennetia.GeoBase.Internal.GBError error;
                        System.IntPtr errorMessage;
                        // address is passed by ref, so native code works on the caller's
                        // gb_geocode_addr struct in place.
                        result = geoBaseGeocode(allocator, ref address, searchFilesPtr, resultsPtr, searchType, requestId, currentRequestId, out error, out errorMessage);
                        NativeErrorHandler.CheckError(error, errorMessage);
                    }
                    var value = result;

                    return value;
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Returns the structure kind of file fileNo by value from the native call.
        /// </summary>
        internal static Zennetia.GeoBase.Internal.CountryFileStructure GetFileType(int fileNo)
        {
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    // This starting value is overwritten by the native return on the next line; it
                    // only gives the local its type.
                    var result = Zennetia.GeoBase.Internal.CountryFileStructure.Default;
                    result = getFileType(fileNo, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorMessage);
                    NativeErrorHandler.CheckError(error, errorMessage);
                    var value = result;

                    return value;
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Unlike the pointer-based wrappers, this takes searchFiles as a managed int[]. The
        /// runtime marshals the array for the call, so the caller does not pin it.
        /// </summary>
        internal static unsafe int LookForCity(string name, int[] searchFiles, Zennetia.GeoBase.Country country)
        {
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    int result = 0;
                    fixed (System.Byte* nameBytes = System.Text.Encoding.UTF8.GetBytes(name + "\x0"))
                    {
                        Zennetia.GeoBase.Internal.GBError error;
                        System.IntPtr errorMessage;
                        result = lookForCity(nameBytes, searchFiles, country, out error, out errorMessage);
                        NativeErrorHandler.CheckError(error, errorMessage);
                    }
                    var value = result;

                    return value;
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// The returned IntPtr is a native allocator handle. It is passed as the Allocator*
        /// argument of the geocode and city-location wrappers, and is released by passing it to
        /// DeleteGeocoderAllocator.
        /// </summary>
        internal static System.IntPtr CreateGeocoderAllocator()
        {
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    System.IntPtr result = default(System.IntPtr);
                    result = createGeocoderAllocator(out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorMessage);
                    NativeErrorHandler.CheckError(error, errorMessage);
                    var value = result;

                    return value;
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Passes the handle back to native code for deletion; the IntPtr should not be used again
        /// after this call.
        /// </summary>
        internal static void DeleteGeocoderAllocator(System.IntPtr allocator)
        {
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    deleteGeocoderAllocator(allocator, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorMessage);
                    NativeErrorHandler.CheckError(error, errorMessage);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Returns the native int for the side of the street on which number falls along the street
        /// given by streetOffset.
        /// </summary>
        internal static int GetSideOfStreetForNumber(Zennetia.GeoBase.FeatureInfo streetOffset, uint number)
        {
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    int result = 0;
                    result = getSideOfStreetForNumber(streetOffset, number, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorMessage);
                    NativeErrorHandler.CheckError(error, errorMessage);
                    var value = result;

                    return value;
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// numberOfOffsets tells native code how many entries of offsets to read, so it must not
        /// exceed offsets.Length. Both points are out parameters, written by native code.
        /// </summary>
        internal static void ApproximateLocationForInvalidStreetNumber(uint fileNumber, uint[] offsets, int numberOfOffsets, int number, out Zennetia.GeoBase.LatLon intersectionPoint, out Zennetia.GeoBase.LatLon displayPoint)
        {
            if (Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    // The runtime marshals the uint[] for the duration of the call. The two LatLon
                    // results come back through out parameters, ahead of the trailing error pair.
                    approximateLocationForInvalidStreetNumber(fileNumber, offsets, numberOfOffsets, number, out intersectionPoint, out displayPoint, out Zennetia.GeoBase.Internal.GBError error, out System.IntPtr errorMessage);
                    NativeErrorHandler.CheckError(error, errorMessage);
                }
                finally
                {
                }
            }
            else
            {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Signature behind getPointFromNum. The three ref parameters match GetPointFromNum, so
        /// their values pass both ways across the boundary.
        /// </summary>
        private delegate void FindPointFromNumDelegate(Zennetia.GeoBase.FeatureInfo featureInfo, int number, ref Zennetia.GeoBase.LatLon result, ref Zennetia.GeoBase.LatLon intersection, ref int linkIndex, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// The name is a pinned byte pointer, while searchFiles stays a managed array that the
        /// runtime marshals.
        /// </summary>
        private unsafe delegate int LookForCityDelegate([NativeTypeAttribute("const utf8char*")] byte* _name, int[] searchFiles, Zennetia.GeoBase.Country country, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        private delegate int SideOfStreetDelegate(Zennetia.GeoBase.FeatureInfo streetOffset, uint number, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// Returns CountryFileStructure by value, so the native side must return a type with the
        /// same size and layout.
        /// </summary>
        private delegate Zennetia.GeoBase.Internal.CountryFileStructure GetFileTypeDelegate(int file_no, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        private delegate void ApproximateLocationDelegate(uint fileNumber, uint[] offsets, int numberOfOffsets, int number, out Zennetia.GeoBase.LatLon intersectionPoint, out Zennetia.GeoBase.LatLon displayPoint, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        private delegate void PointFromMileMarkerDelegate(int fileNo, int fileOffset, double startMileMarker, double endMileMarker, double mileMarkerNumber, ref Zennetia.GeoBase.LatLon result, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// The allocator is typed IntPtr on the managed side and annotated Allocator* for the
        /// native side.
        /// </summary>
        private delegate void DeleteAllocatorDelegate([NativeTypeAttribute("Allocator*")] System.IntPtr allocator, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// _searchFiles is void* to match the pointer conversion in the wrapper; _name and _state
        /// expect NUL-terminated UTF-8.
        /// </summary>
        private unsafe delegate int GetCityLocationDelegate([NativeTypeAttribute("Allocator*")] System.IntPtr allocator, void* _searchFiles, byte* _name, byte* _state, Zennetia.GeoBase.Country country, ref Zennetia.GeoBase.LatLon point, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        private unsafe delegate int GetCityLocationWithinBoundsDelegate([NativeTypeAttribute("Allocator*")] System.IntPtr allocator, void* _searchFiles, byte* _name, byte* _state, Zennetia.GeoBase.Country country, ref Zennetia.GeoBase.LatLon point, ref Zennetia.GeoBase.Rectangle bounds, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// Both city names are annotated as const utf8char*, matching the UTF-8 encoding done in
        /// AreNeighbours.
        /// </summary>
        private unsafe delegate int AreNeighboursDelegate(void* _searchFiles, [NativeTypeAttribute("const utf8char*")] byte* _city1, [NativeTypeAttribute("const utf8char*")] byte* _city2, Zennetia.GeoBase.Country cntry, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        private delegate System.IntPtr CreateAllocatorDelegate(out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);

        /// <summary>
        /// _result receives the address of the caller's gb_geocode_addr* slot, and currentRequestId
        /// is annotated int*. requestId and search_type are passed by value.
        /// </summary>
        private unsafe delegate int GeocodeDelegate([NativeTypeAttribute("Allocator*")] System.IntPtr allocator, ref Zennetia.GeoBase.Internal.gb_geocode_addr address, void* _searchFiles, void* _result, Zennetia.GeoBase.SEARCH_TYPE search_type, int requestId, [NativeTypeAttribute("int*")] System.IntPtr currentRequestId, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
    }
}
