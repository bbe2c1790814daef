/*
 * Declares one private static delegate field for each export of the native "geobase" library that
 * the class calls, and ties each field to its export with a NativeImport attribute. The export
 * names cover geocoding, street and map queries, rendering, file access, string matching and
 * allocator statistics. Every attribute here gives the same library string, an EntryPoint that
 * starts with "_interop_", and CallingConvention.Cdecl, which this using directive brings into
 * scope. The attribute names the native function, and the field's delegate type fixes the
 * parameters and return type of a call. Nothing in this class assigns the fields or enforces an
 * order of calls. Exports whose names read as create and release pairs sit next to each other.
 */
using System.Runtime.InteropServices;

namespace App.Geocoding
{
    [GeneratedNative]
    internal partial class NativeMethods
    {
        /// <summary>
        /// The field name is the EntryPoint with "_interop_" removed and the first letter
        /// lower-cased, so "_interop_FreeErrorMessage" becomes freeErrorMessage. Most fields follow
        /// this rule, which makes it quick to find the field for a given export. The delegate type
        /// ErrorMessageCallbackDelegate, not this attribute, sets the signature used for the call.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_FreeErrorMessage", CallingConvention = CallingConvention.Cdecl)]
        private static ErrorMessageCallbackDelegate freeErrorMessage;

        /// <summary>
        /// The delegate type is ResetCallback although the export is RethrowStartupError. Delegate
        /// type names in this list often do not match their entry points. When changing a
        /// signature, find the field by its EntryPoint string, not by its type name.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_RethrowStartupError", CallingConvention = CallingConvention.Cdecl)]
        private static ResetCallback rethrowStartupError;

        /// <summary>
        /// Under Cdecl the caller removes the arguments from the stack after the call returns. On
        /// 32-bit x86, a convention that differs from the native export's leaves the stack
        /// unbalanced. On x64 one convention is used in practice, so the setting matters mainly for
        /// 32-bit builds.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_Allocator_Alloc", CallingConvention = CallingConvention.Cdecl)]
        private static AllocateFromAllocatorDelegate allocatorAlloc;

        /// <summary>
        /// The field is static and has no initializer, so it holds null until code assigns it.
        /// Invoking it while null throws NullReferenceException before any native code runs.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseGetCityState", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseGetCityStateDelegate geoBaseGetCityState;

        /// <summary>
        /// The field geoBaseGetFullPostcode has the type StreetPrefixSuffixDelegate, and that type
        /// defines its argument list. If the native export's arguments change, change that delegate
        /// type. The attribute carries no parameter information.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseGetFullPostcode", CallingConvention = CallingConvention.Cdecl)]
        private static StreetPrefixSuffixDelegate geoBaseGetFullPostcode;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseGetSuffixFromPartialSuffix", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseGetSuffixFromPartialSuffixDelegate geoBaseGetSuffixFromPartialSuffix;

        /// <summary>
        /// searchStreets and the next field differ only by the "Cleanup" suffix on their entry
        /// points. Keep pairs like this adjacent when editing, so each export stays next to the one
        /// whose name marks it as its release call.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_searchStreets", CallingConvention = CallingConvention.Cdecl)]
        private static SearchStreetCountDelegate searchStreets;

        [NativeImport("geobase", EntryPoint = "_interop_searchStreetsCleanup", CallingConvention = CallingConvention.Cdecl)]
        private static SearchStreetDelegate searchStreetsCleanup;

        /// <summary>
        /// This field keeps every word after "_interop_", including the GeoBase prefix, so
        /// "_interop_GeoBaseGetFullPostcodesOnStreet" becomes geoBaseGetFullPostcodesOnStreet.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseGetFullPostcodesOnStreet", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseGetFullPostcodesOnStreetDelegate geoBaseGetFullPostcodesOnStreet;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseSetDrivingSide", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseSetDrivingSideDelegate geoBaseSetDrivingSide;

        /// <summary>
        /// createPostcodeReader (type CountryFileCallback) and disposePostcodeReader (type
        /// DisposePostcodeReaderDelegate) have entry points that read as a create and dispose pair.
        /// Their two delegate types are unrelated.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_CreatePostcodeReader", CallingConvention = CallingConvention.Cdecl)]
        private static CountryFileCallback createPostcodeReader;

        [NativeImport("geobase", EntryPoint = "_interop_DisposePostcodeReader", CallingConvention = CallingConvention.Cdecl)]
        private static DisposePostcodeReaderDelegate disposePostcodeReader;

        /// <summary>
        /// The field name keeps the export's own spelling "Fakezips", with a lower-case z. Search
        /// for the exact string when looking up this binding.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_PostcodeReaderGetFakezipsFromPrefix", CallingConvention = CallingConvention.Cdecl)]
        private static GetFakeZipsDelegate postcodeReaderGetFakezipsFromPrefix;

        [NativeImport("geobase", EntryPoint = "_interop_PostcodeReaderGetCentroidOfPostcode", CallingConvention = CallingConvention.Cdecl)]
        private static GetPostcodeLocationDelegate postcodeReaderGetCentroidOfPostcode;

        /// <summary>
        /// setGeoBaseNetPath has the type LoadPathDelegate. As elsewhere, the type name does not
        /// follow the export name.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_SetGeoBaseNetPath", CallingConvention = CallingConvention.Cdecl)]
        private static LoadPathDelegate setGeoBaseNetPath;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseFileContains", CallingConvention = CallingConvention.Cdecl)]
        private static FileOpenCallback geoBaseFileContains;

        /// <summary>
        /// ErrorOnlyOperationDelegate, ErrorOnlyActionDelegate, ErrorOnlyProcedureDelegate and
        /// ErrorOnlyCallbackDelegate are separate delegate types. C# has no implicit conversion
        /// between delegate types, so assigning one to another's field fails to compile, even when
        /// their signatures match.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseCleanUp", CallingConvention = CallingConvention.Cdecl)]
        private static ErrorOnlyOperationDelegate geoBaseCleanUp;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseFailHandler", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseFailHandlerDelegate geoBaseFailHandler;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseGetCrossStreet", CallingConvention = CallingConvention.Cdecl)]
        private static FindCrossStreetDelegate geoBaseGetCrossStreet;

        /// <summary>
        /// The word "Interop" appears both in the prefix and at the end of this export. Only the
        /// leading "_interop_" is removed, so the field name keeps the trailing Interop.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GetPointAddressListInterop", CallingConvention = CallingConvention.Cdecl)]
        private static CreateLinkHandleDelegate getPointAddressListInterop;

        /// <summary>
        /// Underscores inside an entry point are dropped and each segment is kept, so
        /// "_interop_GeoBase_ReverseGeoCoder_Rgc" becomes geoBaseReverseGeoCoderRgc. The RgcFull
        /// and Cleanup exports that follow use the same rule.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBase_ReverseGeoCoder_Rgc", CallingConvention = CallingConvention.Cdecl)]
        private static AddressLookupCallback geoBaseReverseGeoCoderRgc;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBase_ReverseGeoCoder_RgcFull", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseReverseGeoCoderRgcFullDelegate geoBaseReverseGeoCoderRgcFull;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBase_ReverseGeoCoder_Cleanup", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseReverseGeoCoderCleanupDelegate geoBaseReverseGeoCoderCleanup;

        [NativeImport("geobase", EntryPoint = "_interop_GetSpeedLimitFromLink", CallingConvention = CallingConvention.Cdecl)]
        private static SpeedLimitCallback getSpeedLimitFromLink;

        [NativeImport("geobase", EntryPoint = "_interop_GetSpeedLimit", CallingConvention = CallingConvention.Cdecl)]
        private static GetSpeedLimitDelegate getSpeedLimit;

        /// <summary>
        /// geoBaseBuildLink (type GetStreetLinkCallback) and geoBaseUnrefLink (type
        /// StreetLinkResultDelegate) sit together. Their entry points read as a build and unref
        /// pair.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseBuildLink", CallingConvention = CallingConvention.Cdecl)]
        private static GetStreetLinkCallback geoBaseBuildLink;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseUnrefLink", CallingConvention = CallingConvention.Cdecl)]
        private static StreetLinkResultDelegate geoBaseUnrefLink;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseGetCountryForFakeZip", CallingConvention = CallingConvention.Cdecl)]
        private static FileLookupCallback geoBaseGetCountryForFakeZip;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseLookupString", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseLookupStringDelegate geoBaseLookupString;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseLookupStreet", CallingConvention = CallingConvention.Cdecl)]
        private static GetStreetCallback geoBaseLookupStreet;

        /// <summary>
        /// The street query exports run from here to GeoBaseEndQuery. Each has its own delegate
        /// type, so the query, next, free and end calls are not interchangeable at compile time.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryStreets", CallingConvention = CallingConvention.Cdecl)]
        private static BuildRoadInRectDelegate geoBaseQueryStreets;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryStreetsAtPoints", CallingConvention = CallingConvention.Cdecl)]
        private static BuildRoadFromPointsDelegate geoBaseQueryStreetsAtPoints;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseCleanupQueryStreets", CallingConvention = CallingConvention.Cdecl)]
        private static FreeRoadDelegate geoBaseCleanupQueryStreets;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseNextStreet", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseNextStreetDelegate geoBaseNextStreet;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseFreeStreetResult", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseFreeStreetResultDelegate geoBaseFreeStreetResult;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryLinks", CallingConvention = CallingConvention.Cdecl)]
        private static FillBufferCallback geoBaseQueryLinks;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseLookupStreetPoints", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseLookupStreetPointsDelegate geoBaseLookupStreetPoints;

        /// <summary>
        /// FreeMemoryDelegate2 here and FreeMemoryDelegate on geoBaseFreeLinkEndsResult are
        /// different types despite the similar names. Swapping them between the two fields fails to
        /// compile.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseFreeStreetPointsResult", CallingConvention = CallingConvention.Cdecl)]
        private static FreeMemoryDelegate2 geoBaseFreeStreetPointsResult;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseLookupLinkEnds", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseLookupLinkEndsDelegate geoBaseLookupLinkEnds;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseFreeLinkEndsResult", CallingConvention = CallingConvention.Cdecl)]
        private static FreeMemoryDelegate geoBaseFreeLinkEndsResult;

        /// <summary>
        /// geoBaseEndQuery has the type CloseQueryHandleDelegate. Look it up by its entry point
        /// "_interop_GeoBaseEndQuery".
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseEndQuery", CallingConvention = CallingConvention.Cdecl)]
        private static CloseQueryHandleDelegate geoBaseEndQuery;

        /// <summary>
        /// Queries over polygons, lines and points follow as three groups: plain, Nearest, and
        /// CustomOffsets. Each field has a distinct delegate type, for example
        /// RectangleQueryCallback here, GeoBaseQueryLinesDelegate for lines and
        /// PopulationQueryDelegate for points.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryPolygons", CallingConvention = CallingConvention.Cdecl)]
        private static RectangleQueryCallback geoBaseQueryPolygons;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryLines", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseQueryLinesDelegate geoBaseQueryLines;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryPoints", CallingConvention = CallingConvention.Cdecl)]
        private static PopulationQueryDelegate geoBaseQueryPoints;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryPointAddresses", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseQueryPointAddressesDelegate geoBaseQueryPointAddresses;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryPointAddressesDisplay", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseQueryPointAddressesDisplayDelegate geoBaseQueryPointAddressesDisplay;

        /// <summary>
        /// The Nearest variants use LocationQueryCallback, NearestQueryCallback and
        /// GeoBaseQueryPointsNearestDelegate. The shared "Nearest" word in the entry points is not
        /// reflected in their type names.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryPolygonsNearest", CallingConvention = CallingConvention.Cdecl)]
        private static LocationQueryCallback geoBaseQueryPolygonsNearest;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryLinesNearest", CallingConvention = CallingConvention.Cdecl)]
        private static NearestQueryCallback geoBaseQueryLinesNearest;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryPointsNearest", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseQueryPointsNearestDelegate geoBaseQueryPointsNearest;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryCustomPolygonsOffsets", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseQueryCustomPolygonsOffsetsDelegate geoBaseQueryCustomPolygonsOffsets;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryCustomLinesOffsets", CallingConvention = CallingConvention.Cdecl)]
        private static RangeQueryCallback geoBaseQueryCustomLinesOffsets;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryCustomPointsOffsets", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseQueryCustomPointsOffsetsDelegate geoBaseQueryCustomPointsOffsets;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryRampEnds", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseQueryRampEndsDelegate geoBaseQueryRampEnds;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryConstraintsAtPoint", CallingConvention = CallingConvention.Cdecl)]
        private static QueryLinkConstraintsDelegate geoBaseQueryConstraintsAtPoint;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryLabels", CallingConvention = CallingConvention.Cdecl)]
        private static SimplifiedQueryDelegate geoBaseQueryLabels;

        /// <summary>
        /// geoBaseParseRegionalSpeedProfile and geoBaseFreeRegionalSpeedProfile (type
        /// FreeProfileDelegate) read as a parse and free pair.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseParseRegionalSpeedProfile", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseParseRegionalSpeedProfileDelegate geoBaseParseRegionalSpeedProfile;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseFreeRegionalSpeedProfile", CallingConvention = CallingConvention.Cdecl)]
        private static FreeProfileDelegate geoBaseFreeRegionalSpeedProfile;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseSoundEx", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseSoundExDelegate geoBaseSoundEx;

        /// <summary>
        /// sixBitEncode has the type StringToUlongCallback, and the next field sixBitDecode has the
        /// type FormatCallback. The entry points read as an encode and decode pair, and the two
        /// types are unrelated.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_SixBitEncode", CallingConvention = CallingConvention.Cdecl)]
        private static StringToUlongCallback sixBitEncode;

        [NativeImport("geobase", EntryPoint = "_interop_SixBitDecode", CallingConvention = CallingConvention.Cdecl)]
        private static FormatCallback sixBitDecode;

        [NativeImport("geobase", EntryPoint = "_interop_NormalizedStrcmp", CallingConvention = CallingConvention.Cdecl)]
        private static CompareStringsDelegate normalizedStrcmp;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseHashString", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseHashStringDelegate geoBaseHashString;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseRegexMatch", CallingConvention = CallingConvention.Cdecl)]
        private static PatternMatchDelegate geoBaseRegexMatch;

        /// <summary>
        /// A leading all-capitals word is lower-cased as a whole, so "_interop_GBToStringPointer"
        /// becomes gbToStringPointer, not gBToStringPointer.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GBToStringPointer", CallingConvention = CallingConvention.Cdecl)]
        private static GBToStringPointerDelegate gbToStringPointer;

        /// <summary>
        /// Lower-case snake_case exports become camelCase. Underscores are dropped and each later
        /// word is capitalized, so "_interop_gpc_polygon_clip_thread" becomes gpcPolygonClipThread.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_gpc_polygon_clip_thread", CallingConvention = CallingConvention.Cdecl)]
        private static PolygonClipCallback gpcPolygonClipThread;

        [NativeImport("geobase", EntryPoint = "_interop_gpc_polygon_clip", CallingConvention = CallingConvention.Cdecl)]
        private static GpcClipDelegate gpcPolygonClip;

        [NativeImport("geobase", EntryPoint = "_interop_gpc_free_polygon", CallingConvention = CallingConvention.Cdecl)]
        private static GpcFreePolygonDelegate gpcFreePolygon;

        [NativeImport("geobase", EntryPoint = "_interop_GBTo8Bpp", CallingConvention = CallingConvention.Cdecl)]
        private static CompressImageRemapDelegate gbTo8Bpp;

        [NativeImport("geobase", EntryPoint = "_interop_GBDeleteBitmap8Bpp", CallingConvention = CallingConvention.Cdecl)]
        private static CompressBitmap8bppDelegate gbDeleteBitmap8Bpp;

        /// <summary>
        /// The field keeps the lower-case "to" from "LatLontoXY". Words are not re-capitalized
        /// beyond the first letter of the name.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_LatLontoXY", CallingConvention = CallingConvention.Cdecl)]
        private static FindPointDelegate latLontoXY;

        [NativeImport("geobase", EntryPoint = "_interop_LatLonDegreesToXY", CallingConvention = CallingConvention.Cdecl)]
        private static PointQueryCallback latLonDegreesToXY;

        [NativeImport("geobase", EntryPoint = "_interop_GBMaskTry", CallingConvention = CallingConvention.Cdecl)]
        private static ApplyMaskDelegate gbMaskTry;

        [NativeImport("geobase", EntryPoint = "_interop_GBMaskPlace", CallingConvention = CallingConvention.Cdecl)]
        private static GBMaskPlaceDelegate gbMaskPlace;

        /// <summary>
        /// gbCreateMask has the type CreatePointDelegate. gbDestroyMask has the type
        /// FreeMaskDelegate, while gbResetMask has the type DestroyMaskDelegate. Use the
        /// EntryPoint, not the type name, to tell the destroy and reset bindings apart.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GBCreateMask", CallingConvention = CallingConvention.Cdecl)]
        private static CreatePointDelegate gbCreateMask;

        [NativeImport("geobase", EntryPoint = "_interop_GBDestroyMask", CallingConvention = CallingConvention.Cdecl)]
        private static FreeMaskDelegate gbDestroyMask;

        [NativeImport("geobase", EntryPoint = "_interop_GBResetMask", CallingConvention = CallingConvention.Cdecl)]
        private static DestroyMaskDelegate gbResetMask;

        /// <summary>
        /// The mapper group covers create, aux street layer, and free and free-up calls for both
        /// the plain and vector mappers. Each binding has its own delegate type, for example
        /// MapperCreateCallback and MapDisposeCallback.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GBCreateAuxiliaryMapper", CallingConvention = CallingConvention.Cdecl)]
        private static MapperCreateCallback gbCreateAuxiliaryMapper;

        [NativeImport("geobase", EntryPoint = "_interop_GBGetAuxStreetLayer", CallingConvention = CallingConvention.Cdecl)]
        private static GBGetAuxStreetLayerDelegate gbGetAuxStreetLayer;

        [NativeImport("geobase", EntryPoint = "_interop_GBFreeMapper", CallingConvention = CallingConvention.Cdecl)]
        private static MapDisposeCallback gbFreeMapper;

        [NativeImport("geobase", EntryPoint = "_interop_GBFreeUp", CallingConvention = CallingConvention.Cdecl)]
        private static GBFreeUpDelegate gbFreeUp;

        [NativeImport("geobase", EntryPoint = "_interop_GBFreeVectorMapper", CallingConvention = CallingConvention.Cdecl)]
        private static VectorMapDisposeCallback gbFreeVectorMapper;

        [NativeImport("geobase", EntryPoint = "_interop_GBFreeUpVectorMapper", CallingConvention = CallingConvention.Cdecl)]
        private static GBFreeUpVectorMapperDelegate gbFreeUpVectorMapper;

        [NativeImport("geobase", EntryPoint = "_interop_GBDoBlt", CallingConvention = CallingConvention.Cdecl)]
        private static BindMapperToWindowDelegate gbDoBlt;

        /// <summary>
        /// geoBaseVMCreate has the type CompileBytecodeDelegate. geoBaseVMInit, which is far below,
        /// is not grouped with it. Position in this list carries no ordering guarantee between
        /// calls.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseVMCreate", CallingConvention = CallingConvention.Cdecl)]
        private static CompileBytecodeDelegate geoBaseVMCreate;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseVMDestroy", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseVMDestroyDelegate geoBaseVMDestroy;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseVMGetTimeMeasurements", CallingConvention = CallingConvention.Cdecl)]
        private static GetVmHandleDelegate geoBaseVMGetTimeMeasurements;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseWarningCount", CallingConvention = CallingConvention.Cdecl)]
        private static VmCloseCallback geoBaseWarningCount;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseGetWarnings", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseGetWarningsDelegate geoBaseGetWarnings;

        [NativeImport("geobase", EntryPoint = "_interop_SetGetPostcodeSplitterFunction", CallingConvention = CallingConvention.Cdecl)]
        private static InvokeFuncDelegate setGetPostcodeSplitterFunction;

        /// <summary>
        /// All-capitals segments are lower-cased as a whole, so "_interop_GBFS_Open" becomes
        /// gbfsOpen. The file-style exports that follow are Close, Read, Seek, Tell and FileExists.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GBFS_Open", CallingConvention = CallingConvention.Cdecl)]
        private static GBFSOpenDelegate gbfsOpen;

        [NativeImport("geobase", EntryPoint = "_interop_GBFS_Close", CallingConvention = CallingConvention.Cdecl)]
        private static CloseFileDelegate gbfsClose;

        [NativeImport("geobase", EntryPoint = "_interop_GBFS_Read", CallingConvention = CallingConvention.Cdecl)]
        private static GBFSReadDelegate gbfsRead;

        [NativeImport("geobase", EntryPoint = "_interop_GBFS_Seek", CallingConvention = CallingConvention.Cdecl)]
        private static GBFSSeekDelegate gbfsSeek;

        /// <summary>
        /// gbfsTell has the type FileHandleCallback, and gbfsClose above has the type
        /// CloseFileDelegate. Neither type name follows its export.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GBFS_Tell", CallingConvention = CallingConvention.Cdecl)]
        private static FileHandleCallback gbfsTell;

        [NativeImport("geobase", EntryPoint = "_interop_GBFS_FileExists", CallingConvention = CallingConvention.Cdecl)]
        private static GBFSFileExistsDelegate gbfsFileExists;

        /// <summary>
        /// geoBaseGetVersion has the type ErrorCodeCallback.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseGetVersion", CallingConvention = CallingConvention.Cdecl)]
        private static ErrorCodeCallback geoBaseGetVersion;

        /// <summary>
        /// initLogFunction (type SetDebugLogCallback2) and registerStackExtractor have entry points
        /// that read as registration calls. Their delegate types fix what is passed in.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_InitLogFunction", CallingConvention = CallingConvention.Cdecl)]
        private static SetDebugLogCallback2 initLogFunction;

        [NativeImport("geobase", EntryPoint = "_interop_RegisterStackExtractor", CallingConvention = CallingConvention.Cdecl)]
        private static RegisterStackExtractorDelegate registerStackExtractor;

        /// <summary>
        /// geoBaseQueryAddressRanges and its Cleanup export sit together. The cleanup binding has
        /// the type AddressRangeInfoDelegate.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryAddressRanges", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseQueryAddressRangesDelegate geoBaseQueryAddressRanges;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseQueryAddressRangesCleanup", CallingConvention = CallingConvention.Cdecl)]
        private static AddressRangeInfoDelegate geoBaseQueryAddressRangesCleanup;

        [NativeImport("geobase", EntryPoint = "_interop_GetOffsetSeconds", CallingConvention = CallingConvention.Cdecl)]
        private static TimeZoneOffsetCallback getOffsetSeconds;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseTimeZoneGetTimeZoneDetails", CallingConvention = CallingConvention.Cdecl)]
        private static TimeZoneLookupDelegate geoBaseTimeZoneGetTimeZoneDetails;

        /// <summary>
        /// makeNativeLineRenderer has the type DrawArrowPolylineDelegate. It reads as a pair with
        /// deleteNativeLineRenderer on the next field.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_MakeNativeLineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static DrawArrowPolylineDelegate makeNativeLineRenderer;

        [NativeImport("geobase", EntryPoint = "_interop_DeleteNativeLineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static DeleteNativeLineRendererDelegate deleteNativeLineRenderer;

        [NativeImport("geobase", EntryPoint = "_interop_GetStreetBasenames", CallingConvention = CallingConvention.Cdecl)]
        private static GetFeatureNamesDelegate getStreetBasenames;

        /// <summary>
        /// Three page-cache exports follow: enable, recreate static street cache, and destroy. They
        /// have three different delegate types, VoidErrorDelegate, ErrorOnlyActionDelegate and
        /// ErrorOnlyProcedureDelegate.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_EnableFilePageCache", CallingConvention = CallingConvention.Cdecl)]
        private static VoidErrorDelegate enableFilePageCache;

        [NativeImport("geobase", EntryPoint = "_interop_PageCache_RecreateStaticStreetPageCache", CallingConvention = CallingConvention.Cdecl)]
        private static ErrorOnlyActionDelegate pageCacheRecreateStaticStreetPageCache;

        [NativeImport("geobase", EntryPoint = "_interop_GbPager_DestroyPagerCache", CallingConvention = CallingConvention.Cdecl)]
        private static ErrorOnlyProcedureDelegate gbPagerDestroyPagerCache;

        /// <summary>
        /// Only the first word of a name changes case. "OpenBKTree" becomes openBKTree with BK
        /// still upper-case, while "BKResultIteratorMoveNext" further down becomes
        /// bkResultIteratorMoveNext.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_OpenBKTree", CallingConvention = CallingConvention.Cdecl)]
        private static OpenBKTreeDelegate openBKTree;

        [NativeImport("geobase", EntryPoint = "_interop_QueryBKTree", CallingConvention = CallingConvention.Cdecl)]
        private static AddBkTreeStringDelegate queryBKTree;

        [NativeImport("geobase", EntryPoint = "_interop_CloseBKTree", CallingConvention = CallingConvention.Cdecl)]
        private static CloseBKTreeDelegate closeBKTree;

        /// <summary>
        /// The iterator group is Get, MoveNext, GetResult, GetResultItems and Free. It follows the
        /// tree's Open, Query and Close exports, and each binding has its own delegate type.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GetBKResultIterator", CallingConvention = CallingConvention.Cdecl)]
        private static BKTreeOpenCallback getBKResultIterator;

        [NativeImport("geobase", EntryPoint = "_interop_BKResultIteratorMoveNext", CallingConvention = CallingConvention.Cdecl)]
        private static BKResultIteratorMoveNextDelegate bkResultIteratorMoveNext;

        [NativeImport("geobase", EntryPoint = "_interop_BKResultGetResult", CallingConvention = CallingConvention.Cdecl)]
        private static BKIteratorNextCallback bkResultGetResult;

        [NativeImport("geobase", EntryPoint = "_interop_BKResultGetResultItems", CallingConvention = CallingConvention.Cdecl)]
        private static BKResultGetResultItemsDelegate bkResultGetResultItems;

        [NativeImport("geobase", EntryPoint = "_interop_FreeBKResultIterator", CallingConvention = CallingConvention.Cdecl)]
        private static DisposeBkIteratorDelegate freeBKResultIterator;

        /// <summary>
        /// ddgcSplitChars has the type CreateInstanceDelegate. Search for it by the export
        /// "_interop_DdgcSplitChars".
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_DdgcSplitChars", CallingConvention = CallingConvention.Cdecl)]
        private static CreateInstanceDelegate ddgcSplitChars;

        [NativeImport("geobase", EntryPoint = "_interop_stripAccentsUtf32", CallingConvention = CallingConvention.Cdecl)]
        private static ConvertUtf32Delegate stripAccentsUtf32;

        [NativeImport("geobase", EntryPoint = "_interop_GetGlobalWaitingThreadsCount", CallingConvention = CallingConvention.Cdecl)]
        private static StatusCallback getGlobalWaitingThreadsCount;

        [NativeImport("geobase", EntryPoint = "_interop_SetLoggingFolder", CallingConvention = CallingConvention.Cdecl)]
        private static LoadFolderDelegate setLoggingFolder;

        /// <summary>
        /// HBITMAP stays upper-case in deleteHBITMAP because it is not the first word of the name.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_DeleteHBITMAP", CallingConvention = CallingConvention.Cdecl)]
        private static BitmapCallback deleteHBITMAP;

        [NativeImport("geobase", EntryPoint = "_interop_Blit", CallingConvention = CallingConvention.Cdecl)]
        private static BlitDelegate blit;

        /// <summary>
        /// geoBaseCreateIndexDirect (type IndexOpenCallback) and buildStreetsIndex (type
        /// GetStatusCallback) sit together.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseCreateIndexDirect", CallingConvention = CallingConvention.Cdecl)]
        private static IndexOpenCallback geoBaseCreateIndexDirect;

        [NativeImport("geobase", EntryPoint = "_interop_BuildStreetsIndex", CallingConvention = CallingConvention.Cdecl)]
        private static GetStatusCallback buildStreetsIndex;

        /// <summary>
        /// getAllocatorInformation and getTrackedAllocs each have their own delegate type named
        /// after their export.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GetAllocatorInformation", CallingConvention = CallingConvention.Cdecl)]
        private static GetAllocatorInformationDelegate getAllocatorInformation;

        [NativeImport("geobase", EntryPoint = "_interop_GetTrackedAllocs", CallingConvention = CallingConvention.Cdecl)]
        private static GetTrackedAllocsDelegate getTrackedAllocs;

        [NativeImport("geobase", EntryPoint = "_interop_GetLinkExtraData", CallingConvention = CallingConvention.Cdecl)]
        private static LinkExtraDataDelegate getLinkExtraData;

        /// <summary>
        /// Five StringBTree-related exports follow. Their types are OpenRepositoryFileDelegate,
        /// GetNextStringBTreeOffsetDelegate, StringSearchCallback, SearchStringBTreeDelegate and
        /// OpenRegionDelegate, and only one of these type names follows its export.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_StringBTreeHasTree", CallingConvention = CallingConvention.Cdecl)]
        private static OpenRepositoryFileDelegate stringBTreeHasTree;

        [NativeImport("geobase", EntryPoint = "_interop_GetNextStringBTreeOffset", CallingConvention = CallingConvention.Cdecl)]
        private static GetNextStringBTreeOffsetDelegate getNextStringBTreeOffset;

        [NativeImport("geobase", EntryPoint = "_interop_StringBTreePrefixSearch", CallingConvention = CallingConvention.Cdecl)]
        private static StringSearchCallback stringBTreePrefixSearch;

        [NativeImport("geobase", EntryPoint = "_interop_StringBTreeRead", CallingConvention = CallingConvention.Cdecl)]
        private static SearchStringBTreeDelegate stringBTreeRead;

        [NativeImport("geobase", EntryPoint = "_interop_StringBTreeIsFileSupported", CallingConvention = CallingConvention.Cdecl)]
        private static OpenRegionDelegate stringBTreeIsFileSupported;

        /// <summary>
        /// loadPng has the type GetImageSizeDelegate. The two Inflate exports that follow have
        /// types named after them.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_LoadPng", CallingConvention = CallingConvention.Cdecl)]
        private static GetImageSizeDelegate loadPng;

        [NativeImport("geobase", EntryPoint = "_interop_InflatePngGdi", CallingConvention = CallingConvention.Cdecl)]
        private static InflatePngGdiDelegate inflatePngGdi;

        [NativeImport("geobase", EntryPoint = "_interop_InflatePngRaw", CallingConvention = CallingConvention.Cdecl)]
        private static InflatePngRawDelegate inflatePngRaw;

        /// <summary>
        /// Namespace-style segments are kept, so "_interop_GeoBase_Util_SanityCheckStructUnpacking"
        /// becomes geoBaseUtilSanityCheckStructUnpacking.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBase_Util_SanityCheckStructUnpacking", CallingConvention = CallingConvention.Cdecl)]
        private static CreateCallback geoBaseUtilSanityCheckStructUnpacking;

        /// <summary>
        /// createNameInformation has the type ReadRawOffsetCallback. The Delete and GetMore
        /// bindings that follow have types named after their exports.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_CreateNameInformation", CallingConvention = CallingConvention.Cdecl)]
        private static ReadRawOffsetCallback createNameInformation;

        [NativeImport("geobase", EntryPoint = "_interop_DeleteNameInformation", CallingConvention = CallingConvention.Cdecl)]
        private static DeleteNameInformationDelegate deleteNameInformation;

        [NativeImport("geobase", EntryPoint = "_interop_GetMoreNameInformation", CallingConvention = CallingConvention.Cdecl)]
        private static GetMoreNameInformationDelegate getMoreNameInformation;

        /// <summary>
        /// getNormalizedString has the type CopyStringCallback, and getNormalizedStringSet has the
        /// type TransformStringCallback.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GetNormalizedString", CallingConvention = CallingConvention.Cdecl)]
        private static CopyStringCallback getNormalizedString;

        [NativeImport("geobase", EntryPoint = "_interop_GetNormalizedStringSet", CallingConvention = CallingConvention.Cdecl)]
        private static TransformStringCallback getNormalizedStringSet;

        /// <summary>
        /// createWordLevenshtein (type FuzzyQueryDelegate), wordLevenshteinGetDistance and
        /// freeWordLevenshtein (type DisposeLevenshteinDelegate) read as a create, use and free
        /// trio.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_CreateWordLevenshtein", CallingConvention = CallingConvention.Cdecl)]
        private static FuzzyQueryDelegate createWordLevenshtein;

        [NativeImport("geobase", EntryPoint = "_interop_WordLevenshteinGetDistance", CallingConvention = CallingConvention.Cdecl)]
        private static WordLevenshteinDelegate wordLevenshteinGetDistance;

        [NativeImport("geobase", EntryPoint = "_interop_FreeWordLevenshtein", CallingConvention = CallingConvention.Cdecl)]
        private static DisposeLevenshteinDelegate freeWordLevenshtein;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseVMInit", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseVMInitDelegate geoBaseVMInit;

        [NativeImport("geobase", EntryPoint = "_interop_SetBufferedReadsDisabled", CallingConvention = CallingConvention.Cdecl)]
        private static SetBufferedReadsDisabledDelegate setBufferedReadsDisabled;

        /// <summary>
        /// Here the segments "GeoBase_Filesystem_" are dropped, so
        /// "_interop_GeoBase_Filesystem_GBFS_SetDecompressionCacheSize" becomes
        /// gbfsSetDecompressionCacheSize. Naming is therefore not uniform, so find bindings by
        /// their EntryPoint string.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBase_Filesystem_GBFS_SetDecompressionCacheSize", CallingConvention = CallingConvention.Cdecl)]
        private static AllocateCallback gbfsSetDecompressionCacheSize;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBase_Filesystem_GBFS_EnableProfiling", CallingConvention = CallingConvention.Cdecl)]
        private static ErrorOnlyCallbackDelegate gbfsEnableProfiling;

        /// <summary>
        /// gbfsDecompress has the type CopyStringDelegate, a different type from CopyStringCallback
        /// on getNormalizedString. The two are not interchangeable.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBase_Filesystem_GBFS_Decompress", CallingConvention = CallingConvention.Cdecl)]
        private static CopyStringDelegate gbfsDecompress;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseGetCorrectedLocationPoints", CallingConvention = CallingConvention.Cdecl)]
        private static GeoBaseGetCorrectedLocationPointsDelegate geoBaseGetCorrectedLocationPoints;

        /// <summary>
        /// geoBaseReverseGeoCoderUtilsGetDistanceToStreet has the type FindClosestLinkDelegate, and
        /// the next field has the type FindLinkWithStreetNumberDelegate.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBase_ReverseGeoCoder_Utils_GetDistanceToStreet", CallingConvention = CallingConvention.Cdecl)]
        private static FindClosestLinkDelegate geoBaseReverseGeoCoderUtilsGetDistanceToStreet;

        [NativeImport("geobase", EntryPoint = "_interop_GeoBaseGetDistanceToLinkWithNumber", CallingConvention = CallingConvention.Cdecl)]
        private static FindLinkWithStreetNumberDelegate geoBaseGetDistanceToLinkWithNumber;

        /// <summary>
        /// The last binding maps "_interop_GeoBase_Util_GetXXHash64Value" to
        /// geoBaseUtilGetXXHash64Value, keeping every segment, and has the type
        /// ComputeHashDelegate.
        /// </summary>
        [NativeImport("geobase", EntryPoint = "_interop_GeoBase_Util_GetXXHash64Value", CallingConvention = CallingConvention.Cdecl)]
        private static ComputeHashDelegate geoBaseUtilGetXXHash64Value;
    }
}
