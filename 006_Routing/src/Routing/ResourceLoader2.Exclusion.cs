using System.Collections.Generic;

namespace Routing
{
    internal partial class ResourceLoader2
    {
        /// <summary>
        /// An entry is left out when it lacks a property that the descriptor of its kind reads: the
        /// label for every kind, and the extra property for the kind that gets the extended descriptor.
        /// </summary>
        private static bool IsExcluded(Dictionary<string, string> aliases, SourceKind kind)
        {
            if (!aliases.ContainsKey(StringTable.ReadString(406)))
            {
                return true;
            }
            return (int)kind == BinaryData.ReadInt32(36) && !aliases.ContainsKey(StringTable.ReadString(415));
        }
    }
}
