/*
 * Exposes the geobase native library's repository, B-tree, file, routing and intersection entry
 * points to the rest of the program as internal static methods. Each static field holds a delegate
 * for one native export. Each managed method first checks Settings.LoadError and throws it if it
 * is set. Otherwise it invokes its delegate with the caller's arguments plus two out parameters
 * for an error code and an error-message pointer, and always hands those two values to
 * NativeErrorHandler.Check before returning. String arguments become pinned, NUL-terminated UTF-8
 * buffers that live only for the duration of the call. The static constructor runs
 * NativeMethods.EnsureLoaded once, before any member of the class is touched.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;

namespace App.Geocoding
{
  /// <summary>Internal pinvoke wrapper</summary>
  /// <exclude />
  [GeneratedNative]
  internal class GeoBaseNative2
  {
    /// <summary>
    /// The runtime runs a static constructor once, before the first access to any static field or
    /// method of the class. So EnsureLoaded always precedes every wrapper call and every read of a
    /// delegate field.
    /// </summary>
    static GeoBaseNative2()
    {
      // This runs whether or not Settings.LoadError is set. The wrappers consult LoadError
      // separately on each call, not here.
      NativeMethods.EnsureLoaded();
    }

    #region Native Routines

    /// <summary>
    /// None of the delegate fields in this region is assigned anywhere in this class. Each carries
    /// its export name, the library name "geobase" and the Cdecl calling convention in its
    /// NativeImport attribute. The same-named managed method below is its only caller in this
    /// class.
    /// </summary>
    [NativeImport("geobase", EntryPoint = "_interop_ReposGetRepositoryDesktop", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.OpenDesktopRepositoryDelegate nativeOpenDesktopRepository;

    [NativeImport("geobase", EntryPoint = "_interop_ReposGetId", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetRepositoryIdDelegate nativeGetRepositoryId;

    [NativeImport("geobase", EntryPoint = "_interop_ReposGetNumRouteFlags", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetRouteFlagCountDelegate nativeGetRouteFlagCount;

    [NativeImport("geobase", EntryPoint = "_interop_ReposGetFullFlags", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetFullFlagsDelegate nativeGetFullFlags;

    [NativeImport("geobase", EntryPoint = "_interop_ReposGetCountryById", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetCountryByIdDelegate nativeGetCountryById;

    [NativeImport("geobase", EntryPoint = "_interop_ReposFindRepository", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.FindRepositoryDelegate nativeFindRepository;

    [NativeImport("geobase", EntryPoint = "_interop_ReposGetFilename", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetRepositoryFilenameDelegate nativeGetRepositoryFilename;

    /// <summary>
    /// From here the entry points take the "IRepos" prefix while their delegates still declare an
    /// IRepository* argument. The prefix is part of the export name string and must match the
    /// library exactly.
    /// </summary>
    [NativeImport("geobase", EntryPoint = "_interop_IReposGetDatasetHashCode", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetDatasetHashCodeDelegate nativeGetDatasetHashCode;

    [NativeImport("geobase", EntryPoint = "_interop_IReposSetThreadCurrent", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.SetThreadCurrentRepositoryDelegate nativeSetThreadCurrentRepository;

    [NativeImport("geobase", EntryPoint = "_interop_IReposGetThreadCurrent", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetThreadCurrentRepositoryDelegate nativeGetThreadCurrentRepository;

    [NativeImport("geobase", EntryPoint = "_interop_IReposGetThreadCurrentOrNull", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetThreadCurrentRepositoryOrNullDelegate nativeGetThreadCurrentRepositoryOrNull;

    [NativeImport("geobase", EntryPoint = "_interop_IReposIsMulti", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.IsMultiRepositoryDelegate nativeIsMultiRepository;

    /// <summary>
    /// The count and indexed-get exports form a pair for walking the child repositories.
    /// GetRepositoryAt's index is meant to lie between 0 and GetRepositoryCount minus 1, but
    /// nothing in this class enforces that range.
    /// </summary>
    [NativeImport("geobase", EntryPoint = "_interop_MReposGetRepositoryCount", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetRepositoryCountDelegate nativeGetRepositoryCount;

    [NativeImport("geobase", EntryPoint = "_interop_MReposGetRepository", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetRepositoryAtDelegate nativeGetRepositoryAt;

    [NativeImport("geobase", EntryPoint = "_interop_ReposHasFile", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.HasFileDelegate nativeHasFile;

    [NativeImport("geobase", EntryPoint = "_interop_MReposConstruct", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.ConstructRepositoryDelegate nativeConstructRepository;

    [NativeImport("geobase", EntryPoint = "_interop_MReposAddRepository", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.AddRepositoryDelegate nativeAddRepository;

    [NativeImport("geobase", EntryPoint = "_interop_MReposRemoveRepository", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.RemoveRepositoryDelegate nativeRemoveRepository;

    /// <summary>
    /// AddRef, GetRef and Release are three separate exports for the same repository handle. The
    /// managed wrappers do not pair them up, so balancing AddRepositoryReference against
    /// ReleaseRepository is left to callers.
    /// </summary>
    [NativeImport("geobase", EntryPoint = "_interop_IReposAddRef", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.AddRepositoryReferenceDelegate nativeAddRepositoryReference;

    [NativeImport("geobase", EntryPoint = "_interop_IReposGetRef", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetRepositoryReferenceCountDelegate nativeGetRepositoryReferenceCount;

    [NativeImport("geobase", EntryPoint = "_interop_IReposRelease", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.ReleaseRepositoryDelegate nativeReleaseRepository;

    [NativeImport("geobase", EntryPoint = "_interop_MReposLoadFolder", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.LoadFolderDelegate nativeLoadFolder;

    [NativeImport("geobase", EntryPoint = "_interop_IReposQueryBTree", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.QueryBTreeDelegate nativeQueryBTree;

    [NativeImport("geobase", EntryPoint = "_interop_IReposBTreeGetAllKeysAndPagesUlongKey", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetAllBTreeKeysAndPagesDelegate nativeGetAllBTreeKeysAndPages;

    [NativeImport("geobase", EntryPoint = "_interop_IReposSetDefault", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.SetDefaultRepositoryDelegate nativeSetDefaultRepository;

    [NativeImport("geobase", EntryPoint = "_interop_IReposGetDefault", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetDefaultRepositoryDelegate nativeGetDefaultRepository;

    /// <summary>
    /// Open, query and close disk B-tree exports take a file path rather than a repository handle.
    /// The query and close delegates declare their handle as BTree*.
    /// </summary>
    [NativeImport("geobase", EntryPoint = "_interop_OpenDiskBTree", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.OpenDiskBTreeDelegate nativeOpenDiskBTree;

    [NativeImport("geobase", EntryPoint = "_interop_QueryDiskBTree", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.QueryDiskBTreeDelegate nativeQueryDiskBTree;

    [NativeImport("geobase", EntryPoint = "_interop_CloseDiskBTree", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.CloseDiskBTreeDelegate nativeCloseDiskBTree;

    [NativeImport("geobase", EntryPoint = "_interop_ReposGetFileReader", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.GetFileReaderDelegate nativeGetFileReader;

    [NativeImport("geobase", EntryPoint = "_interop_ReposFreeFileReader", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.FreeFileReaderDelegate nativeFreeFileReader;

    [NativeImport("geobase", EntryPoint = "_interop_ReposFileExists", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.FileExistsDelegate nativeFileExists;

    [NativeImport("geobase", EntryPoint = "_interop_ReposRegisterRoutingProfile", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.RegisterRoutingProfileDelegate nativeRegisterRoutingProfile;

    [NativeImport("geobase", EntryPoint = "_interop_UserRepository_Create", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.CreateUserRepositoryDelegate nativeCreateUserRepository;

    [NativeImport("geobase", EntryPoint = "_interop_UserRepository_SetRectangleQuery", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.SetUserRectangleQueryDelegate nativeSetUserRectangleQuery;

    [NativeImport("geobase", EntryPoint = "_interop_UserRepository_SetNearestQuery", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.SetUserNearestQueryDelegate nativeSetUserNearestQuery;

    [NativeImport("geobase", EntryPoint = "_interop_Repository_RegisterFixedBoxNetworkBuilder", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.RegisterFixedBoxNetworkBuilderDelegate nativeRegisterFixedBoxNetworkBuilder;

    [NativeImport("geobase", EntryPoint = "_interop_Repository_SetHasBoundingBoxes", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.SetHasBoundingBoxesDelegate nativeSetHasBoundingBoxes;

    [NativeImport("geobase", EntryPoint = "_interop_Repository_InitRoutingManifest", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.InitRoutingManifestDelegate nativeInitRoutingManifest;

    [NativeImport("geobase", EntryPoint = "_interop_FillLinkLocFromId", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.FillLinkLocationFromIdDelegate nativeFillLinkLocationFromId;

    /// <summary>
    /// QueryIntersections and FreeIntersections both take a pointer their delegates declare as
    /// uint64**. This lets a buffer filled through one be handed to the other.
    /// </summary>
    [NativeImport("geobase", EntryPoint = "_interop_QueryIntersections", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.QueryIntersectionsDelegate nativeQueryIntersections;

    [NativeImport("geobase", EntryPoint = "_interop_FreeIntersections", CallingConvention = CallingConvention.Cdecl)]
    private static GeoBaseNative2.FreeIntersectionsDelegate nativeFreeIntersections;

    #endregion

    #region Managed Routines

    /// <summary>
    /// Internal interop method signature for ReposGetRepositoryDesktop. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static IntPtr OpenDesktopRepository(string[] filenames, int filenameCount, uint retryCount, uint retryInterval)
    {
      // Settings.LoadError is read on every call, not cached. While it is non-null the native
      // delegate is never invoked, and every wrapper in this class throws that same stored
      // exception object.
      if (Settings.LoadError == null)
      {
        try
        {
          // The default IntPtr.Zero is overwritten by the native call. It is returned only if
          // Check returns normally.
          IntPtr result = default(IntPtr);
          // The array and its count go to the native side as separate arguments; nothing here
          // checks that filenameCount equals filenames.Length. retryCount and retryInterval are
          // forwarded as unsigned values without any range check.
          result = nativeOpenDesktopRepository(filenames, filenameCount, retryCount, retryInterval, out GBError error, out IntPtr errorMessage);
          // Check sees the error code and message pointer before the handle leaves this method. If
          // Check throws, the caller never receives a handle from the failed call.
          NativeErrorHandler.Check(error, errorMessage);
          return result;
        }
        finally
        {
        }
      }
      else
      {
        // The exception is thrown as stored, so callers see the load failure itself rather than a
        // wrapping exception.
        throw Settings.LoadError;
      }
    }

    /// <summary>
    /// Internal interop method signature for ReposGetId. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static uint GetRepositoryId(IntPtr repository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          uint result = 0U;
          // The repository handle is passed as given. IntPtr.Zero or a handle that has already
          // been released is not filtered here and reaches native code directly.
          result = nativeGetRepositoryId(repository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for ReposGetNumRouteFlags. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static int GetRouteFlagCount(IntPtr repository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          int result = 0;
          // The count comes back as the raw int from native code; a negative value would not be
          // rejected here.
          result = nativeGetRouteFlagCount(repository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for ReposGetFullFlags. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static IntPtr GetFullFlags(IntPtr repository, int flag)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // flag is forwarded unchanged and is not range-checked here. Invalid values are left to
          // the native side and to Check.
          result = nativeGetFullFlags(repository, flag, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for ReposGetCountryById. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static int GetCountryById(IntPtr repository, int countryId)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          int result = 0;
          // countryId is passed through as an int, and the int result is returned without
          // interpretation.
          result = nativeGetCountryById(repository, countryId, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for ReposFindRepository. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static IntPtr FindRepository(int id)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // Unlike most wrappers, this lookup takes no repository handle, only the integer id.
          result = nativeFindRepository(id, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for ReposGetFilename. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static IntPtr GetRepositoryFilename(IntPtr repository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // The returned IntPtr is handed back raw. This method neither reads it as a string nor
          // frees it, so converting it and any release are up to the caller.
          result = nativeGetRepositoryFilename(repository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for IReposGetDatasetHashCode. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static int GetDatasetHashCode(IntPtr repository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          int result = 0;
          // The hash code is the native int as returned, with no further mixing on the managed
          // side.
          result = nativeGetDatasetHashCode(repository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for IReposSetThreadCurrent. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void SetThreadCurrentRepository(IntPtr repository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // The only outcome of this void call is its side effect on the native side, so Check's
          // handling of the error pair is the only feedback the caller gets.
          nativeSetThreadCurrentRepository(repository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for IReposGetThreadCurrent. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static IntPtr GetThreadCurrentRepository()
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // This wrapper and GetThreadCurrentRepositoryOrNull call two distinct exports. How each
          // behaves when no repository is current is decided by native code and reported through
          // the error pair.
          result = nativeGetThreadCurrentRepository(out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for IReposGetThreadCurrentOrNull. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static IntPtr GetThreadCurrentRepositoryOrNull()
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // The wrapper does not test the handle it returns. A caller using the OrNull variant
          // must compare the result with IntPtr.Zero itself.
          result = nativeGetThreadCurrentRepositoryOrNull(out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for IReposIsMulti. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static int IsMultiRepository(IntPtr repository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          int result = 0;
          // The result stays the native int; no conversion to bool happens here, so callers decide
          // how to treat nonzero values.
          result = nativeIsMultiRepository(repository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for MReposGetRepositoryCount. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static int GetRepositoryCount(IntPtr repository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          int result = 0;
          // The count is returned for the handle passed in. It is meaningful for indexing only if
          // the same handle is then given to GetRepositoryAt.
          result = nativeGetRepositoryCount(repository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for MReposGetRepository. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static IntPtr GetRepositoryAt(IntPtr repository, int index)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // index is forwarded unchecked. Values at or above GetRepositoryCount, or negative ones,
          // reach native code as they are.
          result = nativeGetRepositoryAt(repository, index, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for ReposHasFile. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static unsafe int HasFile(IntPtr repository, string filename)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          int result = 0;
          // Appending "\0" before encoding gives the native side a NUL-terminated UTF-8 string:
          // "roads.dat" becomes 10 bytes, the last one zero. Concatenating with null yields "\0",
          // so a null filename arrives as an empty string rather than a null pointer. fixed pins
          // the array so the garbage collector cannot move it mid-call.
          fixed (byte* _filename = Encoding.UTF8.GetBytes(filename + "\0"))
          {
            // The pointer is valid only inside the fixed block. Native code must not keep it after
            // it returns, because the array is unpinned right afterwards.
            result = nativeHasFile(repository, _filename, out GBError error, out IntPtr errorMessage);
            // Check runs while the buffer is still pinned, although it only uses the error code
            // and message pointer.
            NativeErrorHandler.Check(error, errorMessage);
          }
          // result is read after the fixed block ends, which is fine because it is a plain int
          // copied out during the call.
          return result;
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
    /// Internal interop method signature for MReposConstruct. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static IntPtr ConstructRepository()
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // Construction takes no arguments. The new handle is what AddRepository and
          // RemoveRepository receive as their first argument.
          result = nativeConstructRepository(out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for MReposAddRepository. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void AddRepository(IntPtr repository, IntPtr subRepository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // Argument order matters: the first handle is the container and the second is the child,
          // matching the repos and sub names in the delegate declaration.
          nativeAddRepository(repository, subRepository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for MReposRemoveRepository. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void RemoveRepository(IntPtr repository, IntPtr subRepository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // This uses the same container-then-child order as AddRepository. Swapping them would
          // pass the child as the container.
          nativeRemoveRepository(repository, subRepository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for IReposAddRef. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void AddRepositoryReference(IntPtr repository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // Incrementing the reference count returns nothing. Callers that need the new count must
          // call GetRepositoryReferenceCount separately.
          nativeAddRepositoryReference(repository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for IReposGetRef. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static int GetRepositoryReferenceCount(IntPtr repository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          int result = 0;
          // The count is read at the moment of the call; another thread calling AddRef or Release
          // can change it right after.
          result = nativeGetRepositoryReferenceCount(repository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for IReposRelease. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void ReleaseRepository(IntPtr repository)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // After this call the handle may no longer be valid on the native side, yet this method
          // leaves the caller's IntPtr unchanged.
          nativeReleaseRepository(repository, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for MReposLoadFolder. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static unsafe IntPtr LoadFolder(string path)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // The path is converted the same way as file names. Non-ASCII characters take more bytes
          // than characters: "é" encodes to two bytes, so "é" plus the terminator makes three
          // bytes.
          fixed (byte* _path = Encoding.UTF8.GetBytes(path + "\0"))
          {
            // Loading takes only the folder path, with no existing repository handle. The new
            // handle is returned after Check.
            result = nativeLoadFolder(_path, out GBError error, out IntPtr errorMessage);
            NativeErrorHandler.Check(error, errorMessage);
          }
          return result;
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
    /// Internal interop method signature for IReposQueryBTree. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static unsafe void QueryBTree(IntPtr native, string filename, ulong key, Zennetia.GeoBase.Repositories.LocalRepository.BTreeResultCallback handler)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // The buffer is pinned for the whole query, which covers any callbacks native code makes
          // to handler before returning.
          fixed (byte* _filename = Encoding.UTF8.GetBytes(filename + "\0"))
          {
            // handler is passed through to native code. If native code keeps that callback after
            // this call returns, the caller must keep a reference to handler, since this method
            // holds none beyond the call.
            nativeQueryBTree(native, _filename, key, handler, out GBError error, out IntPtr errorMessage);
            NativeErrorHandler.Check(error, errorMessage);
          }
          return;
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
    /// Internal interop method signature for IReposBTreeGetAllKeysAndPagesUlongKey. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static unsafe void GetAllBTreeKeysAndPages(IntPtr native, string filename, IntPtr data, out int length)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // The file name is pinned just as in QueryBTree. data is a caller-supplied pointer that
          // native code fills, declared as BTreeUlongKeyValue*.
          fixed (byte* _filename = Encoding.UTF8.GetBytes(filename + "\0"))
          {
            // The out length is assigned by the native call itself, which satisfies C#'s rule that
            // out parameters are set before returning. If Check then throws, the caller never
            // reads it.
            nativeGetAllBTreeKeysAndPages(native, _filename, data, out length, out GBError error, out IntPtr errorMessage);
            NativeErrorHandler.Check(error, errorMessage);
          }
          return;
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
    /// Internal interop method signature for IReposSetDefault. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void SetDefaultRepository(IntPtr native)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // This takes only the handle and stores it on the native side; no managed field here
          // records which repository is the default.
          nativeSetDefaultRepository(native, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for IReposGetDefault. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static IntPtr GetDefaultRepository()
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // The default is fetched fresh from native code on every call, with no managed caching.
          result = nativeGetDefaultRepository(out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for OpenDiskBTree. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static unsafe IntPtr OpenDiskBTree(string file)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // A disk B-tree is opened from a file path alone, with no repository. The path gets the
          // same NUL-terminated UTF-8 pinning as elsewhere.
          fixed (byte* _file = Encoding.UTF8.GetBytes(file + "\0"))
          {
            // The returned handle is what QueryDiskBTree and CloseDiskBTree take as their native
            // argument.
            result = nativeOpenDiskBTree(_file, out GBError error, out IntPtr errorMessage);
            NativeErrorHandler.Check(error, errorMessage);
          }
          return result;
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
    /// Internal interop method signature for QueryDiskBTree. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void QueryDiskBTree(IntPtr native, ulong key, Zennetia.GeoBase.Repositories.LocalRepository.BTreeResultCallback handler)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // No string is involved here, so nothing is pinned. key and handler are forwarded just
          // as in QueryBTree, with the same callback lifetime rule.
          nativeQueryDiskBTree(native, key, handler, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for CloseDiskBTree. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void CloseDiskBTree(IntPtr native)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // Once closed, the handle should not be passed to QueryDiskBTree again. This wrapper
          // does not clear or track it.
          nativeCloseDiskBTree(native, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for ReposGetFileReader. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static unsafe IntPtr GetFileReader(IntPtr repository, string filename)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // The file name is pinned only during the call. The reader handle returned is
          // independent of that buffer.
          fixed (byte* _filename = Encoding.UTF8.GetBytes(filename + "\0"))
          {
            // The reader handle comes back raw. FreeFileReader takes it along with the same
            // repository handle.
            result = nativeGetFileReader(repository, _filename, out GBError error, out IntPtr errorMessage);
            NativeErrorHandler.Check(error, errorMessage);
          }
          return result;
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
    /// Internal interop method signature for ReposFreeFileReader. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void FreeFileReader(IntPtr repository, IntPtr file)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // Both the repository and the file handle are passed. The delegate declares the second
          // one as GBFS_FILE rather than a pointer type.
          nativeFreeFileReader(repository, file, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for ReposFileExists. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static unsafe int FileExists(IntPtr repository, string filename)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          int result = 0;
          // This has the same conversion and call shape as HasFile but reaches a different export,
          // ReposFileExists.
          fixed (byte* _filename = Encoding.UTF8.GetBytes(filename + "\0"))
          {
            // The raw int result is kept and returned after the fixed block ends, without any
            // conversion to bool.
            result = nativeFileExists(repository, _filename, out GBError error, out IntPtr errorMessage);
            NativeErrorHandler.Check(error, errorMessage);
          }
          return result;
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
    /// Internal interop method signature for ReposRegisterRoutingProfile. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void RegisterRoutingProfile(IntPtr repository, IntPtr profile, int country)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // The delegate declares the repository as Repository* instead of IRepository*. country
          // is a plain int here, unlike InitRoutingManifest, which takes a Country value.
          nativeRegisterRoutingProfile(repository, profile, country, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for UserRepository_Create. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static IntPtr CreateUserRepository()
    {
      if (Settings.LoadError == null)
      {
        try
        {
          IntPtr result = default(IntPtr);
          // The handle created here is the one SetUserRectangleQuery and SetUserNearestQuery
          // expect; their delegates declare it as UserRepository*.
          result = nativeCreateUserRepository(out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for UserRepository_SetRectangleQuery. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void SetUserRectangleQuery(IntPtr repository, RectangleQueryHandler handler)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // The handler is handed to native code under a setter-style export. If native code keeps
          // the function pointer, the caller must hold a reference to handler for as long as it
          // may be called.
          nativeSetUserRectangleQuery(repository, handler, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for UserRepository_SetNearestQuery. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void SetUserNearestQuery(IntPtr repository, NearestQueryHandler handler)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // This uses the same callback registration pattern as SetUserRectangleQuery, with the
          // same need to keep handler referenced while native code may call it.
          nativeSetUserNearestQuery(repository, handler, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for Repository_RegisterFixedBoxNetworkBuilder. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static unsafe void RegisterFixedBoxNetworkBuilder(IntPtr repository, string index, int radius, int routeClass, bool isNlc)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // index is converted to a pinned NUL-terminated UTF-8 string like the file names. A null
          // index arrives as an empty string.
          fixed (byte* _index = Encoding.UTF8.GetBytes(index + "\0"))
          {
            // radius, routeClass and isNlc are forwarded without validation. The bool crosses with
            // whatever marshaling the delegate declaration gives it.
            nativeRegisterFixedBoxNetworkBuilder(repository, _index, radius, routeClass, isNlc, out GBError error, out IntPtr errorMessage);
            NativeErrorHandler.Check(error, errorMessage);
          }
          return;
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
    /// Internal interop method signature for Repository_SetHasBoundingBoxes. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void SetHasBoundingBoxes(IntPtr repository, bool hasBoundingBoxes)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // The bool is forwarded as is. The delegate declaration gives it no explicit marshaling
          // attribute.
          nativeSetHasBoundingBoxes(repository, hasBoundingBoxes, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for Repository_InitRoutingManifest. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static unsafe void InitRoutingManifest(IntPtr repository, Zennetia.GeoBase.Country country, Zennetia.GeoBase.RepositoryRoutingManifest* manifest, bool loadedBefore)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // Casting the typed manifest pointer to void* changes nothing at run time. The struct
          // must stay at a fixed address, for example on the stack, pinned or in native memory,
          // because native code receives its raw address.
          void* native = (void*)manifest;
          // country is passed by value as a Zennetia.GeoBase.Country, and loadedBefore is
          // forwarded unchanged.
          nativeInitRoutingManifest(repository, country, native, loadedBefore, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for FillLinkLocFromId. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static int FillLinkLocationFromId(uint linkId, out double lat, out double lon)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          int result = 0;
          // No repository handle is passed. lat and lon are written by the native call before
          // Check runs, so if Check throws the caller never sees those values.
          result = nativeFillLinkLocationFromId(linkId, out lat, out lon, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return result;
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
    /// Internal interop method signature for QueryIntersections. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void QueryIntersections(double lat1, double lon1, double lat2, double lon2, IntPtr allocatedIntersections, IntPtr quantity)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // The two corner coordinates are forwarded as doubles. allocatedIntersections and
          // quantity are caller-owned pointers, declared uint64** and uint64*, through which
          // native code writes back its results.
          nativeQueryIntersections(lat1, lon1, lat2, lon2, allocatedIntersections, quantity, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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
    /// Internal interop method signature for FreeIntersections. Not intended to be used directly.
    /// </summary>
    /// <exclude />
    internal static void FreeIntersections(IntPtr allocatedIntersections)
    {
      if (Settings.LoadError == null)
      {
        try
        {
          // The same uint64** pointer given to QueryIntersections is passed back here, so the
          // caller must keep it until this call.
          nativeFreeIntersections(allocatedIntersections, out GBError error, out IntPtr errorMessage);
          NativeErrorHandler.Check(error, errorMessage);
          return;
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

    #endregion


    #region Delegate Declarations

    /// <summary>
    /// Every delegate ends with out GBError and out IntPtr; these are the pair the wrappers forward
    /// to NativeErrorHandler.Check. NativeType attributes give the C type name as a string for the
    /// IntPtr they annotate.
    /// </summary>
    private delegate void SetUserNearestQueryDelegate([NativeType("UserRepository*")] IntPtr repos, [Marshaling(UnmanagedType.FunctionPtr)] NearestQueryHandler del, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate int GetDatasetHashCodeDelegate([NativeType("IRepository*")] IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate void AddRepositoryReferenceDelegate([NativeType("IRepository*")] IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate void CloseDiskBTreeDelegate([NativeType("BTree*")] IntPtr native, out GBError delegateError, out IntPtr delegateErrorMessage);

    /// <summary>
    /// The file name arrives as a raw byte* because the wrapper has already pinned a NUL-terminated
    /// UTF-8 buffer.
    /// </summary>
    private unsafe delegate int FileExistsDelegate([NativeType("IRepository*")] IntPtr repos, byte* _filename, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate void ReleaseRepositoryDelegate([NativeType("IRepository*")] IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);

    /// <summary>
    /// The key/value buffer is caller-provided, declared BTreeUlongKeyValue*, and len is an out int
    /// filled by native code.
    /// </summary>
    private unsafe delegate void GetAllBTreeKeysAndPagesDelegate([NativeType("IRepository*")] IntPtr native, byte* _filename, [NativeType("BTreeUlongKeyValue*")] IntPtr data, out int len, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate IntPtr CreateUserRepositoryDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

    private unsafe delegate IntPtr OpenDiskBTreeDelegate(byte* _file, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate void RemoveRepositoryDelegate([NativeType("IRepository*")] IntPtr repos, [NativeType("IRepository*")] IntPtr sub, out GBError delegateError, out IntPtr delegateErrorMessage);

    private unsafe delegate IntPtr GetFileReaderDelegate([NativeType("IRepository*")] IntPtr repos, byte* _filename, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate void SetDefaultRepositoryDelegate([NativeType("IRepository*")] IntPtr native, out GBError delegateError, out IntPtr delegateErrorMessage);

    /// <summary>
    /// Unlike the other string arguments, the file names are declared as a managed string[] with an
    /// LPArray/LPStr attribute and a const char ** native type, so the wrapper does no manual UTF-8
    /// conversion for them.
    /// </summary>
    private delegate System.IntPtr OpenDesktopRepositoryDelegate([Marshaling(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] [NativeType("const char **")] string[] filenames, int nbFilenames, uint nbRetry, uint retryInterval, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate int GetCountryByIdDelegate([NativeType("IRepository*")] IntPtr repos, int countryId, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate void SetThreadCurrentRepositoryDelegate([NativeType("IRepository*")] IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);

    /// <summary>
    /// The bool isNlc has no explicit marshaling attribute. The default marshaling for bool in such
    /// signatures is a four-byte Win32 BOOL, and native code must expect that width.
    /// </summary>
    private unsafe delegate void RegisterFixedBoxNetworkBuilderDelegate([NativeType("Repository*")] IntPtr repos, byte* _index, int radius, int routeClass, bool isNlc, out GBError delegateError, out IntPtr delegateErrorMessage);

    private unsafe delegate int HasFileDelegate([NativeType("IRepository*")] IntPtr repos, byte* _filename, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate void FreeIntersectionsDelegate([NativeType("uint64**")] IntPtr allocatedIntersections, out GBError delegateError, out IntPtr delegateErrorMessage);

    /// <summary>
    /// The coordinates are plain doubles. The last two IntPtr arguments are declared uint64** and
    /// uint64*, marking them as output slots the caller provides.
    /// </summary>
    private delegate void QueryIntersectionsDelegate(double lat1, double lon1, double lat2, double lon2, [NativeType("uint64**")] IntPtr allocatedIntersections, [NativeType("uint64*")] IntPtr qty, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate uint GetRepositoryIdDelegate([NativeType("IRepository*")] IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate System.IntPtr ConstructRepositoryDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate System.IntPtr GetRepositoryAtDelegate([NativeType("IRepository*")] IntPtr repos, int num, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate void RegisterRoutingProfileDelegate([NativeType("Repository*")] IntPtr repo, [NativeType("RoutingProfile*")] IntPtr profile, int country, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate int IsMultiRepositoryDelegate([NativeType("IRepository*")] IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate void AddRepositoryDelegate([NativeType("IRepository*")] IntPtr repos, [NativeType("IRepository*")] IntPtr sub, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate System.IntPtr GetDefaultRepositoryDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate System.IntPtr GetThreadCurrentRepositoryOrNullDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate System.IntPtr GetRepositoryFilenameDelegate([NativeType("IRepository*")] IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate System.IntPtr GetThreadCurrentRepositoryDelegate(out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate int GetRepositoryReferenceCountDelegate([NativeType("IRepository*")] IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate System.IntPtr GetFullFlagsDelegate([NativeType("IRepository*")] IntPtr repos, int flag, out GBError delegateError, out IntPtr delegateErrorMessage);

    /// <summary>
    /// The manifest arrives as void*, and country is passed as the managed Country value.
    /// </summary>
    private unsafe delegate void InitRoutingManifestDelegate([NativeType("Repository*")] IntPtr repository, Zennetia.GeoBase.Country country, void* _manifest, bool loadedBefore, out GBError delegateError, out IntPtr delegateErrorMessage);

    private unsafe delegate System.IntPtr LoadFolderDelegate(byte* _path, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate int GetRepositoryCountDelegate([NativeType("IRepository*")] IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);

    /// <summary>
    /// key is declared uint64, matching ulong's 64 bits. The callback type is shared with
    /// QueryDiskBTreeDelegate.
    /// </summary>
    private unsafe delegate void QueryBTreeDelegate([NativeType("IRepository*")] IntPtr native, byte* _filename, [NativeType("uint64")] ulong key, Zennetia.GeoBase.Repositories.LocalRepository.BTreeResultCallback handler, out GBError delegateError, out IntPtr delegateErrorMessage);

    /// <summary>
    /// The link id is declared uint32. The two coordinates come back through out doubles rather
    /// than a struct.
    /// </summary>
    private delegate int FillLinkLocationFromIdDelegate([NativeType("uint32")] uint linkId, out double lat, out double lon, out GBError delegateError, out IntPtr delegateErrorMessage);

    /// <summary>
    /// The handler is tagged with UnmanagedType.FunctionPtr, so it crosses to native code as a
    /// callable pointer rather than an object.
    /// </summary>
    private delegate void SetUserRectangleQueryDelegate([NativeType("UserRepository*")] IntPtr repos, [Marshaling(UnmanagedType.FunctionPtr)] RectangleQueryHandler del, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate System.IntPtr FindRepositoryDelegate(int id, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate void FreeFileReaderDelegate([NativeType("IRepository*")] IntPtr repos, [NativeType("GBFS_FILE")] IntPtr file, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate int GetRouteFlagCountDelegate([NativeType("IRepository*")] IntPtr repos, out GBError delegateError, out IntPtr delegateErrorMessage);

    private delegate void QueryDiskBTreeDelegate([NativeType("BTree*")] IntPtr native, [NativeType("uint64")] ulong key, Zennetia.GeoBase.Repositories.LocalRepository.BTreeResultCallback handler, out GBError delegateError, out IntPtr delegateErrorMessage);

    /// <summary>
    /// As in RegisterFixedBoxNetworkBuilderDelegate, the bool has no explicit marshaling attribute,
    /// so its default four-byte width applies.
    /// </summary>
    private delegate void SetHasBoundingBoxesDelegate([NativeType("Repository*")] IntPtr repos, bool hasBoundingBoxes, out GBError delegateError, out IntPtr delegateErrorMessage);

    #endregion
  }
}
