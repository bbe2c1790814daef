using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zennetia.GeoBase.Serialization
{
    /// <summary>
    /// The members an IJSONSerializable writes and reads; JSONFormatter turns it to and from JSON text.
    /// Values are strings, numbers, bools, null, JSONObject, JSONArray and IJSONSerializable objects.
    /// </summary>
    public class JSONObject : Dictionary<string, object>
    {
        public JSONObject()
        {
        }

        public JSONObject(Dictionary<string, object> values) : base(values)
        {
        }

        /// <summary>
        /// Copies a parsed object; nested objects and arrays become JSONObject and JSONArray.
        /// </summary>
        public JSONObject(Nii.JSON.JSONObject source)
        {
            foreach (string key in source.Keys)
            {
                Add(key, FromParsed(source[key]));
            }
        }

        /// <summary>
        /// Gets defaultValue for a missing key, null for a null value, else the value converted to T.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            object value;
            return TryGetValue(key, out value) ? ConvertValue(value, defaultValue) : defaultValue;
        }

        internal static object FromParsed(object value)
        {
            var array = value as Nii.JSON.EncodedStops;
            if (array != null)
            {
                return new JSONArray(array.Values.ConvertAll(FromParsed));
            }
            return value is Nii.JSON.JSONObject ? new JSONObject((Nii.JSON.JSONObject)value) : value;
        }

        internal static T ConvertValue<T>(object value, T valueIfNull)
        {
            if (value == null)
            {
                return typeof(T).IsValueType ? valueIfNull : default(T);
            }
            return value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
