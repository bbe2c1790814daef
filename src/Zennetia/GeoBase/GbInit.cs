using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using App.Geocoding;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Binds the [NativeImport] delegate fields of the [GeneratedNative] classes to the native library.
    /// A missing entry point leaves its field null; a library that cannot be loaded becomes Settings.LoadError.
    /// </summary>
    internal static class GbInit
    {
        /// <summary>
        /// Folder searched first for the native library (and by SimpleRepository for data files).
        /// </summary>
        public static string nativePath;

        private static readonly object padlock = new object();
        private static bool initialized;

        public static void Initialize()
        {
            lock (padlock)
            {
                if (initialized)
                {
                    return;
                }
                initialized = true;
                Settings.LoadError = BindAll();
            }
        }

        private static Exception BindAll()
        {
            try
            {
                var libraries = new Dictionary<string, IntPtr>();
                foreach (Type type in typeof(GbInit).Assembly.GetTypes())
                {
                    if (!type.IsDefined(typeof(GeneratedNativeAttribute), false))
                    {
                        continue;
                    }
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var import = (NativeImportAttribute)Attribute.GetCustomAttribute(field, typeof(NativeImportAttribute));
                        if (import == null)
                        {
                            continue;
                        }
                        IntPtr library;
                        if (!libraries.TryGetValue(import.Library, out library))
                        {
                            library = Load(import.Library);
                            libraries[import.Library] = library;
                        }
                        IntPtr function = IsWindows ? GetProcAddress(library, import.EntryPoint) : dlsym(library, import.EntryPoint);
                        if (function != IntPtr.Zero)
                        {
                            field.SetValue(null, Marshal.GetDelegateForFunctionPointer(function, field.FieldType));
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private static IntPtr Load(string name)
        {
            string file = IsWindows ? name + ".dll" : "lib" + name + ".so";
            var paths = new List<string>();
            // The assembly's original folder (CodeBase) too: ASP.NET loads it from a shadow copy.
            string codeBase = Path.GetDirectoryName(new Uri(typeof(GbInit).Assembly.CodeBase).LocalPath);
            foreach (string dir in new[] { nativePath, NativeImportAttribute.GetAssemblyPath(), codeBase, AppDomain.CurrentDomain.BaseDirectory })
            {
                if (!string.IsNullOrEmpty(dir) && File.Exists(Path.Combine(dir, file)))
                {
                    paths.Add(Path.Combine(dir, file));
                }
            }
            // Last, the bare name, which the system loader looks up itself.
            paths.Add(file);
            string error = null;
            foreach (string path in paths)
            {
                IntPtr handle = IsWindows ? LoadLibrary(path) : dlopen(path, RTLD_NOW);
                if (handle != IntPtr.Zero)
                {
                    return handle;
                }
                if (error == null)
                {
                    error = IsWindows ? path + ": error " + Marshal.GetLastWin32Error() : Marshal.PtrToStringAnsi(dlerror());
                }
            }
            throw new DllNotFoundException(error);
        }

        private const int RTLD_NOW = 2;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlerror();

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);
    }
}
