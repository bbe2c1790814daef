using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Nii.JSON;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Writes and reads [JSONSerializable] types as JSON text, member by member (their [Serialize] fields and
    /// properties), for a protocol version: members whose StartAtVersion is later are neither written nor
    /// expected, and [OptionalMember] members may be missing. Enums are written by name unless marked
    /// [JSONSerializeAsInt]; other structs by their public fields; types with a surrogate through it.
    /// </summary>
    public static class InternalJSONFormatter
    {
        /// <summary>
        /// The oldest version spoken: that of the oldest GeoStream server a client accepts.
        /// </summary>
        public static readonly Version MinVersion = new Version(3, 0, 1, 0);

        /// <summary>
        /// The version of this assembly, used when no version is given.
        /// </summary>
        public static readonly Version CurrentVersion = typeof(InternalJSONFormatter).Assembly.GetName().Version;

        /// <summary>
        /// Member that names the type of a [JSONSerializable] object: "full type name, assembly", the assembly
        /// being JSONSerializableAttribute.UseAssembly when set.
        /// </summary>
        private const string TypeTag = "__type";

        private static readonly Dictionary<Type, IJSONSerializationSurrogate> surrogates =
            new Dictionary<Type, IJSONSerializationSurrogate> { { typeof(ArrayList), new ArrayListSurrogate() } };

        public static string Serialize(object value)
        {
            return Serialize(value, CurrentVersion);
        }

        public static string Serialize(object value, Version version)
        {
            return JSONObject.Write(ToJSON(value, version, false), 0);
        }

        /// <summary>
        /// Reads JSON text as the given type, or as the type named in the text when that derives from it.
        /// </summary>
        public static object Deserialize(string json, Type type)
        {
            return Deserialize(json, type, CurrentVersion);
        }

        public static object Deserialize(string json, Type type, Version version)
        {
            return FromJSON(JSONObject.Parse(json), type, version);
        }

        private static object ToJSON(object value, Version version, bool asInt)
        {
            if (value == null || value is string || value is bool || value is JSONObject || value is EncodedStops)
            {
                return value;
            }
            Type type = value.GetType();
            var surrogate = FindSurrogate(type, version);
            if (surrogate != null)
            {
                var info = new SerializationInfo(type, new FormatterConverter());
                surrogate.Serialize(value, info);
                var result = Tagged(type);
                foreach (SerializationEntry entry in info)
                {
                    result.put(entry.Name, ToJSON(entry.Value, version, false));
                }
                return result;
            }
            if (type.IsEnum)
            {
                return asInt || type.IsDefined(typeof(JSONSerializeAsIntAttribute), false) ? Convert.ChangeType(value, Enum.GetUnderlyingType(type)) : value.ToString();
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            if (value is TimeSpan)
            {
                return ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
            }
            if (type.IsPrimitive || value is decimal)
            {
                return value;
            }
            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                var result = new JSONObject();
                foreach (DictionaryEntry entry in dictionary)
                {
                    result.put(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), ToJSON(entry.Value, version, asInt));
                }
                return result;
            }
            if (value is IEnumerable)
            {
                var array = new EncodedStops();
                foreach (object item in (IEnumerable)value)
                {
                    array.Add(ToJSON(item, version, asInt));
                }
                return array;
            }
            var json = IsSerializable(type) ? Tagged(type) : new JSONObject();
            foreach (var member in Members(type, version))
            {
                object memberValue = member is FieldInfo ? ((FieldInfo)member).GetValue(value) : ((PropertyInfo)member).GetValue(value, null);
                json.put(member.Name, ToJSON(memberValue, version, member.IsDefined(typeof(JSONSerializeAsIntAttribute), true)));
            }
            return json;
        }

        private static object FromJSON(object json, Type type, Version version)
        {
            var obj = json as JSONObject;
            var array = json as EncodedStops;
            if (obj != null && obj.has(TypeTag))
            {
                type = TaggedType(Convert.ToString(obj[TypeTag]), type, version);
            }
            if (json == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            var surrogate = FindSurrogate(type, version);
            if (surrogate != null && obj != null)
            {
                var info = new SerializationInfo(type, new FormatterConverter());
                foreach (string key in obj.Keys)
                {
                    if (key != TypeTag)
                    {
                        info.AddValue(key, FromJSON(obj[key], typeof(object), version));
                    }
                }
                return surrogate.Deserialize(info, type);
            }
            if (type == typeof(object))
            {
                return array != null ? array.Values.ConvertAll(item => FromJSON(item, type, version)).ToArray() : json;
            }
            if (type.IsEnum)
            {
                return json is string ? Enum.Parse(type, (string)json) : Enum.ToObject(type, json);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse((string)json, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.ParseExact((string)json, "c", CultureInfo.InvariantCulture);
            }
            if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
            {
                return Convert.ChangeType(json, type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray && array != null)
            {
                var result = Array.CreateInstance(type.GetElementType(), array.length());
                for (int i = 0; i < result.Length; i++)
                {
                    result.SetValue(FromJSON(array[i], type.GetElementType(), version), i);
                }
                return result;
            }
            if (typeof(IDictionary).IsAssignableFrom(type) && obj != null)
            {
                var result = (IDictionary)Activator.CreateInstance(type);
                Type[] types = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(string), typeof(object) };
                foreach (string key in obj.Keys)
                {
                    result[FromJSON(key, types[0], version)] = FromJSON(obj[key], types[1], version);
                }
                return result;
            }
            if (typeof(IList).IsAssignableFrom(type) && array != null)
            {
                var result = (IList)Activator.CreateInstance(type);
                foreach (object item in array.Values)
                {
                    result.Add(FromJSON(item, type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object), version));
                }
                return result;
            }
            var members = Members(type, version);
            if (obj == null)
            {
                throw new JSONFormatException(string.Format("Cannot read {0} as {1}.", JSONObject.Write(json, 0), type.FullName));
            }
            object value = SurrogateHelper.CreateInstance(type) ?? FormatterServices.GetUninitializedObject(type);
            foreach (var member in members)
            {
                if (!obj.has(member.Name))
                {
                    if (!member.IsDefined(typeof(OptionalMemberAttribute), true))
                    {
                        throw new JSONFormatException(string.Format("Member {0} of {1} is missing.", member.Name, type.FullName));
                    }
                }
                else if (member is FieldInfo)
                {
                    ((FieldInfo)member).SetValue(value, FromJSON(obj[member.Name], ((FieldInfo)member).FieldType, version));
                }
                else if (((PropertyInfo)member).CanWrite)
                {
                    ((PropertyInfo)member).SetValue(value, FromJSON(obj[member.Name], ((PropertyInfo)member).PropertyType, version), null);
                }
            }
            return value;
        }

        private static bool IsSerializable(Type type)
        {
            return type.IsDefined(typeof(JSONSerializableAttribute), false);
        }

        /// <summary>
        /// The [Serialize] members of a [JSONSerializable] type for the version, base class members first; the
        /// public fields of another struct. Throws UnknownJSONTypeException for any other type.
        /// </summary>
        private static List<MemberInfo> Members(Type type, Version version)
        {
            var members = new List<MemberInfo>();
            if (!IsSerializable(type))
            {
                if (!type.IsValueType)
                {
                    throw new UnknownJSONTypeException(string.Format("The type {0} is not JSON serializable.", type.FullName));
                }
                members.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public));
                return members;
            }
            var chain = new List<Type>();
            for (Type t = type; t != null; t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (Type t in chain)
            {
                foreach (MemberInfo member in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = (SerializeAttribute)Attribute.GetCustomAttribute(member, typeof(SerializeAttribute), true);
                    if (attribute != null && (member is FieldInfo || member is PropertyInfo) && !members.Exists(m => m.Name == member.Name)
                        && (attribute.StartAtVersion == null || new Version(attribute.StartAtVersion) <= version))
                    {
                        members.Add(member);
                    }
                }
            }
            return members;
        }

        private static IJSONSerializationSurrogate FindSurrogate(Type type, Version version)
        {
            IJSONSerializationSurrogate surrogate;
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (surrogates.TryGetValue(t, out surrogate) && surrogate.MinVersion <= version)
                {
                    return surrogate;
                }
            }
            return null;
        }

        private static JSONObject Tagged(Type type)
        {
            var attribute = (JSONSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(JSONSerializableAttribute), false);
            var json = new JSONObject();
            json.put(TypeTag, type.FullName + ", " + (attribute != null && attribute.UseAssembly != null ? attribute.UseAssembly : type.Assembly.GetName().Name));
            return json;
        }

        /// <summary>
        /// Finds the named type among the loaded assemblies; it must be serializable and fit the expected type.
        /// </summary>
        private static Type TaggedType(string tag, Type expected, Version version)
        {
            string name = tag.LastIndexOf(',') < 0 ? tag : tag.Substring(0, tag.LastIndexOf(','));
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name);
                if (type != null && expected.IsAssignableFrom(type) && (IsSerializable(type) || FindSurrogate(type, version) != null))
                {
                    return type;
                }
            }
            throw new UnknownJSONTypeException(string.Format("The type {0} is not a JSON serializable {1}.", tag, expected.FullName));
        }
    }
}
