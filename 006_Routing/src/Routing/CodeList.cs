/*
 * Keeps an ordered list of option codes for one CodeRegistry, which creates two of these lists,
 * Open and Close. Each code is upper-cased and checked against the registry before it is stored,
 * so an accepted code appears at most once across both lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Routing {
    internal class CodeList :
        IEnumerable<string> {

        readonly CodeRegistry registry;

        readonly List<string> codes = new List<string>();

        internal CodeList(
            CodeRegistry owner) {

            registry = owner;
        }

        public void AddCode(
            string code) {

            if (code == null) {
                throw new ArgumentNullException();
            }

            if (code == String.Empty) {
                throw new ArgumentException();
            }

            // Upper-casing happens before the checks, so "abc" is tested as "ABC"; AllCodes must
            // hold the upper-case form for a code to pass.
            code = code.ToUpper();

            if (!registry.AllCodes
                .Contains(code)) {

                throw new ArgumentException(code + " is not a valid option.");
            }

            // Both lists of the shared registry are searched, this one included, so adding a code
            // twice to the same list also throws here.
            if (registry.Open
                .Concat(registry.Close)
                .Contains(code)) {

                throw new InvalidOperationException(
                    "The behvaior of an option which has been specified in Open " +
                    "or Close will determine its open or close state. " + code +
                    " cannot be specified in both.");
            }

            codes.Add(code);
        }

        public void AddCode(
            params string[] newCodes) {

            // Codes are added one at a time; if one fails, the codes before it stay in the list.
            foreach (var code in newCodes) {
                AddCode(code);
            }
        }

        public void RemoveCode(
            string code) {

            // The code is not upper-cased here, so it must be given in its stored form; only the
            // first match is removed, and a missing code is ignored.
            codes.Remove(code);
        }

        public void ClearCodes() {
            codes.Clear();
        }

        public IEnumerator<string> GetEnumerator() {
            return codes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
