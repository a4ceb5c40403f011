/*
 * Stores keys with their 2D bounding boxes in an R-tree and finds the entries for a point. Insert
 * wraps a key and box in an Entry value for the tree's Add. QueryPoint turns the point into a
 * zero-size box so it can reuse the tree's box Search.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace Routing
{
    [ComVisible(false)]
    internal class SpatialIndex<TKey> : RTree<TKey, SpatialIndex<TKey>.Entry>
    {
        public SpatialIndex()
            : base()
        {
        }
        /// <summary>
        /// The comparer is handed to the base tree; the parameterless constructor leaves the key
        /// comparison to the base's default.
        /// </summary>
        public SpatialIndex(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }
        public void Insert(TKey key, BoundingBox2 envelope)
        {
            Entry entry = new Entry(key, envelope);
            Add(ref entry);
        }
        public IEnumerable<Entry> QueryPoint(double x, double y)
        {
            // A box whose corners are equal, e.g. (3,4,3,4), stands for the single point.
            return Search(new BoundingBox2(x, y, x, y));
        }
        /// <summary>
        /// Both fields are readonly and set only in the constructor, so an entry cannot change once
        /// it is stored.
        /// </summary>
        public struct Entry : IKeyedItem<TKey>, IHasEnvelope
        {
            private readonly TKey _key;
            private readonly BoundingBox2 _envelope;
            public Entry(TKey key, BoundingBox2 envelope)
            {
                TKey keyCopy = key;
                BoundingBox2 envelopeCopy = envelope;
                _key = keyCopy;
                _envelope = envelopeCopy;
            }
            public TKey Key
            {
                [FlagAttribute]
                get
                {
                    return _key;
                }
            }
            public BoundingBox2 Envelope
            {
                [FlagAttribute]
                get
                {
                    return _envelope;
                }
            }
            public override string ToString()
            {
                // Key.ToString() is called directly, so a null reference-type key throws here.
                return string.Format(StringPool.ReadInternedString(1753), (object)Key.ToString(), (object)Envelope);
            }
        }
    }
    [MarkerAttribute2]
    internal sealed class MarkerAttribute2 : Attribute
    {
        public MarkerAttribute2() : base()
        {
        }
    }
    internal class LabelAttribute : Attribute
    {
        public LabelAttribute(string text)
        {
        }
    }
    [MarkerAttribute2]
    internal sealed class TagAttribute : Attribute
    {
        public TagAttribute() : base()
        {
        }
    }
}
