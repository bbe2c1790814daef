using System;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Marker: the struct is generated into a native header; the layout is shared with the native side.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public class MakeNativeStructAttribute : Attribute
    {
        public MakeNativeStructAttribute(string header, string name)
        {
            Header = header;
            Name = name;
        }

        public string Header { get; private set; }
        public string Name { get; private set; }
        public int pack;
    }
}
