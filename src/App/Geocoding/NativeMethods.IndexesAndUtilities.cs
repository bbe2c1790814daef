/*
 * Thin managed wrappers over delegate fields of this class that call into a native library. Every
 * method first checks Settings.LoadError and rethrows it if set. Otherwise it invokes exactly one
 * delegate with the caller's arguments plus two out values, an error code and an error-info
 * pointer, and hands both to NativeErrorChecker.CheckError. String arguments are turned into
 * NUL-terminated UTF-8 byte arrays and pinned with fixed only for the length of the call. Handles
 * come back as raw IntPtr values that other methods here accept again as arguments; nothing in
 * this class tracks their lifetime or the order of calls.
 */
namespace App.Geocoding {
    internal partial class NativeMethods {
        /// <summary>
        /// Hands callback to the native side through initLogFunction. The delegate is marshaled to
        /// a native function pointer and nothing here keeps a reference to it. If the native side
        /// stores that pointer for later log calls, the caller has to keep callback reachable for
        /// as long as logging can fire.
        /// </summary>
        internal static void SetDebugLogCallback(Zennetia.GeoBase.DebugLog.DebugLogCallback callback) {
            // Settings.LoadError holds the exception recorded when loading the native library
            // failed. While it is non-null, no delegate is called and that same stored exception
            // object is thrown again, so every wrapper in this class fails with one shared
            // instance.
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                initLogFunction.Invoke(callback, out error, out errorInfo);
                // CheckError runs only after the native call has returned and filled both out
                // values; how a given error code is treated is decided there, not here.
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Registers callback through registerStackExtractor with the same guard and error check as
        /// SetDebugLogCallback; the same reachability rule for the marshaled delegate applies.
        /// </summary>
        internal static void SetExtractStackCallback(Zennetia.GeoBase.GBMarshalHelper.ExtractStackDelegate callback) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                registerStackExtractor.Invoke(callback, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Passes feature to geoBaseQueryAddressRanges and returns the pointer it yields. result is
        /// declared before the guard; since the else branch throws, the compiler sees it assigned
        /// on every path that reaches the return.
        /// </summary>
        internal static System.IntPtr GetFeatureHandle(Zennetia.GeoBase.FeatureInfo feature) {
            System.IntPtr result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                // result is set before CheckError runs, so if CheckError throws, the pointer is
                // dropped with the exception and the caller never receives it.
                result = geoBaseQueryAddressRanges.Invoke(feature, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// Invokes geoBaseQueryAddressRangesCleanup with handle. The IntPtr is passed by value, so
        /// the caller's variable still holds the old address afterwards and nothing here stops it
        /// from being passed again.
        /// </summary>
        internal static void ReleaseNativeObject(System.IntPtr handle) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                geoBaseQueryAddressRangesCleanup.Invoke(handle, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// timeZone goes by ref, so the native side reads the caller's struct and may write back
        /// into it. time is passed through unconverted, and offset is whatever getOffsetSeconds
        /// writes.
        /// </summary>
        internal static void GetTimeZoneOffset(ref Zennetia.GeoBase.TimeZone timeZone, long time, out long offset) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                getOffsetSeconds.Invoke(ref timeZone, time, out offset, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// timeZone is an out struct filled by geoBaseTimeZoneGetTimeZoneDetails from index and
        /// flags. index is not range-checked here, so any value reaches the native call as given.
        /// </summary>
        internal static void CreateTimeZone(int index, int flags, out Zennetia.GeoBase.TimeZone timeZone) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                geoBaseTimeZoneGetTimeZoneDetails.Invoke(index, flags, out timeZone, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Sends a window of points, chosen by start and count, together with width and properties
        /// to makeNativeLineRenderer, and returns its IntPtr. The window is not checked here. For a
        /// 10-element array, start 8 and count 2 covers elements 8 and 9, while a count of 5 is
        /// passed on unchanged.
        /// </summary>
        internal static System.IntPtr CreateArrow(Zennetia.GeoBase.LatLon[] points, int start, int count, float width, ref Zennetia.GeoBase.NativeArrowProperties properties) {
            System.IntPtr result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                // properties goes by ref, so any changes the native side makes to the struct are
                // left in the caller's copy.
                result = makeNativeLineRenderer.Invoke(points, start, count, width, ref properties, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// Passes handle to deleteNativeLineRenderer. No record of handles is kept, so passing the
        /// same value twice reaches the native call twice.
        /// </summary>
        internal static void FreeHandle(System.IntPtr handle) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                deleteNativeLineRenderer.Invoke(handle, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// names is passed by ref to getStreetBasenames, so the native side can fill or update the
        /// caller's Names value in place.
        /// </summary>
        internal static void GetFeatureNames(Zennetia.GeoBase.FeatureInfo feature, ref Zennetia.GeoBase.GBMarshalHelper.Names names) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                getStreetBasenames.Invoke(feature, ref names, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes no arguments and invokes enableFilePageCache inside the usual guard and error
        /// check. No ordering between this, Shutdown and Reset is enforced here.
        /// </summary>
        internal static void Initialize() {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                enableFilePageCache.Invoke(out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Invokes pageCacheRecreateStaticStreetPageCache with no arguments.
        /// </summary>
        internal static void Shutdown() {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                pageCacheRecreateStaticStreetPageCache.Invoke(out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Invokes gbPagerDestroyPagerCache with no arguments.
        /// </summary>
        internal static void Reset() {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                gbPagerDestroyPagerCache.Invoke(out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Calls openBKTree with collection and index and returns the resulting pointer unchanged;
        /// neither argument is validated here.
        /// </summary>
        internal static System.IntPtr GetFeatureAt(System.IntPtr collection, int index) {
            System.IntPtr result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                result = openBKTree.Invoke(collection, index, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// Passes handle and target to queryBKTree; nothing is returned, so any effect shows only
        /// through those native objects.
        /// </summary>
        internal static void LinkHandles(System.IntPtr handle, System.IntPtr target) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                queryBKTree.Invoke(handle, target, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Invokes closeBKTree with handle and returns nothing.
        /// </summary>
        internal static void CloseHandle2(System.IntPtr handle) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                closeBKTree.Invoke(handle, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Returns the pointer produced by getBKResultIterator for handle, unchanged.
        /// </summary>
        internal static System.IntPtr GetHandleTarget(System.IntPtr handle) {
            System.IntPtr result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                result = getBKResultIterator.Invoke(handle, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// Returns the int from bkResultIteratorMoveNext for feature exactly as the native call
        /// produced it, with no interpretation here.
        /// </summary>
        internal static int GetFeatureCount(System.IntPtr feature) {
            int result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                result = bkResultIteratorMoveNext.Invoke(feature, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// data and length are filled by bkResultGetResult. data points at native memory and length
        /// is a uint, so a caller copying it into a managed array has to convert it to int. Values
        /// above int.MaxValue do not fit.
        /// </summary>
        internal static void GetFeatureData(System.IntPtr feature, out System.IntPtr data, out uint length) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                bkResultGetResult.Invoke(feature, out data, out length, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// flags is an unmanaged pointer supplied by the caller and is reinterpreted as void*
        /// without any copy. The memory it points to must stay valid, and stay pinned if it is
        /// managed, for the whole bkResultGetResultItems call.
        /// </summary>
        internal static unsafe void SetFeatureFlags(System.IntPtr feature, uint* flags) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                void* flagsPointer = flags;
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                bkResultGetResultItems.Invoke(feature, flagsPointer, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Invokes freeBKResultIterator with feature and returns nothing.
        /// </summary>
        internal static void ClearFeature(System.IntPtr feature) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                freeBKResultIterator.Invoke(feature, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Takes no input and returns the pointer produced by ddgcSplitChars.
        /// </summary>
        internal static System.IntPtr CreateContext() {
            System.IntPtr result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                result = ddgcSplitChars.Invoke(out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// Passes context and owner to stripAccentsUtf32; no result comes back.
        /// </summary>
        internal static void AttachContext(System.IntPtr context, System.IntPtr owner) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                stripAccentsUtf32.Invoke(context, owner, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Returns the int from getGlobalWaitingThreadsCount unchanged.
        /// </summary>
        internal static int GetLastErrorCode() {
            int result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                result = getGlobalWaitingThreadsCount.Invoke(out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// Converts path to UTF-8 with an appended NUL and pins the bytes only for the call to
        /// setLoggingFolder. C# concatenation treats null as empty, so a null path becomes a single
        /// zero byte instead of raising NullReferenceException. For example, "Köln" encodes to 5
        /// bytes because ö takes two, and the terminator brings it to 6.
        /// </summary>
        internal static unsafe void SetDataPath(string path) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                // The pin lasts only until this block exits, so the address of pathBytes is valid
                // for the native call and no longer.
                fixed (byte* pathBytes = System.Text.Encoding.UTF8.GetBytes(path + "\0")) {
                    Zennetia.GeoBase.Internal.GBError error;
                    System.IntPtr errorInfo;
                    setLoggingFolder.Invoke(pathBytes, out error, out errorInfo);
                    NativeErrorChecker.CheckError(error, errorInfo);
                    return;
                }
            }
            // The return inside fixed means this throw is reached only when LoadError is non-null.
            throw Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Returns the int produced by deleteHBITMAP for handle, unchanged.
        /// </summary>
        internal static int GetSize(System.IntPtr handle) {
            int result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                result = deleteHBITMAP.Invoke(handle, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// Forwards source, destination, start and length to blit. No bounds are checked here, so
        /// the caller is responsible for making both pointers cover start plus length.
        /// </summary>
        internal static void SetRange(System.IntPtr source, System.IntPtr destination, int start, int length) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                blit.Invoke(source, destination, start, length, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// handle goes by ref, so geoBaseCreateIndexDirect can write a new value into the caller's
        /// variable. fileName is encoded and pinned the same way as path in SetDataPath.
        /// </summary>
        internal static unsafe void OpenFile(ref System.IntPtr handle, string fileName) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                fixed (byte* fileNameBytes = System.Text.Encoding.UTF8.GetBytes(fileName + "\0")) {
                    Zennetia.GeoBase.Internal.GBError error;
                    System.IntPtr errorInfo;
                    geoBaseCreateIndexDirect.Invoke(ref handle, fileNameBytes, out error, out errorInfo);
                    NativeErrorChecker.CheckError(error, errorInfo);
                    return;
                }
            }
            throw Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Returns the int from buildStreetsIndex, which takes no input.
        /// </summary>
        internal static int GetVersion() {
            int result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                result = buildStreetsIndex.Invoke(out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// Passes callback to getAllocatorInformation; the delegate is marshaled with no reference
        /// kept here, as with the other callback setters.
        /// </summary>
        internal static void SetAllocInfoCallback(Zennetia.GeoBase.Internal.GetAllocInfoDelegate callback) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                getAllocatorInformation.Invoke(callback, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Passes callback to getTrackedAllocs under the same marshaling and reachability rule as
        /// SetAllocInfoCallback.
        /// </summary>
        internal static void SetTrackedAllocCallback(Zennetia.GeoBase.Internal.GetTrackedAllocDelegate callback) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                getTrackedAllocs.Invoke(callback, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// index is a uint passed unchanged. data is an out struct filled by getLinkExtraData for
        /// that feature and index.
        /// </summary>
        internal static void GetLinkExtraData(Zennetia.GeoBase.FeatureInfo feature, uint index, out Zennetia.GeoBase.LinkExtraData data) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                Zennetia.GeoBase.Internal.GBError error;
                System.IntPtr errorInfo;
                getLinkExtraData.Invoke(feature, index, out data, out error, out errorInfo);
                NativeErrorChecker.CheckError(error, errorInfo);
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
        }

        /// <summary>
        /// Encodes query to NUL-terminated UTF-8 and passes it with indexId and option to
        /// stringBTreeHasTree, returning its int. Unlike SetDataPath, the value is returned after
        /// the fixed block ends, so the pin covers only the native call and CheckError.
        /// </summary>
        internal static unsafe int ExecuteIntQuery(int indexId, string query, int option) {
            int result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                fixed (byte* queryBytes = System.Text.Encoding.UTF8.GetBytes(query + "\0")) {
                    result = stringBTreeHasTree.Invoke(indexId, queryBytes, option, out error, out errorInfo);
                    NativeErrorChecker.CheckError(error, errorInfo);
                }
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// Same shape as ExecuteIntQuery, but it adds flags and returns the uint from
        /// getNextStringBTreeOffset.
        /// </summary>
        internal static unsafe uint ExecuteUIntQuery(int indexId, string query, int option, uint flags) {
            uint result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                fixed (byte* queryBytes = System.Text.Encoding.UTF8.GetBytes(query + "\0")) {
                    result = getNextStringBTreeOffset.Invoke(indexId, queryBytes, option, flags, out error, out errorInfo);
                    NativeErrorChecker.CheckError(error, errorInfo);
                }
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// Nested fixed blocks keep key, prefix and suffix pinned together for the whole
        /// stringBTreePrefixSearch call. A null prefix or suffix arrives as a single zero byte.
        /// meta goes by ref, so whatever the native side writes stays in the caller's
        /// StringBTreeSearchMeta and can be passed on, for example to SearchStringBTreeNext.
        /// </summary>
        internal static unsafe void SearchStringBTree(int indexId, string key, string prefix, string suffix, int option, uint flags, ref Zennetia.GeoBase.Indexes.StringBTreeSearchMeta meta) {
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                fixed (byte* keyBytes = System.Text.Encoding.UTF8.GetBytes(key + "\0")) {
                    fixed (byte* prefixBytes = System.Text.Encoding.UTF8.GetBytes(prefix + "\0")) {
                        fixed (byte* suffixBytes = System.Text.Encoding.UTF8.GetBytes(suffix + "\0")) {
                            Zennetia.GeoBase.Internal.GBError error;
                            System.IntPtr errorInfo;
                            stringBTreePrefixSearch.Invoke(indexId, keyBytes, prefixBytes, suffixBytes, option, flags, ref meta, out error, out errorInfo);
                            NativeErrorChecker.CheckError(error, errorInfo);
                            return;
                        }
                    }
                }
            }
            throw Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Re-encodes key on every call and hands meta by ref, together with a caller-owned buffer
        /// and bufferSize, to stringBTreeRead, returning its int. bufferSize is not compared with
        /// any allocation here, so it has to match what buffer really holds.
        /// </summary>
        internal static unsafe int SearchStringBTreeNext(int indexId, string key, ref Zennetia.GeoBase.Indexes.StringBTreeSearchMeta meta, System.IntPtr buffer, int bufferSize) {
            int result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                fixed (byte* keyBytes = System.Text.Encoding.UTF8.GetBytes(key + "\0")) {
                    result = stringBTreeRead.Invoke(indexId, keyBytes, ref meta, buffer, bufferSize, out error, out errorInfo);
                    NativeErrorChecker.CheckError(error, errorInfo);
                }
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }

        /// <summary>
        /// Encodes value as NUL-terminated UTF-8 and returns the int from
        /// stringBTreeIsFileSupported for indexId and those bytes.
        /// </summary>
        internal static unsafe int ValidateString(int indexId, string value) {
            int result;
            Zennetia.GeoBase.Internal.GBError error;
            System.IntPtr errorInfo;
            if (Zennetia.GeoBase.Settings.LoadError == null) {
                fixed (byte* valueBytes = System.Text.Encoding.UTF8.GetBytes(value + "\0")) {
                    result = stringBTreeIsFileSupported.Invoke(indexId, valueBytes, out error, out errorInfo);
                    NativeErrorChecker.CheckError(error, errorInfo);
                }
            } else {
                throw Zennetia.GeoBase.Settings.LoadError;
            }
            return result;
        }
    }
}
