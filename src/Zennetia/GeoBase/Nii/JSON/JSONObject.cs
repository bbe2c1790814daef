using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Nii.JSON
{
    /// <summary>
    /// A JSON object read from and written to JSON text. Values are strings, numbers (int, long, ulong or
    /// double), bools, null, JSONObject and EncodedStops (the JSON array).
    /// </summary>
    public class JSONObject
    {
        private static readonly Regex number = new Regex(@"^-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?$");

        private readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public JSONObject()
        {
        }

        public JSONObject(string json)
        {
            var parsed = Parse(json) as JSONObject;
            if (parsed == null)
            {
                throw new JSONFormatException("A JSON object text must begin with '{'.");
            }
            map = parsed.map;
        }

        public JSONObject(IDictionary dictionary)
        {
            foreach (DictionaryEntry entry in dictionary)
            {
                map[entry.Key.ToString()] = entry.Value;
            }
        }

        /// <summary>
        /// Gets null for a missing key.
        /// </summary>
        public object this[string key]
        {
            get { object value; map.TryGetValue(key, out value); return value; }
            set { map[key] = value; }
        }

        public ICollection<string> Keys { get { return map.Keys; } }

        public int Count { get { return map.Count; } }

        public int Length() { return map.Count; }

        public bool has(string key) { return map.ContainsKey(key); }

        public void put(string key, object value) { map[key] = value; }

        /// <summary>
        /// Throws KeyNotFoundException for a missing key; numbers and strings are converted to T.
        /// </summary>
        public T get<T>(string key)
        {
            object value = map[key];
            return value == null ? default(T) : value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public Dictionary<string, object> getDictionary() { return map; }

        public override string ToString() { return Write(this, 0); }

        /// <summary>
        /// Writes the object with each member on its own line, indented by indentFactor spaces per level.
        /// </summary>
        public string ToString(int indentFactor) { return Write(this, indentFactor); }

        public void WriteAsString(TextWriter writer, int indentFactor) { writer.Write(Write(this, indentFactor)); }

        /// <summary>
        /// Parses any JSON value; throws JSONFormatException for text that is not JSON.
        /// </summary>
        internal static object Parse(string text)
        {
            int i = 0;
            object value = ParseValue(text, ref i);
            SkipWhite(text, ref i);
            if (i < text.Length)
            {
                throw Error(text, i, "Unexpected text after the JSON value");
            }
            return value;
        }

        internal static string Write(object value, int indentFactor)
        {
            var text = new StringBuilder();
            Write(text, value, indentFactor, 0);
            return text.ToString();
        }

        private static object ParseValue(string s, ref int i)
        {
            SkipWhite(s, ref i);
            char c = i < s.Length ? s[i] : '\0';
            if (c == '{' || c == '[')
            {
                var obj = c == '{' ? new JSONObject() : null;
                var array = c == '[' ? new EncodedStops() : null;
                char close = c == '{' ? '}' : ']';
                i++;
                SkipWhite(s, ref i);
                if (i < s.Length && s[i] == close)
                {
                    i++;
                    return obj ?? (object)array;
                }
                while (true)
                {
                    if (obj != null)
                    {
                        SkipWhite(s, ref i);
                        if (i >= s.Length || s[i] != '"')
                        {
                            throw Error(s, i, "Expected a quoted name");
                        }
                        string key = ParseString(s, ref i);
                        Expect(s, ref i, ':');
                        obj.map[key] = ParseValue(s, ref i);
                    }
                    else
                    {
                        array.Add(ParseValue(s, ref i));
                    }
                    SkipWhite(s, ref i);
                    if (i < s.Length && s[i] == ',')
                    {
                        i++;
                        continue;
                    }
                    Expect(s, ref i, close);
                    return obj ?? (object)array;
                }
            }
            if (c == '"')
            {
                return ParseString(s, ref i);
            }
            int start = i;
            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.'))
            {
                i++;
            }
            string token = s.Substring(start, i - start);
            switch (token)
            {
                case "true": return true;
                case "false": return false;
                case "null": return null;
            }
            if (!number.IsMatch(token))
            {
                throw Error(s, start, token.Length == 0 ? "Expected a value" : "Invalid value '" + token + "'");
            }
            int intValue;
            long longValue;
            ulong ulongValue;
            if (int.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out intValue))
            {
                return intValue;
            }
            if (long.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out longValue))
            {
                return longValue;
            }
            if (ulong.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out ulongValue))
            {
                return ulongValue;
            }
            return double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static string ParseString(string s, ref int i)
        {
            var text = new StringBuilder();
            for (i++; i < s.Length; )
            {
                char c = s[i++];
                if (c == '"')
                {
                    return text.ToString();
                }
                if (c != '\\')
                {
                    text.Append(c);
                    continue;
                }
                char escape = i < s.Length ? s[i++] : '\0';
                int index = "\"\\/bfnrt".IndexOf(escape);
                if (index >= 0)
                {
                    text.Append("\"\\/\b\f\n\r\t"[index]);
                }
                else if (escape == 'u' && i + 4 <= s.Length && int.TryParse(s.Substring(i, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out index))
                {
                    text.Append((char)index);
                    i += 4;
                }
                else
                {
                    throw Error(s, i - 1, "Invalid escape sequence");
                }
            }
            throw Error(s, i, "Unterminated string");
        }

        private static void SkipWhite(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
            {
                i++;
            }
        }

        private static void Expect(string s, ref int i, char c)
        {
            SkipWhite(s, ref i);
            if (i >= s.Length || s[i] != c)
            {
                throw Error(s, i, "Expected '" + c + "'");
            }
            i++;
        }

        private static JSONFormatException Error(string s, int i, string message)
        {
            return new JSONFormatException(string.Format("{0} at character {1} of the JSON text.", i >= s.Length ? "Unexpected end" : message, i));
        }

        private static void Write(StringBuilder text, object value, int indent, int level)
        {
            var obj = value as JSONObject;
            var array = value as EncodedStops;
            if (obj != null || array != null)
            {
                text.Append(obj != null ? '{' : '[');
                bool first = true;
                foreach (object item in obj != null ? (IEnumerable)obj.map : array.Values)
                {
                    text.Append(first ? "" : ",");
                    first = false;
                    NewLine(text, indent, level + 1);
                    if (obj != null)
                    {
                        var pair = (KeyValuePair<string, object>)item;
                        WriteString(text, pair.Key);
                        text.Append(indent > 0 ? ": " : ":");
                        Write(text, pair.Value, indent, level + 1);
                    }
                    else
                    {
                        Write(text, item, indent, level + 1);
                    }
                }
                if (!first)
                {
                    NewLine(text, indent, level);
                }
                text.Append(obj != null ? '}' : ']');
            }
            else if (value == null)
            {
                text.Append("null");
            }
            else if (value is bool)
            {
                text.Append((bool)value ? "true" : "false");
            }
            else if (value is double || value is float)
            {
                double d = Convert.ToDouble(value);
                if (double.IsNaN(d) || double.IsInfinity(d))
                {
                    throw new JSONFormatException("JSON does not allow non-finite numbers.");
                }
                text.Append(((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (!(value is Enum) && Type.GetTypeCode(value.GetType()) >= TypeCode.SByte && Type.GetTypeCode(value.GetType()) <= TypeCode.Decimal)
            {
                text.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(text, value.ToString());
            }
        }

        private static void NewLine(StringBuilder text, int indent, int level)
        {
            if (indent > 0)
            {
                text.Append('\n').Append(' ', indent * level);
            }
        }

        private static void WriteString(StringBuilder text, string s)
        {
            text.Append('"');
            foreach (char c in s)
            {
                int index = "\"\\\b\f\n\r\t".IndexOf(c);
                if (index >= 0)
                {
                    text.Append('\\').Append("\"\\bfnrt"[index]);
                }
                else if (c < ' ')
                {
                    text.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    text.Append(c);
                }
            }
            text.Append('"');
        }
    }
}
