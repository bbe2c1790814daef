/*
 * Wraps five native geobase entry points: opening a database file read-write or read-only, getting
 * a handle from an open transaction handle, and registering rectangle and nearest-query callbacks
 * on a repository. Each private delegate field carries a NativeImport attribute naming its entry
 * point and the Cdecl convention, and the static constructor calls NativeMethods.EnsureLoaded
 * before any wrapper can run. Every wrapper follows the same order: rethrow Settings.LoadError if
 * one is recorded, invoke the delegate with out parameters for an error code and message pointer,
 * pass both to NativeErrorHandler.ProcessError, then return the result.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;

namespace App.Geocoding
{
    [GeneratedNative]
    internal class NativeMethods2
    {
        [NativeImport("geobase", EntryPoint = "_interop_GBTxOpenOrCreate", CallingConvention = CallingConvention.Cdecl)]
        private static OpenOrCreateFunc _delegate__interop_GBTxOpenOrCreate;

        [NativeImport("geobase", EntryPoint = "_interop_GBTxOpenReadOnly", CallingConvention = CallingConvention.Cdecl)]
        private static OpenReadOnlyFunc _delegate__interop_GBTxOpenReadOnly;

        [NativeImport("geobase", EntryPoint = "_interop_GBTxGetDBHandle", CallingConvention = CallingConvention.Cdecl)]
        private static GetDbHandleFunc _delegate__interop_GBTxGetDBHandle;

        [NativeImport("geobase", EntryPoint = "_interop_TransactionalRepository_SetRectangleQuery", CallingConvention = CallingConvention.Cdecl)]
        private static SetRectangleQueryFunc _delegate__interop_TransactionalRepository_SetRectangleQuery;

        [NativeImport("geobase", EntryPoint = "_interop_TransactionalRepository_SetNearestQuery", CallingConvention = CallingConvention.Cdecl)]
        private static SetNearestQueryFunc _delegate__interop_TransactionalRepository_SetNearestQuery;

        /// <summary>
        /// Runs once, before the first wrapper call, so loading is attempted before any delegate
        /// field is used.
        /// </summary>
        static NativeMethods2() { NativeMethods.EnsureLoaded(); }

        internal static unsafe IntPtr OpenOrCreateHandle(string _filename)
        {
            // A recorded load failure is rethrown here, before any delegate is touched, so the
            // caller sees the original load exception.
            if (Settings.LoadError != null) { throw Settings.LoadError; }

            IntPtr result;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            // The filename goes to native code as a NUL-terminated UTF-8 byte string, and fixed
            // pins the array for the length of the call. For example, "a.db" becomes the five
            // bytes 61 2E 64 62 00. A null filename concatenates to "\0", which is an empty C
            // string.
            fixed (byte* _filenameUTF8 = System.Text.Encoding.UTF8.GetBytes(_filename + '\0'))
                result = _delegate__interop_GBTxOpenOrCreate(_filenameUTF8, out delegateError, out delegateErrorMessage);

            // Native code reports failure through these two out values rather than by throwing, so
            // this check must come before the handle is returned.
            NativeErrorHandler.ProcessError(delegateError, delegateErrorMessage);

            return result;
        }

        internal static unsafe IntPtr OpenReadOnlyHandle(string _filename)
        {
            if (Settings.LoadError != null) { throw Settings.LoadError; }

            IntPtr result;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            // This is the same conversion as in OpenOrCreateHandle, but it calls the read-only
            // entry point.
            fixed (byte* _filenameUTF8 = System.Text.Encoding.UTF8.GetBytes(_filename + '\0'))
                result = _delegate__interop_GBTxOpenReadOnly(_filenameUTF8, out delegateError, out delegateErrorMessage);

            NativeErrorHandler.ProcessError(delegateError, delegateErrorMessage);

            return result;
        }

        internal static IntPtr GetDbHandle(IntPtr gbtx)
        {
            if (Settings.LoadError != null) { throw Settings.LoadError; }

            IntPtr result;
            GBError delegateError;
            IntPtr delegateErrorMessage;
            result = _delegate__interop_GBTxGetDBHandle(gbtx, out delegateError, out delegateErrorMessage);

            NativeErrorHandler.ProcessError(delegateError, delegateErrorMessage);

            return result;
        }

        internal static void SetRectangleQuery(IntPtr repos, RectangleQueryHandler del)
        {
            if (Settings.LoadError != null) { throw Settings.LoadError; }

            GBError delegateError;
            IntPtr delegateErrorMessage;
            // The handler is marshaled as a raw function pointer. The pointer is valid only while
            // the delegate is reachable, so the caller must keep a reference for as long as native
            // code may call it.
            _delegate__interop_TransactionalRepository_SetRectangleQuery(repos, del, out delegateError, out delegateErrorMessage);

            NativeErrorHandler.ProcessError(delegateError, delegateErrorMessage);
        }

        internal static void SetNearestQuery(IntPtr repos, NearestQueryHandler del)
        {
            if (Settings.LoadError != null) { throw Settings.LoadError; }

            GBError delegateError;
            IntPtr delegateErrorMessage;
            // This has the same marshaling rule as SetRectangleQuery: keep the NearestQueryHandler
            // referenced while it is registered.
            _delegate__interop_TransactionalRepository_SetNearestQuery(repos, del, out delegateError, out delegateErrorMessage);

            NativeErrorHandler.ProcessError(delegateError, delegateErrorMessage);
        }

        /// <summary>
        /// A raw byte pointer is used so the wrapper can pass its own pinned UTF-8 buffer instead
        /// of relying on default string marshaling.
        /// </summary>
        private unsafe delegate IntPtr OpenReadOnlyFunc(
            byte* _filename,
            out GBError delegateError,
            out IntPtr delegateErrorMessage);

        private delegate void SetNearestQueryFunc(
            [NativeType("TransactionalRepository*")] IntPtr repos,
            [Marshaling(UnmanagedType.FunctionPtr)]
                NearestQueryHandler del,
            out GBError delegateError,
            out IntPtr delegateErrorMessage);

        private unsafe delegate IntPtr OpenOrCreateFunc(
            byte* _filename,
            out GBError delegateError,
            out IntPtr delegateErrorMessage);

        /// <summary>
        /// FunctionPtr marshaling turns the managed handler into a callable native pointer for the
        /// duration of the delegate's life.
        /// </summary>
        private delegate void SetRectangleQueryFunc(
            [NativeType("TransactionalRepository*")] IntPtr repos,
            [Marshaling(UnmanagedType.FunctionPtr)]
                RectangleQueryHandler del,
            out GBError delegateError,
            out IntPtr delegateErrorMessage);

        private delegate IntPtr GetDbHandleFunc(
            [NativeType("TransactionalRepository*")] IntPtr gbtx,
            out GBError delegateError,
            out IntPtr delegateErrorMessage);
    }
}
