/*
 * Declares the delegate types that describe native entry points, one signature per delegate, with
 * no bodies. They are nested in the partial NativeMethods class without an access modifier, so
 * they are private and usable only from code inside that class. All but
 * ErrorMessageCallbackDelegate end with the same out pair, a GBError code and an IntPtr message,
 * so callers read those two outputs instead of catching an exception. NativeType attributes record
 * the native type behind each managed parameter, such as a raw pointer typed as IntPtr.
 */
namespace App.Geocoding
{
    internal partial class NativeMethods
    {
        /// <summary>
        /// Takes a CompressorHandle by value. CompressImageRemapDelegate fills the same handle type
        /// through a ref parameter, so a handle produced there can be passed here.
        /// </summary>
        delegate void CompressBitmap8bppDelegate(Zennetia.GeoBase.ImageUtils.ImageCompressor.CompressorHandle bitmap8bpp, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The point comes back through the out parameter, and the MapQuery is passed by ref, so
        /// the callee can both read it and write it. Latitude and longitude are passed as unsigned
        /// integers, not as the LatLon struct that other delegates here use.
        /// </summary>
        delegate void FindPointDelegate([NativeType("POINT_TYPE")] out IntPair p, uint lat, uint lon, bool forReal, ref Zennetia.GeoBase.MapQuery info, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The file name is a raw pointer to a native string, not a managed string. The caller must
        /// place the bytes in unmanaged or pinned memory and keep them alive for the whole call.
        /// The pixels come back as a byte pointer alongside the width and height.
        /// </summary>
        delegate void InflatePngRawDelegate([NativeType("const char*")] System.IntPtr filename, out int width, out int height, [NativeType("byte*")] out System.IntPtr bitmap, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Uses a byte pointer for the file name, so the caller must pin the byte buffer, for
        /// example with fixed, for the whole call. Otherwise the garbage collector could move the
        /// buffer while native code reads it.
        /// </summary>
        unsafe delegate System.IntPtr GBFSOpenDelegate(byte* _filename, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The native int64 distance and LINKID map to long and ulong. Both results come back
        /// through out parameters rather than a return value, so the error pair can follow them.
        /// </summary>
        delegate void FindClosestLinkDelegate(Zennetia.GeoBase.FeatureInfo featureInfo, Zennetia.GeoBase.LatLon point, [NativeType("int64")] out long distance, [NativeType("LINKID")] out ulong closestLinkId, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GeoBaseSetDrivingSideDelegate(Zennetia.GeoBase.Country country, Zennetia.GeoBase.Navigation.DrivingSide side, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Returns a uint offset. Like the other byte-pointer file-name delegates here, it needs
        /// the name buffer pinned for the duration of the call.
        /// </summary>
        unsafe delegate uint GetNextStringBTreeOffsetDelegate(int reposNo, byte* _filename, int regionId, uint innerTreeOffset, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The city name is passed by ref as a pointer, so the callee can replace the caller's
        /// pointer value. The address struct is also passed by ref and can be filled in place.
        /// </summary>
        delegate System.IntPtr GeoBaseGetCityStateDelegate(int file_no, int fakezip, [NativeType("const utf8char*")] ref System.IntPtr cityname, byte[] state, ref Zennetia.GeoBase.GBMarshalHelper.gb_address addr, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void FreeMemoryDelegate2(System.IntPtr tofree, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Takes the same parameter struct by ref as SearchStreetCountDelegate. The two differ only
        /// in return type: this one returns nothing, and the count variant returns a uint.
        /// </summary>
        delegate void SearchStreetDelegate(ref Zennetia.GeoBase.GBMarshalHelper.gb_searchStreetParams parms, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        unsafe delegate ushort GeoBaseSoundExDelegate([NativeType("const utf8char*")] byte* _input, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Returns a typed native struct pointer rather than an IntPtr. This forces unsafe context
        /// on the delegate and on any code that reads the result.
        /// </summary>
        unsafe delegate Zennetia.GeoBase.GBMarshalHelper.gb_streetpoints* GeoBaseLookupStreetPointsDelegate(Zennetia.GeoBase.FeatureInfo linkid, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void DeleteNativeLineRendererDelegate([NativeType("NativeLineRenderer*")] System.IntPtr rend, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Produces two outputs: a QueryHandle pointer and a pointer to a native linked list of
        /// features. The QueryHandle type matches the one CloseQueryHandleDelegate accepts. The
        /// table name is a byte pointer that must stay pinned during the call.
        /// </summary>
        unsafe delegate void GeoBaseQueryPointsNearestDelegate([NativeType("QueryHandle*")] out System.IntPtr handle, [NativeType("LinkedList<NativeFeature*>*")] out System.IntPtr results, byte* _table, uint maxPop, double maxDistanceMeters, Zennetia.GeoBase.LatLon loc, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void FindLinkWithStreetNumberDelegate(Zennetia.GeoBase.FeatureInfo featureInfo, Zennetia.GeoBase.LatLon point, uint streetNumber, [NativeType("int64")] out long distanceToLinkWithNumber, [NativeType("LINKID")] out ulong linkIdWithStreetNumber, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Has the same parameters as GBMaskPlaceDelegate but returns an int, while
        /// GBMaskPlaceDelegate returns nothing. Keep the two declarations apart when editing either
        /// one.
        /// </summary>
        delegate int ApplyMaskDelegate([NativeType("Mask*")] System.IntPtr masker, int x, int y, int width, int height, int buffer, double angle, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Returns a pointer to an array of native string pointers. The signature carries no count,
        /// so the number of entries is not visible from this declaration.
        /// </summary>
        unsafe delegate char** GeoBaseGetWarningsDelegate([NativeType("MdlVm*")] System.IntPtr hVM, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The remap table is a separate RGBA pointer whose length is passed explicitly as
        /// remapCount. The compressor handle is passed by ref so the callee can write the result
        /// into the caller's variable.
        /// </summary>
        delegate void CompressImageRemapDelegate(int width, int height, [NativeType("RGBA*")] System.IntPtr bits, [NativeType("RGBA*")] System.IntPtr remap, int remapCount, ref Zennetia.GeoBase.ImageUtils.ImageCompressor.CompressorHandle result, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The LinkCallback is marshaled as a function pointer. The managed delegate object must
        /// stay referenced for as long as native code may call it, or the garbage collector can
        /// reclaim it and leave the pointer dangling.
        /// </summary>
        delegate void GeoBaseVMInitDelegate([NativeType("MdlVm*")] System.IntPtr hVM, int[] values, [Marshaling(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] LinkCallback layerOverlayDel, float displayScale, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void DestroyMaskDelegate([NativeType("Mask*")] System.IntPtr mask, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Size and seed are native uint64 values mapped to ulong. The memory region is a raw void
        /// pointer of size bytes that the caller must keep valid during the call.
        /// </summary>
        delegate void ComputeHashDelegate([NativeType("void*")] System.IntPtr ptr, [NativeType("uint64")] ulong size, [NativeType("uint64")] ulong seed, [NativeType("uint64")] out ulong hashValue, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Shares its shape with ErrorOnlyProcedureDelegate, ErrorOnlyCallbackDelegate and
        /// ErrorOnlyOperationDelegate. Delegate types are not interchangeable even with identical
        /// signatures, so each name is a distinct type.
        /// </summary>
        delegate void ErrorOnlyActionDelegate(out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        unsafe delegate int OpenRegionDelegate(int reposNo, byte* _filename, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GeoBaseVMDestroyDelegate([NativeType("MdlVm*")] System.IntPtr hVM, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The bytecode array's length travels separately as len, because a managed array passed to
        /// native code carries no length the callee can read.
        /// </summary>
        delegate System.IntPtr CompileBytecodeDelegate(byte[] bytecodes, int len, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The name details are copied out into a managed gb_name_info struct. The NameInformation
        /// pointer is also the type that DeleteNameInformationDelegate accepts.
        /// </summary>
        delegate void GetMoreNameInformationDelegate([NativeType("NameInformation*")] System.IntPtr ni, out Zennetia.GeoBase.GBMarshalHelper.gb_name_info mni, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void BindMapperToWindowDelegate([NativeType("HWND")] System.IntPtr hwnd, [NativeType("gbmap_t*")] System.IntPtr mapper, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The rows buffer is an untyped pointer whose capacity is given by rowsLen. The search
        /// metadata struct is passed by ref, so it serves as both input and output.
        /// </summary>
        unsafe delegate int SearchStringBTreeDelegate(int reposNo, byte* _filename, ref Zennetia.GeoBase.Indexes.StringBTreeSearchMeta meta, [NativeType("StringBTreeSearchRow*")] System.IntPtr rows, int rowsLen, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate System.IntPtr CreatePointDelegate(int x, int y, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Pairs with GBFreeUpVectorMapperDelegate. Both take a MapperFreeUpMode, and they differ
        /// only in the native mapper type, gbmap_t here and gbvectormap_t there.
        /// </summary>
        delegate void GBFreeUpDelegate([NativeType("gbmap_t*")] System.IntPtr mapper, Zennetia.GeoBase.Internal.MapperFreeUpMode freeUpMode, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void DeleteNameInformationDelegate([NativeType("NameInformation*")] System.IntPtr ni, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Allocates count items from a native Allocator and returns the result as a raw pointer.
        /// CreateLinkHandleDelegate takes the same Allocator pointer type.
        /// </summary>
        delegate System.IntPtr AllocateFromAllocatorDelegate([NativeType("Allocator*")] System.IntPtr allocator, int count, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The rectangle is passed by ref, so the callee receives the address of the caller's
        /// struct rather than a copy. The outputs follow the same handle-plus-results shape as the
        /// other query delegates.
        /// </summary>
        delegate void GeoBaseQueryPointAddressesDelegate([NativeType("QueryHandle*")] out System.IntPtr handle, [NativeType("LinkedList<NativeFeature*>*")] out System.IntPtr results, ref Zennetia.GeoBase.Rectangle rect, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate System.IntPtr CreateInstanceDelegate(out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void CloseBKTreeDelegate([NativeType("BKTreeAndFile*")] System.IntPtr bktree, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Several values travel as pointer-plus-length pairs: the street name pointers with
        /// numNames, and the output suffix buffer with suffixBufferSize. The uniqueness flag and
        /// the match number come back through ref parameters.
        /// </summary>
        delegate void GeoBaseGetSuffixFromPartialSuffixDelegate([NativeType("const char*")] System.IntPtr prefix, [NativeType("const char*")] System.IntPtr partialSuffix, [NativeType("const char**")] System.IntPtr[] street, int numNames, uint fileNo, int country, [NativeType("char *")] System.IntPtr suffixBuffer, uint suffixBufferSize, ref bool isUniqueMatch, ref int matchedNumber, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The offsets array is paired with an explicit count. The table name is a byte pointer
        /// that must remain pinned for the call.
        /// </summary>
        unsafe delegate void GeoBaseQueryCustomPolygonsOffsetsDelegate([NativeType("QueryHandle*")] out System.IntPtr handle, [NativeType("LinkedList<NativeFeature*>*")] out System.IntPtr results, byte* _table, double simpMeters, uint fileNum, uint[] offsets, int count, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        unsafe delegate void LoadFolderDelegate(byte* _folder, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate System.IntPtr GeoBaseQueryAddressRangesDelegate(Zennetia.GeoBase.FeatureInfo street, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        unsafe delegate Zennetia.GeoBase.GBMarshalHelper.NativeLineString* GeoBaseLookupLinkEndsDelegate(Zennetia.GeoBase.FeatureInfo linkid, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The size is passed by ref, so one variable carries the array capacity in and whatever
        /// the callee writes back out.
        /// </summary>
        delegate void GetFakeZipsDelegate([NativeType("PostcodeReader*")] System.IntPtr pcr, [NativeType("char*")] System.IntPtr prefix, [NativeType("uint*")] System.IntPtr fakezipArray, ref uint fakezipArraySize, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void ErrorOnlyProcedureDelegate(out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void DisposeBkIteratorDelegate([NativeType("BKResultIterator*")] System.IntPtr bktreeiter, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Passes the points as a managed LatLon array together with an explicit length. The arrow
        /// properties struct goes by ref, and the result is returned as a raw pointer.
        /// </summary>
        delegate System.IntPtr DrawArrowPolylineDelegate(Zennetia.GeoBase.LatLon[] points, int length, int argb, float width, [NativeType("ArrowProperties")] ref Zennetia.GeoBase.NativeArrowProperties arrowProperties, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GBMaskPlaceDelegate([NativeType("Mask*")] System.IntPtr masker, int x, int y, int width, int height, int buffer, double angle, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Takes a road pointer of the kind that BuildRoadFromPointsDelegate and
        /// BuildRoadInRectDelegate produce through their out void pointer.
        /// GeoBaseNextStreetDelegate also takes that same road pointer.
        /// </summary>
        unsafe delegate void FreeRoadDelegate(void* _road, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        unsafe delegate System.IntPtr GeoBaseParseRegionalSpeedProfileDelegate([NativeType("const char*")] byte* _jsonProfile, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GBFreeUpVectorMapperDelegate([NativeType("gbvectormap_t*")] System.IntPtr mapper, Zennetia.GeoBase.Internal.MapperFreeUpMode freeUpMode, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Pairs an Allocator pointer with a LINKID, mapped to ulong, and an int country code. It
        /// returns the created handle as a raw pointer.
        /// </summary>
        delegate System.IntPtr CreateLinkHandleDelegate([NativeType("Allocator*")] System.IntPtr allocator, [NativeType("LINKID")] ulong linkId, int country, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void SetBufferedReadsDisabledDelegate(bool isDisabled, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void DisposePostcodeReaderDelegate([NativeType("PostcodeReader*")] System.IntPtr victim, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Has the same shape as InflatePngRawDelegate, but the bitmap out parameter is a native
        /// GDI+ bitmap pointer rather than a raw byte buffer.
        /// </summary>
        delegate void InflatePngGdiDelegate([NativeType("const char*")] System.IntPtr filename, out int width, out int height, [NativeType("Gdiplus::GpBitmap*")] out System.IntPtr bitmap, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The callback parameter is a managed delegate type. It must stay alive for as long as
        /// native code may invoke it.
        /// </summary>
        delegate void GetAllocatorInformationDelegate(Zennetia.GeoBase.Internal.GetAllocInfoDelegate sendAllocInfo, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Passes three structs by ref, so the address result, the extra entry information and the
        /// arguments can all be read and written in place. It also returns an int.
        /// </summary>
        delegate int GeoBaseReverseGeoCoderRgcFullDelegate(ref Zennetia.GeoBase.GBMarshalHelper.gb_address result, ref Zennetia.GeoBase.GBMarshalHelper.GeoEntryInfo extra, ref Zennetia.GeoBase.GBMarshalHelper.ReverseGeocodeInteropArgs args, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Takes an unsigned amount and an int origin. A uint amount cannot express a negative
        /// offset on its own.
        /// </summary>
        delegate void GBFSSeekDelegate([NativeType("GBFSFileHandle*")] System.IntPtr file, uint amount, int from, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void DisposeLevenshteinDelegate([NativeType("WordLevenshtein*")] System.IntPtr lev, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GeoBaseQueryRampEndsDelegate([NativeType("QueryHandle*")] out System.IntPtr handle, [NativeType("LinkedList<NativeFeature*>*")] out System.IntPtr results, ref Zennetia.GeoBase.Rectangle rect, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        unsafe delegate void GeoBaseQueryCustomPointsOffsetsDelegate([NativeType("QueryHandle*")] out System.IntPtr handle, [NativeType("LinkedList<NativeFeature*>*")] out System.IntPtr results, byte* _table, uint fileNum, uint[] offsets, int count, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Returns an int and writes both a corrected location and an intersection through out
        /// parameters.
        /// </summary>
        delegate int GeoBaseGetCorrectedLocationPointsDelegate(Zennetia.GeoBase.FeatureInfo featureInfo, Zennetia.GeoBase.LatLon tentativeLocation, int streetNumber, out Zennetia.GeoBase.LatLon location, out Zennetia.GeoBase.LatLon intersection, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Time is a native OS_TIME_T mapped to long. Speed, units and source come back through
        /// three out parameters before the error pair.
        /// </summary>
        delegate void GetSpeedLimitDelegate(Zennetia.GeoBase.LatLon location, double heading, Zennetia.GeoBase.Routing.VehicleSpec spec, [NativeType("GeoBase::SpeedLimits::RegionalSpeedLimits*")] System.IntPtr regionalSpeedLimits, [NativeType("OS_TIME_T")] long time, out double speed, out Zennetia.GeoBase.SpeedUnit units, out Zennetia.GeoBase.Routing.SpeedLimitSource source, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Items is a void pointer. Its element type and required capacity are not expressed in the
        /// signature.
        /// </summary>
        unsafe delegate void BKResultGetResultItemsDelegate([NativeType("BKResultIterator*")] System.IntPtr bktreeiter, void* _items, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GetPostcodeLocationDelegate([NativeType("PostcodeReader*")] System.IntPtr pcr, [NativeType("char*")] System.IntPtr postcode, ref Zennetia.GeoBase.LatLon p, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate int GBGetAuxStreetLayerDelegate([NativeType("gbmap_t*")] System.IntPtr mapper_data, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        unsafe delegate void GeoBaseQueryLinesDelegate([NativeType("QueryHandle*")] out System.IntPtr handle, [NativeType("LinkedList<NativeFeature*>*")] out System.IntPtr results, byte* _table, double simpMeters, ref Zennetia.GeoBase.Rectangle rect, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Takes one LocationTrie.OptionKind value as its only input before the error pair.
        /// </summary>
        delegate void InvokeFuncDelegate(LocationTrie.OptionKind func, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Returns an int and hands back a road pointer through out void pointer. The points array
        /// is untyped and sized by numPoints.
        /// </summary>
        unsafe delegate int BuildRoadFromPointsDelegate(out void* _road, [NativeType("uint_point*")] System.IntPtr points, int numPoints, int types, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Returns a typed native street struct pointer for the given road.
        /// </summary>
        unsafe delegate Zennetia.GeoBase.GBMarshalHelper.gb_street* GeoBaseNextStreetDelegate(void* _road, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        unsafe delegate uint GBFSFileExistsDelegate(byte* _filename, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void CloseFileDelegate([NativeType("GBFSFileHandle*")] System.IntPtr file, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GetTrackedAllocsDelegate(Zennetia.GeoBase.Internal.GetTrackedAllocDelegate trackedAllocDelegate, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Both source and destination are managed byte arrays. No destination size is passed, so
        /// the callee receives only the array itself.
        /// </summary>
        delegate void CopyStringDelegate([NativeType("const char*")] byte[] source, [NativeType("char*")] byte[] dest, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void FreeMaskDelegate([NativeType("Mask*")] System.IntPtr mask, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Works on the same BKResultIterator pointer type as BKResultGetResultItemsDelegate and
        /// DisposeBkIteratorDelegate. The int result is returned directly.
        /// </summary>
        delegate int BKResultIteratorMoveNextDelegate([NativeType("BKResultIterator*")] System.IntPtr bktreeiter, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The fail callback is marshaled as a function pointer. It must outlive every native call
        /// that might invoke it.
        /// </summary>
        delegate void GeoBaseFailHandlerDelegate([Marshaling(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] Zennetia.GeoBase.GBMarshalHelper.FailDelegate f, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GeoBaseFreeStreetResultDelegate(System.IntPtr tofree, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void ErrorOnlyCallbackDelegate(out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The only delegate here without the GBError and message out pair. It receives a message
        /// pointer as input rather than reporting an error.
        /// </summary>
        delegate void ErrorMessageCallbackDelegate(System.IntPtr errorMessagePointer);
        unsafe delegate int BuildRoadInRectDelegate(out void* _road, ref Zennetia.GeoBase.Rectangle rect, int types, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GeoBaseQueryPointAddressesDisplayDelegate([NativeType("QueryHandle*")] out System.IntPtr handle, [NativeType("LinkedList<NativeFeature*>*")] out System.IntPtr results, ref Zennetia.GeoBase.Rectangle rect, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Works on the same BKTreeAndFile pointer type as CloseBKTreeDelegate. The string is a raw
        /// pointer to native UTF-8 text.
        /// </summary>
        delegate void AddBkTreeStringDelegate([NativeType("BKTreeAndFile*")] System.IntPtr bktree, [NativeType("const utf8char*")] System.IntPtr str, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Takes native Windows handles, an HBITMAP source and an HDC destination, both as IntPtr,
        /// plus the width and height.
        /// </summary>
        delegate void BlitDelegate([NativeType("HBITMAP")] System.IntPtr src, [NativeType("HDC")] System.IntPtr dst, int width, int height, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Returns the uint count for the same parameter struct that SearchStreetDelegate uses.
        /// </summary>
        delegate uint SearchStreetCountDelegate(ref Zennetia.GeoBase.GBMarshalHelper.gb_searchStreetParams parms, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void CloseQueryHandleDelegate([NativeType("QueryHandle*")] System.IntPtr handle, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// The data pointer and the byte count describe the buffer the caller supplies. A uint is
        /// returned.
        /// </summary>
        delegate uint GBFSReadDelegate([NativeType("GBFSFileHandle*")] System.IntPtr file, [NativeType("byte*")] System.IntPtr data, uint bytes, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GetImageSizeDelegate([NativeType("const char*")] System.IntPtr filename, out int width, out int height, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GeoBaseReverseGeoCoderCleanupDelegate(ref Zennetia.GeoBase.GBMarshalHelper.gb_address address, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Marked In with ref, so the struct's address is passed but no changes are copied back to
        /// the managed struct.
        /// </summary>
        delegate void GpcFreePolygonDelegate([System.Runtime.InteropServices.In] ref Zennetia.GeoBase.GpcWrapper.gpc_polygon polygon, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Compares two native UTF-8 string pointers and returns the int result.
        /// </summary>
        delegate int CompareStringsDelegate([NativeType("const utf8char*")] System.IntPtr strOne, [NativeType("const utf8char*")] System.IntPtr strTwo, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void GetFeatureNamesDelegate(Zennetia.GeoBase.FeatureInfo fi, ref Zennetia.GeoBase.GBMarshalHelper.Names names, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        unsafe delegate uint GeoBaseHashStringDelegate([NativeType("const char*")] byte* _input, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Fills a gb_string through an out parameter. GBToStringPointerDelegate accepts that
        /// struct type by value and returns a pointer.
        /// </summary>
        delegate void GeoBaseLookupStringDelegate(uint file, uint number, out Zennetia.GeoBase.GBMarshalHelper.gb_string gbstr, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void ConvertUtf32Delegate([NativeType("uint32*")] System.IntPtr in_u32str, [NativeType("uint32*")] System.IntPtr out_u32str, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void FindCrossStreetDelegate(Zennetia.GeoBase.FeatureInfo street, Zennetia.GeoBase.LatLon intersection, ref Zennetia.GeoBase.FeatureInfo crossStreet, double maxdist, double heading, ref Zennetia.GeoBase.LatLon crossStreetIntersection, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate System.IntPtr GBToStringPointerDelegate([NativeType("gb_string")] Zennetia.GeoBase.GBMarshalHelper.gb_string pointer, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Results are sent back through the SendBackPostcodeDelegate callback rather than a return
        /// value. That delegate must stay alive while native code calls it.
        /// </summary>
        delegate void GeoBaseGetFullPostcodesOnStreetDelegate([NativeType("const char*")] System.IntPtr prefix, [NativeType("const char*")] System.IntPtr street, int fileNo, int country, Zennetia.GeoBase.GBMarshalHelper.SendBackPostcodeDelegate sendBackPostCode, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Takes a file name pointer and a file number, and returns the opened tree as a raw
        /// pointer.
        /// </summary>
        delegate System.IntPtr OpenBKTreeDelegate([NativeType("const char*")] System.IntPtr filename, int file_no, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        delegate void ErrorOnlyOperationDelegate(out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
        /// <summary>
        /// Like LoadFolderDelegate, takes a single byte-pointer path that must stay pinned for the
        /// duration of the call.
        /// </summary>
        unsafe delegate void LoadPathDelegate(byte* _path, out Zennetia.GeoBase.Internal.GBError delegateError, out System.IntPtr delegateErrorMessage);
    }
}
