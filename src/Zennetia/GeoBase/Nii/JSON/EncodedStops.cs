using System.Collections.Generic;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Nii.JSON
{
    /// <summary>
    /// A JSON array (the array type of JSONObject); holds the same kinds of values as JSONObject.
    /// </summary>
    public class EncodedStops
    {
        private readonly List<object> values = new List<object>();

        public EncodedStops()
        {
        }

        public EncodedStops(string json)
        {
            var parsed = JSONObject.Parse(json) as EncodedStops;
            if (parsed == null)
            {
                throw new JSONFormatException("A JSON array text must begin with '['.");
            }
            values = parsed.values;
        }

        public List<object> Values { get { return values; } }

        public object this[int index] { get { return values[index]; } }

        public int length() { return values.Count; }

        public void Add(object value) { values.Add(value); }
    }
}
