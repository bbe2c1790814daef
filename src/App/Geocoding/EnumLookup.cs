using System;

namespace App.Geocoding
{
    /// <summary>
    /// Parses enum member names; TBase is Enum, so the type argument is constrained to enums.
    /// </summary>
    internal static class EnumLookup<TBase>
    {
        /// <summary>True when name is exactly the name of a member of TEnum; numbers are not accepted.</summary>
        public static bool TryParse<TEnum>(string name, out TEnum value) where TEnum : struct, TBase
        {
            if (name != null && Enum.IsDefined(typeof(TEnum), name))
            {
                value = (TEnum)Enum.Parse(typeof(TEnum), name);
                return true;
            }
            value = default(TEnum);
            return false;
        }
    }
}
