/*
 * Keeps a list of page-source items behind two flags. Add is refused until MarkExists has been
 * called. NeedsSplit reports when a live, unsplit collection has grown past eight items, so a
 * caller can split it and set IsSplit. Removal, lookup and enumeration go straight to the inner
 * list without checking either flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Routing {
    internal class GuardedCollection<Geometry> : ICollection<Geometry>
    where Geometry : IPageSource, IEquatable<Geometry> {
        private bool isSplit;
        /// <summary>
        /// Only MarkExists sets this, and nothing here sets it back to false.
        /// </summary>
        private bool exists;
        readonly List<Geometry> items = new List<Geometry>();

        public GuardedCollection() {
            IsSplit = false;
            Exists = false;
        }

        public bool IsSplit {
            get {
                return isSplit;
            }

            set {
                isSplit = value;
            }
        }

        public bool Exists {
            get {
                return exists;
            }

            private set {
                exists = value;
            }
        }

        static int MaxCount {
            get {
                return 8;
            }
        }

        /// <summary>
        /// With Exists true and IsSplit false, nine items give true and eight give false. Setting
        /// IsSplit turns this off whatever the count.
        /// </summary>
        public bool NeedsSplit {
            get {
                return Exists && !IsSplit && Count > MaxCount;
            }
        }

        public void MarkExists() {
            Exists = true;
        }

        /// <summary>
        /// Empties the list but leaves Exists and IsSplit as they were, so a cleared collection
        /// still accepts Add.
        /// </summary>
        public void Clear() {
            items.Clear();
        }

        public bool Contains(Geometry item) {
            return items.Contains(item);
        }

        public void CopyTo(Geometry[] array, int arrayIndex) {
            items.CopyTo(array, arrayIndex);
        }

        public int Count {
            get {
                return items.Count;
            }
        }

        public bool IsReadOnly {
            get {
                return false;
            }
        }

        public bool Remove(Geometry item) {
            return items.Remove(item);
        }

        public IEnumerator<Geometry> GetEnumerator() {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Throws InvalidOperationException before MarkExists has been called. Duplicates are
        /// accepted, since the list does no checks.
        /// </summary>
        public void Add(Geometry item) {
            if (!Exists) {
                throw new InvalidOperationException(@"Internal Error, tried to insert to a deleted subtree");
            } else {
                items.Add(item);
            }
        }
    }
}
