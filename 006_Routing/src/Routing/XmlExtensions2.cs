/*
 * Converts LINQ to XML elements to typed values. The Required and enum converters throw on a
 * missing element or unparsable text, while ToDateTimeOrDefault turns a missing element into
 * default(DateTime).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Routing {
    public static class XmlExtensions2 {
        internal static int ToRequiredInt(this XElement element) {
            if (element == null) {
                throw new ArgumentNullException(ResourceStrings.GetString(42917));
            }

            if (int.TryParse(element.Value, out int result)) {
                return result;
            }

            throw new ArgumentException(ResourceStrings.GetString(42932));
        }

        internal static string ToRequiredString(this XElement element) {
            if (element == null) {
                throw new ArgumentException(ResourceStrings.GetString(42917));
            }

            return element.Value;
        }

        internal static bool IsAffirmative(this XElement element) {
            if (element == null) {
                throw new ArgumentNullException(ResourceStrings.GetString(42917));
            }

            // Compares the element text, ignoring case, against five resource-defined words; any
            // other text gives false rather than an error.
            bool result = new List<string> {
                ResourceStrings.GetString(22139), ResourceStrings.GetString(42991), ResourceStrings.GetString(42994), ResourceStrings.GetString(36946), ResourceStrings.GetString(43001)
            }.Any(a => element.Value.Equals(a, StringComparison.InvariantCultureIgnoreCase));

            return result;
        }

        internal static DateTime ToDateTimeOrDefault(this XElement element) {
            if (element == null) {
                return default(DateTime);
            }

            // The explicit XElement conversion parses the text as an XML date and throws
            // FormatException when it is not one.
            return (DateTime)element;
        }

        public static TEnum ToEnum<TEnum>(this XElement element) where TEnum : struct, IConvertible {
            if (element == null) {
                throw new ArgumentNullException(ResourceStrings.GetString(42917));
            }

            // The generic constraint still admits non-enum structs such as int, so the enum check
            // happens at run time.
            if (!typeof(TEnum).IsEnum) {
                throw new ArgumentException(ResourceStrings.GetString(43010));
            }

            // Enum.TryParse is case-sensitive here and also accepts numeric strings, even ones
            // that match no defined member.
            if (Enum.TryParse<TEnum>(element.Value, out TEnum result)) {
                return result;
            }

            throw new ArgumentException(ResourceStrings.GetString(43067));
        }
    }
}
