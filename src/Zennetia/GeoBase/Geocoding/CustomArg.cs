namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// A search argument that a search source defines for itself.
    /// </summary>
    public class CustomArg
    {
        public CustomArg(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }
}
