using System;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Marker: the enum is generated into a native header; the values are shared with the native side.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class MakeNativeEnumAttribute : Attribute
    {
        public MakeNativeEnumAttribute(string header, string name, string prefix)
        {
            Header = header;
            Name = name;
            Prefix = prefix;
        }

        public string Header { get; private set; }
        public string Name { get; private set; }
        public string Prefix { get; private set; }
    }
}
