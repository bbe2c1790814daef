using System;
using System.IO;
using System.Runtime.InteropServices;

namespace App.Geocoding
{
    /// <summary>
    /// Names the native library and entry point that a static delegate field is bound to by GbInit.Initialize.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class NativeImportAttribute : Attribute
    {
        public NativeImportAttribute(string library)
        {
            Library = library;
        }

        public string Library { get; private set; }
        public string EntryPoint { get; set; }
        public CallingConvention CallingConvention { get; set; }

        /// <summary>
        /// The folder of this assembly, one of the places the native library is looked for.
        /// </summary>
        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(typeof(NativeImportAttribute).Assembly.Location);
        }
    }
}
