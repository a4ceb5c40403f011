/*
 * Turns an optional DefaultOnly mode into a lookup from numeric codes to message strings. A
 * missing mode gives an empty map, Default gives a one-entry map keyed 45000, and any other value
 * throws.
 */
namespace Routing {
    using System;
    using System.Collections.Generic;
    using System.Text;
    
    
    internal static class MessageCatalog {
        
        public static global::System.Collections.Generic.IReadOnlyDictionary<uint, string> ToOptionalMap(this DefaultOnly? mode) {
            if ((mode.HasValue == false)) {
                // A fresh empty dictionary per call, so callers always get a non-null map they can
                // query without special cases.
                global::System.Collections.Generic.IReadOnlyDictionary<uint, string> empty = new global::System.Collections.Generic.Dictionary<uint, string>();
                return empty;
            }
            return ToMessageMap(mode.Value);
        }
        
        public static global::System.Collections.Generic.IReadOnlyDictionary<uint, string> ToMessageMap(this DefaultOnly mode) {
            // Default is the only value with a catalog; its single entry is stored under key
            // 45000.
            if ((mode == DefaultOnly.Default)) {
                return new global::System.Collections.Generic.Dictionary<uint, string>() {
                    {
                        45000, 
                        ResourceStrings.GetString(155329)}};
            }
            // Every value other than Default reaches this throw, with the mode itself formatted
            // into the message.
            throw new global::System.Exception(string.Format(ResourceStrings.GetString(153926), ResourceStrings.GetString(153985), ((object)(mode))));
        }
    }
}
