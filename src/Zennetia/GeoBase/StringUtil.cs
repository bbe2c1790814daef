using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// String helpers. Strings for native code are NUL-terminated UTF-8 in Marshal.AllocHGlobal memory.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>Lower case without diacritics, so "Allée" becomes "allee".</summary>
        public static string Normalize(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            value = value.ToLowerInvariant();
            NormalizeWords(ref value);
            return value;
        }

        public static void Normalize(ref string value)
        {
            value = Normalize(value);
        }

        /// <summary>Removes diacritics and keeps everything else, so "allée|rue" becomes "allee|rue".</summary>
        public static void NormalizeWords(ref string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            var builder = new StringBuilder(value.Length);
            foreach (char c in value.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(c);
                }
            }
            value = builder.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>Drops punctuation characters, so "N.Y." becomes "NY".</summary>
        public static void RemovePunctuation(ref string value)
        {
            var builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (!char.IsPunctuation(c))
                {
                    builder.Append(c);
                }
            }
            value = builder.ToString();
        }

        /// <summary>Collapses white space and writes each comma as ", " (standardised) or ",".</summary>
        public static string NormalizeWhiteSpaceAroundCommas(string value, bool standardisedSpacing)
        {
            string collapsed = Regex.Replace(value.Trim(), @"\s+", " ");
            return Regex.Replace(collapsed, " ?, ?", standardisedSpacing ? ", " : ",");
        }

        /// <summary>The values without repeats, first occurrences in order.</summary>
        public static IEnumerable<string> RemoveDuplicates(IEnumerable<string> values)
        {
            var seen = new HashSet<string>();
            var result = new List<string>();
            foreach (string value in values)
            {
                if (seen.Add(value))
                {
                    result.Add(value);
                }
            }
            return result;
        }

        /// <summary>Passes each start index of value in text to found, until found returns false.</summary>
        public static void IndexOf(string value, string text, Func<int, bool> found)
        {
            int index = text.IndexOf(value, StringComparison.Ordinal);
            while (index >= 0 && found(index) && index < text.Length)
            {
                index = text.IndexOf(value, index + 1, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// The least string above every string that starts with value, for a half-open range search.
        /// </summary>
        public static string LexicalIncrement(string value)
        {
            string trimmed = value.TrimEnd(char.MaxValue);
            if (trimmed.Length == 0)
            {
                return value + char.MaxValue;
            }
            return trimmed.Substring(0, trimmed.Length - 1) + (char)(trimmed[trimmed.Length - 1] + 1);
        }

        /// <summary>
        /// Fills the first {...} block of a SQL template: the block's text once per non-null value, with
        /// each '#' in it replaced by the value. No values removes the block.
        /// </summary>
        public static string Substitute(string sql, params object[] values)
        {
            int start = sql.IndexOf('{');
            if (start < 0)
            {
                return sql;
            }
            int end = sql.IndexOf('}', start);
            string block = sql.Substring(start + 1, end - start - 1);
            var builder = new StringBuilder(sql.Substring(0, start));
            foreach (object value in values)
            {
                if (value != null)
                {
                    builder.Append(block.Replace("#", value.ToString()));
                }
            }
            return builder.Append(sql.Substring(end + 1)).ToString();
        }

        /// <summary>Fills the first block with the levels from first to last, counting down when descending.</summary>
        public static string Substitute(string sql, int first, int last, bool descending)
        {
            var levels = new List<object>();
            for (int level = first; descending ? level >= last : level <= last; level += descending ? -1 : 1)
            {
                levels.Add(level);
            }
            return Substitute(sql, levels.ToArray());
        }

        /// <summary>The message of the exception followed by those of its inner exceptions.</summary>
        public static string GetErrorMessage(Exception ex)
        {
            return ex.InnerException == null ? ex.Message : ex.Message + " " + GetErrorMessage(ex.InnerException);
        }

        public static IntPtr ANSIStringToIntPtr(string value)
        {
            if (value == null)
            {
                return IntPtr.Zero;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            Marshal.WriteByte(ptr, bytes.Length, 0);
            return ptr;
        }

        public static string IntPtrToANSIString(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        public static IntPtr StringToLocStrPtr(string value)
        {
            return ANSIStringToIntPtr(value);
        }

        public static string LocStrPtrToString(IntPtr ptr)
        {
            return IntPtrToANSIString(ptr);
        }

        public static string PtrToString(IntPtr ptr)
        {
            return IntPtrToANSIString(ptr);
        }

        public static string GBStringPointerToString(IntPtr ptr)
        {
            return IntPtrToANSIString(ptr);
        }
    }
}
