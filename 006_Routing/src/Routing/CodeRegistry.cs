/*
 * Holds the set of valid codes and creates the two CodeList instances, Open and Close, which check
 * each new code against this registry.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace Routing {
    internal class CodeRegistry {
        internal IEnumerable<string> AllCodes { get; private set; }

        public CodeList Open { get; private set; }

        public CodeList Close { get; private set; }

        internal bool IsBalanced {
            get {
                var anyOpen = Open.Any();
                var anyClose = Close.Any();

                // True when both lists are empty or both hold codes; false when only one of them
                // has any.
                return anyOpen == anyClose;
            }
        }

        internal CodeRegistry(
            IEnumerable<string> allCodes) {

            AllCodes = allCodes;
            Open = new CodeList(this);
            Close = new CodeList(this);
        }
    }
}
