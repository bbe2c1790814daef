using System;

namespace App.Geocoding
{
    /// <summary>
    /// Marks a class whose static fields carry [NativeImport]; GbInit.Initialize binds them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class GeneratedNativeAttribute : Attribute
    {
    }
}
