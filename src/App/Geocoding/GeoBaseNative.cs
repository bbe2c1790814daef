/*
 * Wraps a native mapping library and provides two ways to write map style data to an HTTP
 * response. GeoBaseNative holds one delegate per native entry point. Each wrapper checks for a
 * stored load error first, then calls the native function and hands its error code and message to
 * NativeErrorHandler.Check before it returns anything. Mapper handles are created, copied and
 * rendered only as IntPtr values. The serialization strategies either stream a file or write a
 * JSONObject. JsonVectorDefinitionBase reads a JSON file once and gives the parsed object to a
 * JsonSerializationStrategy.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Mapping.VectorStyles;
using Zennetia.GeoBase.Nii.JSON;

namespace App.Geocoding {
[GeneratedNative]
internal class GeoBaseNative
{
    /// <summary>
    /// Every native signature ends with out parameters for an error code and a message pointer, so
    /// failures come back as values rather than as native exceptions; the wrappers below depend on
    /// this shape.
    /// </summary>
    private delegate IntPtr InitMapperDelegate(int width, int height, RenderEngine engine, out GBError delegateError, out IntPtr delegateErrorMessage);
    private delegate IntPtr InitVectorMapperDelegate(int width, int height, int extent, int extentBuffer, out GBError delegateError, out IntPtr delegateErrorMessage);
    /// <summary>
    /// The mask and overlay are passed by reference, so the native side can replace the caller's
    /// pointers; callers should read them back after the call instead of keeping the old values.
    /// </summary>
    private delegate IntPtr GenMapDelegate([NativeType("gbmap_t*")] IntPtr map, ref MapQuery query, double zoom, RenderEngine eng, RenderFlags flags, [NativeType("MdlVm*")] IntPtr vm, RenderCallbacks.LabelCallback del, [NativeType("NativeLineRenderer*")] IntPtr customrend, LabelRenderer renderer, [NativeType("gbmap_t*")] IntPtr prevMapper, [NativeType("Mask*")] ref IntPtr mask, [NativeType("Mask*")] ref IntPtr overlay, out GBError delegateError, out IntPtr delegateErrorMessage);
    private delegate int GenVectorMapDelegate([NativeType("gbvectormap_t*")] IntPtr map, ref MapQuery query, [NativeType("MdlVm*")] IntPtr vm, out GBError delegateError, out IntPtr delegateErrorMessage);
    private delegate void GetVectorImageBytesDelegate([NativeType("gbvectormap_t*")] IntPtr mapper, [NativeType("byte*")] byte[] imageBytes, out GBError delegateError, out IntPtr delegateErrorMessage);
    /// <summary>
    /// The results list is an out pointer that the native side fills. The already-rendered list and
    /// the allocator are passed in by the caller.
    /// </summary>
    private unsafe delegate void RenderLabelsDelegate([NativeType("gbmap_t*")] IntPtr map, ref MapQuery query, IntPtr bits, RenderEngine eng, RenderFlags flags, [NativeType("LinkedList<LabelInfo*>*")] out void* _results, [NativeType("LinkedList<LabelInfo*>*")] void* _renderedLabels, [NativeType("Allocator*")] IntPtr labelAllocator, out GBError delegateError, out IntPtr delegateErrorMessage);
    private delegate IntPtr CopyMapperDelegate(IntPtr handle, out GBError delegateError, out IntPtr delegateErrorMessage);
    private delegate void ValidateVectorImageDataDelegate([NativeType("const byte*")] byte[] imageBytes, int length, out GBError delegateError, out IntPtr delegateErrorMessage);
    /// <summary>
    /// The attribute names the library, entry point and cdecl convention for the field below; the
    /// field stays null here until it is assigned elsewhere.
    /// </summary>
    [NativeImport("geobase", EntryPoint = "_interop_GBInitMapper", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative.InitMapperDelegate initMapper;
    [NativeImport("geobase", EntryPoint = "_interop_GBInitVectorMapper", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative.InitVectorMapperDelegate initVectorMapper;
    [NativeImport("geobase", EntryPoint = "_interop_GBGenMap", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative.GenMapDelegate genMap;
    [NativeImport("geobase", EntryPoint = "_interop_GBGenVectorMap", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative.GenVectorMapDelegate genVectorMap;
    [NativeImport("geobase", EntryPoint = "_interop_GetVectorImageBytes", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative.GetVectorImageBytesDelegate getVectorImageBytes;
    [NativeImport("geobase", EntryPoint = "_interop_ValidateVectorImageData", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative.ValidateVectorImageDataDelegate validateVectorImageData;
    [NativeImport("geobase", EntryPoint = "_interop_GBRenderLabels", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative.RenderLabelsDelegate renderLabels;
    [NativeImport("geobase", EntryPoint = "_interop_GBCopyMapper", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative.CopyMapperDelegate copyMapper;

    /// <summary>
    /// Runs before the first use of any static member, so the native library load is attempted
    /// before any delegate can be called.
    /// </summary>
    static GeoBaseNative()
    {
        NativeMethods.EnsureLoaded();
    }

    internal static IntPtr CreateMapper(int width, int height, RenderEngine engine)
    {
        // A load failure is kept in Settings.LoadError. Each call rethrows that same exception
        // instead of calling a delegate that may not be bound.
        if (Settings.LoadError == null)
        {
            try
            {
                IntPtr intPtr = IntPtr.Zero;
                GBError delegateError;
                IntPtr delegateErrorMessage;
                intPtr = initMapper(width, height, engine, out delegateError, out delegateErrorMessage);
                // The handle is returned only after Check has seen the native error code, so a
                // caller gets nothing back from a failed call unless Check returns.
                NativeErrorHandler.Check(delegateError, delegateErrorMessage);
                return intPtr;
            }
            finally
            {
            }
        }

        throw Settings.LoadError;
    }

    internal static IntPtr CreateVectorMapper(int width, int height, int extent, int extentBuffer)
    {
        if (Settings.LoadError == null)
        {
            try
            {
                IntPtr intPtr = IntPtr.Zero;
                GBError delegateError;
                IntPtr delegateErrorMessage;
                intPtr = initVectorMapper(width, height, extent, extentBuffer, out delegateError, out delegateErrorMessage);
                NativeErrorHandler.Check(delegateError, delegateErrorMessage);
                return intPtr;
            }
            finally
            {
            }
        }

        throw Settings.LoadError;
    }

    /// <summary>
    /// The query, mask and overlay pass straight through by reference, so any change the native
    /// call makes to them reaches the caller.
    /// </summary>
    internal static IntPtr GenerateMap(IntPtr map, ref MapQuery query, double zoom, RenderEngine engine, RenderFlags flags, IntPtr vm, RenderCallbacks.LabelCallback labelCallback, IntPtr customRenderer, LabelRenderer labelRenderer, IntPtr previousMapper, ref IntPtr mask, ref IntPtr overlay)
    {
        if (Settings.LoadError == null)
        {
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                // The label callback delegate is handed to native code. The caller has to keep it
                // referenced for as long as native code may call it, or the garbage collector can
                // collect it.
                var result = genMap.Invoke(map, ref query, zoom, engine, flags, vm, labelCallback, customRenderer, labelRenderer, previousMapper, ref mask, ref overlay, out delegateError, out delegateErrorMessage);
                NativeErrorHandler.Check(delegateError, delegateErrorMessage);
                return result;
            }
            finally
            {
            }
        }

        throw Settings.LoadError;
    }

    internal static int GenerateVectorMap(IntPtr map, ref MapQuery query, IntPtr vm)
    {
        if (Settings.LoadError == null)
        {
            try
            {
                int result = 0;
                GBError delegateError;
                IntPtr delegateErrorMessage;
                result = genVectorMap(map, ref query, vm, out delegateError, out delegateErrorMessage);
                NativeErrorHandler.Check(delegateError, delegateErrorMessage);
                return result;
            }
            finally
            {
            }
        }

        throw Settings.LoadError;
    }

    /// <summary>
    /// The native function writes into the array the caller provides. No length goes with it, so
    /// the caller has to size the array before the call.
    /// </summary>
    internal static void ExtractVectorImageBytes(IntPtr mapper, byte[] imageBytes)
    {
        if (Settings.LoadError == null)
        {
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                getVectorImageBytes(mapper, imageBytes, out delegateError, out delegateErrorMessage);
                NativeErrorHandler.Check(delegateError, delegateErrorMessage);
            }
            finally
            {
            }
            return;
        }

        throw Settings.LoadError;
    }

    /// <summary>
    /// The length is passed separately from the array, so only the first length bytes need to hold
    /// data. For example, a 4096-byte buffer with length 1200 validates 1200 bytes.
    /// </summary>
    internal static void ValidateVectorImageData(byte[] imageBytes, int length)
    {
        if (Settings.LoadError == null)
        {
            try
            {
                GBError delegateError;
                IntPtr delegateErrorMessage;
                validateVectorImageData(imageBytes, length, out delegateError, out delegateErrorMessage);
                NativeErrorHandler.Check(delegateError, delegateErrorMessage);
            }
            finally
            {
            }
            return;
        }

        throw Settings.LoadError;
    }

    /// <summary>
    /// Returns a new native handle built from the given one. The copy and the original are separate
    /// IntPtr values that each need their own owner.
    /// </summary>
    internal static IntPtr CopyMapper(IntPtr handle)
    {
        if (Settings.LoadError == null)
        {
            try
            {
                IntPtr intPtr = IntPtr.Zero;
                GBError delegateError;
                IntPtr delegateErrorMessage;
                intPtr = copyMapper(handle, out delegateError, out delegateErrorMessage);
                NativeErrorHandler.Check(delegateError, delegateErrorMessage);
                return intPtr;
            }
            finally
            {
            }
        }

        throw Settings.LoadError;
    }
}
/// <summary>
/// Streams a file from disk into the response. The content type is chosen only from the file
/// extension.
/// </summary>
internal class FileSerializationStrategy : ISerializationStrategy
{
    private readonly string filePath;
    public FileSerializationStrategy(string filePath)
    {
        this.filePath = filePath;
    }

    public void WriteToResponse(HttpResponse response)
    {
        response.WriteFile(filePath);
        // The comparison is exact and case-sensitive. "styles.json" gives application/json, while
        // "styles.JSON" or a path with no extension gives text/plain.
        response.ContentType = Path.GetExtension(filePath) ==
                               ".json"
            ? "application/json"
            : "text/plain";
    }
}
/// <summary>
/// Writes an in-memory JSONObject as the response body, which is always labeled application/json.
/// </summary>
internal class JsonSerializationStrategy : ISerializationStrategy
{
    private readonly JSONObject json;

    public JsonSerializationStrategy(JSONObject json)
    {
        this.json = json;
    }

    public void WriteToResponse(HttpResponse response)
    {
        // The object is converted to text on every call, so changes made to it after construction
        // show up in later responses.
        response.Write(json.ToString(2));
        response.ContentType = "application/json";
    }
}
/// <summary>
/// Base for vector definitions whose style data comes from a JSON file.
/// </summary>
internal abstract class JsonVectorDefinitionBase : VectorDefinition
{
    protected const string FormatName = "json";

    [Unobfuscated]
    public JSONObject Json;

    /// <summary>
    /// Leaves Json null and does not set SerializationStrategy, so whoever uses this constructor
    /// must set both.
    /// </summary>
    protected JsonVectorDefinitionBase()
    {
    }

    protected JsonVectorDefinitionBase(string name, string jsonPath)
    {
        Name = name;
        // The whole file is read and parsed at once, so a missing file or invalid JSON makes the
        // constructor throw.
        Json = new JSONObject(File.ReadAllText(jsonPath));
        // The strategy keeps a reference to this same object. Edits to it are served, but later
        // assigning a new object to Json does not change what the strategy writes.
        SerializationStrategy = new JsonSerializationStrategy(Json);
    }

    /// <summary>
    /// Returns the same fixed tag whatever Name or Json hold.
    /// </summary>
    public override string JSONName
    {
        get
        {
            return "__JsonVectorDefinition";
        }
    }
}
}
