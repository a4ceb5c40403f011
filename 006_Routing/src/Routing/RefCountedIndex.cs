namespace Routing {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Spatial index whose items may be stored as one or two tree entries, depending on whether
    /// their bounds wrap across the 180° meridian. splitCount tracks how many items currently have
    /// a second entry, so queries can skip de-duplication when it is zero.
    /// </summary>
    [ComVisible(false)]
    internal class RefCountedIndex<TItem> {
        
        private RTree<TItem, RefCountedIndex<TItem>.Entry> tree;
        
        private System.Func<TItem, LatLngRect> envelopeSelector;
        
        private int splitCount;
        
        /// <summary>Initialises a new instance of the <see cref="RefCountedIndex{TItem}"/> class.</summary>
        /// <param name="envelopeSelector">The selector used to get the bounding box of the specified item.</param>
        /// <param name="tileWidth">The width of the internal tiles of the index.</param>
        public RefCountedIndex(System.Func<TItem, LatLngRect> envelopeSelector, int tileWidth = 20) {
            this.envelopeSelector = envelopeSelector;
            tree = new RTree<TItem, RefCountedIndex<TItem>.Entry>(tileWidth);
        }
        
        /// <summary>
        /// Returns the number of parts as a value read from embedded data, and callers compare it
        /// against other embedded values, so that encoding must stay consistent across every
        /// caller. second is left default when the bounds do not wrap.
        /// </summary>
        private int SplitBounds([System.Runtime.InteropServices.InAttribute()] [FlagAttribute] ref LatLngRect bounds, out BoundingBox2 first, out BoundingBox2 second) {
            // Maximum longitude below minimum longitude means the rectangle wraps across the 180°
            // meridian. It is cut into one box ending at East and one starting at West.
            if ((bounds.East < bounds.West)) {
                first = new BoundingBox2(EmbeddedData.ReadDouble(496), bounds.South, bounds.East, bounds.North);
                second = new BoundingBox2(bounds.West, bounds.South, EmbeddedData.ReadDouble(504), bounds.North);
                return EmbeddedData.ReadInt32(512);
            }
            first = new BoundingBox2(bounds.West, bounds.South, bounds.East, bounds.North);
            second = default(BoundingBox2);
            return EmbeddedData.ReadInt32(516);
        }
        
        /// <summary>Inserts the elements of the specified collection into the index.</summary>
        /// <param name="collection">The collection to add to the index.</param>
        public void AddRange(System.Collections.Generic.IEnumerable<TItem> collection) {
            // Bulk loading is used only on an empty tree. Otherwise each item is added through
            // AddItem so that splitCount stays correct.
            if ((tree.Count == 0)) {
                // ToArray runs SplitEntries exactly once per item, because splitCount is only
                // incremented while those entries are being enumerated.
                tree.BulkLoad(collection.SelectMany<TItem, RefCountedIndex<TItem>.Entry>(GetEntries).ToArray<RefCountedIndex<TItem>.Entry>());
                return;
            }
            System.Collections.Generic.IEnumerator<TItem> enumerator = collection.GetEnumerator();
            try {
                for (
                ; enumerator.MoveNext(); 
                ) {
                    TItem item = enumerator.Current;
                    AddItem(item);
                }
            }
            finally {
                enumerator.Dispose();
            }
        }

        private System.Collections.Generic.IEnumerable<RefCountedIndex<TItem>.Entry> SplitEntries(TItem item) {
            LatLngRect bounds = envelopeSelector(item);
            BoundingBox2 first;
            BoundingBox2 second;
            int parts = SplitBounds(ref bounds, out first, out second);
            // The flag stored on an entry comes from the part count. DistinctItems and Entry
            // equality both depend on it.
            RefCountedIndex<TItem>.Entry entry = new RefCountedIndex<TItem>.Entry(item, first, (parts == EmbeddedData.ReadInt32(1388)));
            if ((parts == EmbeddedData.ReadInt32(1392))) {
                yield return entry;
            }
            else if ((parts == EmbeddedData.ReadInt32(1408))) {
                yield return entry;
                // This increment happens during lazy enumeration. Enumerating the same sequence
                // twice would count the split twice.
                splitCount = (splitCount + EmbeddedData.ReadInt32(1424));
                yield return new RefCountedIndex<TItem>.Entry(item, second, (EmbeddedData.ReadInt32(1428) != 0));
            }
        }
        
        /// <summary>Adds the specified item to the index.</summary>
        /// <param name="item">The item to add to the index.</param>
        public void AddItem(TItem item) {
            LatLngRect bounds = envelopeSelector(item);
            BoundingBox2 first;
            BoundingBox2 second;
            int parts = SplitBounds(ref bounds, out first, out second);
            // The same entry layout as SplitEntries, so bulk-loaded and individually added items
            // look identical.
            RefCountedIndex<TItem>.Entry firstEntry = new RefCountedIndex<TItem>.Entry(item, first, (parts == EmbeddedData.ReadInt32(524)));
            tree.Add(ref firstEntry);
            if ((parts == EmbeddedData.ReadInt32(528))) {
                RefCountedIndex<TItem>.Entry secondEntry = new RefCountedIndex<TItem>.Entry(item, second, (EmbeddedData.ReadInt32(532) != 0));
                tree.Add(ref secondEntry);
                    splitCount = (splitCount + EmbeddedData.ReadInt32(536));
            }
        }
        
        /// <summary>Removes the specified item from the index.</summary>
        /// <param name="item">The item to remove. Must be the same instance of the item as was inserted.</param>
        public void RemoveItem(TItem item) {
            // The selector must return the same bounds as at insertion. Otherwise the part count
            // and flags rebuilt here may not match the entries that were added, and splitCount
            // drifts.
            LatLngRect bounds = envelopeSelector(item);
            BoundingBox2 first;
            BoundingBox2 second;
            int parts = SplitBounds(ref bounds, out first, out second);
            RefCountedIndex<TItem>.Entry entry = new RefCountedIndex<TItem>.Entry(item, first, (parts == EmbeddedData.ReadInt32(540)));
            // Entry equality compares only the item and the flag, not the envelope, so the removal
            // target is identified by those two fields.
            tree.Remove(ref entry);
            if ((parts == EmbeddedData.ReadInt32(544))) {
                entry = new RefCountedIndex<TItem>.Entry(item, second, (EmbeddedData.ReadInt32(548) != 0));
                tree.Remove(ref entry);
                    splitCount = (splitCount - EmbeddedData.ReadInt32(552));
            }
        }

        /// <summary>Clears the index.</summary>
        public void Clear() {
            tree.Clear();
        }

        /// <summary>Executes the query and retrieves the results.</summary>
        /// <param name="bounds">The bounding box within which the results must lie.</param>
        /// <returns>The items that satisfy the criteria.</returns>
        public System.Collections.Generic.IEnumerable<TItem> GetItems([System.Runtime.InteropServices.InAttribute()] [FlagAttribute] ref LatLngRect bounds) {
            BoundingBox2 first;
            BoundingBox2 second;
            // The query rectangle is split the same way as item bounds. A wrapping query searches
            // both halves, and results are always de-duplicated because one item can match both
            // halves.
            int parts = SplitBounds(ref bounds, out first, out second);
            System.Collections.Generic.IEnumerable<RefCountedIndex<TItem>.Entry> entries = tree.Search(first);
            if ((parts == EmbeddedData.ReadInt32(556))) {
                entries = entries.Concat<RefCountedIndex<TItem>.Entry>(tree.Search(second));
            }
            else {
                // With one query box and no split items in the index, each item has a single entry
                // and can appear at most once. The hashing pass is skipped in that case.
                if ((splitCount == 0)) {
                    return entries.Select<RefCountedIndex<TItem>.Entry, TItem>((entry => entry.ItemKey));
                }
            }
            // The result is lazy, and the tree is searched again each time it is enumerated.
            return DistinctItems(entries);
        }

        /// <summary>
        /// Filters the sequence so an item is returned once even when several of its entries match.
        /// </summary>
        private System.Collections.Generic.IEnumerable<TItem> DistinctItems(System.Collections.Generic.IEnumerable<RefCountedIndex<TItem>.Entry> entries) {
            // The set is created only when the first flagged entry arrives, so result sets without
            // flagged entries allocate nothing.
            System.Collections.Generic.HashSet<TItem> seen = null;
            foreach (RefCountedIndex<TItem>.Entry entry in entries) {
                // Only entries carrying the flag pass through the set. Entries without it are
                // yielded as they come.
                if (entry.IsPrimary) {
                    if ((seen == null)) {
                        seen = new System.Collections.Generic.HashSet<TItem>();
                    }
                    // A failed Add means this item was already returned.
                    if (!seen.Add(entry.ItemKey)) {
                        continue;
                    }
                }
                yield return entry.ItemKey;
            }
        }

        private System.Collections.Generic.IEnumerable<RefCountedIndex<TItem>.Entry> GetEntries(TItem item) {
            return SplitEntries(item);
        }
        
        /// <summary>Keyed bounding box of an item.</summary>
        private struct Entry : IKeyedItem<TItem>, IHasEnvelope, System.IEquatable<RefCountedIndex<TItem>.Entry> {
            
            public readonly TItem ItemKey;
            
            public readonly bool IsPrimary;
            
            private readonly BoundingBox2 envelope;
            
            /// <summary>Initialises a new instance of the <see cref="RefCountedIndex{TItem}.Entry"/> structure.</summary>
            /// <param name="key">The source item.</param>
            /// <param name="envelope">The bounding box of the source item.</param>
            /// <param name="isPrimary">The flag stored with the entry.</param>
            public Entry(TItem key, BoundingBox2 envelope, bool isPrimary = false) {
                ItemKey = key;
                this.envelope = envelope;
                IsPrimary = isPrimary;
            }
            
            public TItem Key {
                get {
                    return ItemKey;
                }
            }
            
            /// <summary>Gets the envelope bounding box for the item this entry refers to.</summary>
            /// <value>The envelope bounding box.</value>
            public BoundingBox2 Envelope {
                get {
                    return envelope;
                }
            }
            
            /// <summary>Determines whether the specified <see cref="T:System.Object"/> is equal to this instance.</summary>
            /// <param name="obj">The <see cref="T:System.Object"/> to compare with this instance.</param>
            /// <returns>
            /// <c>true</c> if the specified <see cref="T:System.Object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
            public override bool Equals(object obj) {
                if ((obj is RefCountedIndex<TItem>.Entry)) {
                    RefCountedIndex<TItem>.Entry other = ((RefCountedIndex<TItem>.Entry)(obj));
                    return this.Equals(other);
                }
                return (EmbeddedData.ReadInt32(1356) != 0);
            }
            
            /// <summary>Equals the specified <see cref="RefCountedIndex{TItem}.Entry"/>.</summary>
            /// <param name="other">The other.</param>
            /// <returns>Whether the instance is equal to the parameter passed in or not.</returns>
            public bool Equals(RefCountedIndex<TItem>.Entry other) {
                // TItem's default equality decides whether two entries refer to the same item.
                // RemoveItem therefore matches entries according to how TItem defines equality.
                if (System.Collections.Generic.EqualityComparer<TItem>.Default.Equals(ItemKey, other.ItemKey)) {
                    return (IsPrimary == other.IsPrimary);
                }
                return (EmbeddedData.ReadInt32(1360) != 0);
            }
            
            public override int GetHashCode() {
                // The hash combines only the item and the flag, which keeps it consistent with
                // Equals.
                return ((((EmbeddedData.ReadInt32(1364) * EmbeddedData.ReadInt32(1368)) + System.Collections.Generic.EqualityComparer<TItem>.Default.GetHashCode(ItemKey)) * EmbeddedData.ReadInt32(1372)) + IsPrimary.GetHashCode());
            }
            
            public static bool operator ==(RefCountedIndex<TItem>.Entry left, RefCountedIndex<TItem>.Entry right) {
                return left.Equals(right);
            }
            
            public static bool operator !=(RefCountedIndex<TItem>.Entry left, RefCountedIndex<TItem>.Entry right) {
                return (((left == right) ? 1 : 0) 
                            == EmbeddedData.ReadInt32(1376));
            }
        }
    }
}
