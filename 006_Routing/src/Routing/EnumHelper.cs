/*
 * Generic enum helpers for T: lenient parsing that falls back to a default or to null, strict
 * parsing that throws, listing of declared values, and lookup of a member's Description attribute.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Routing
{
    internal static class EnumHelper<T> where T:struct
    {
        public static T Parse(string value, T defaultValue)
        {
            return Parse(value, false, defaultValue);
        }

        public static T Parse(string value, bool ignoreCase, T defaultValue)
        {
            // Null or empty input returns the default without calling TryParse, and unparsable
            // text, such as an unknown name, also ends in the default.
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            T result = defaultValue;
            if (!System.Enum.TryParse(value, ignoreCase, out result))
                result = defaultValue;
            return result;
        }

        public static T Parse(string value, bool ignoreCase = false)
        {
            // Unlike the lenient overloads, this throws on null, empty or unrecognized text.
            return (T)System.Enum.Parse(typeof(T), value, ignoreCase);
        }

        public static IList<T> GetAllValues()
        {
            return EnumerateValues().ToList();
        }

        public static T? ParseNullable(string value)
        {
            return ParseNullable(value, false);
        }

        public static T? ParseNullable(string value, bool ignoreCase)
        {
            T enumVal;
            // Null or unparsable text yields null rather than an exception.
            if (System.Enum.TryParse(value, ignoreCase, out enumVal))
                return enumVal;

            return null;
        }

        public static IEnumerable<T> EnumerateValues()
        {
            foreach (var value in System.Enum.GetValues(typeof(T)))
            {
                yield return (T)value;
            }
        }

        public static string GetDescription(T value)
        {
            string EnumDescription = null;
            // Looks up the member by its name and returns null when the member carries no
            // DescriptionAttribute.
            var MemberInfo = typeof(T).GetMember(value.ToString());
            var Attributes = MemberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (Attributes.Length > 0)
                EnumDescription = ((DescriptionAttribute)Attributes[0]).Description;
            return EnumDescription;
        }
    }


}
