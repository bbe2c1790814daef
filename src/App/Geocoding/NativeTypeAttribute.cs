using System;

namespace App.Geocoding
{
    /// <summary>
    /// Marker: the C type that a parameter, field or return value has on the native side.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    internal class NativeTypeAttribute : Attribute
    {
        public NativeTypeAttribute(string type)
        {
            Type = type;
        }

        public string Type { get; private set; }
    }
}
