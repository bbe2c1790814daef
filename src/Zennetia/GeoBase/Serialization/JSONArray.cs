using System.Collections;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Serialization
{
    /// <summary>
    /// A JSON array of an IJSONSerializable; holds the same kinds of values as JSONObject.
    /// </summary>
    public class JSONArray : List<object>
    {
        public JSONArray()
        {
        }

        public JSONArray(IEnumerable values)
        {
            foreach (object value in values)
            {
                Add(value);
            }
        }

        /// <summary>
        /// The elements converted to T, as JSONObject.Get converts values.
        /// </summary>
        public T[] Values<T>()
        {
            return ConvertAll(value => JSONObject.ConvertValue(value, default(T))).ToArray();
        }
    }
}
