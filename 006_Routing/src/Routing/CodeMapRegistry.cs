/*
 * Merges five product code maps into one read-only lookup from numeric code to ProductDefinition,
 * built once when the class is first used.
 */
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal static class CodeMapRegistry
    {
        #region Unmapped
        /// <summary>
        /// Every code must appear in only one source map, because ToDictionary throws on a
        /// duplicate key and the class then fails to initialize.
        /// </summary>
        public static readonly IReadOnlyDictionary<uint, ProductDefinition> CodeMap =
            CodeMapBase.CodeMap
                .Concat(
                    EntryCatalog.CodeMap
                    )
                .Concat(
                    CodeMapSecond.CodeMap
                    )
                .Concat(
                    ItemCatalog.CodeMap
                    )
                .Concat(
                    FeatureCatalog.CodeMap
                    )
                .ToDictionary(
                    (a) => a.Key,
                    (a) => a.Value
                );
        #endregion Unmapped
    }
}
