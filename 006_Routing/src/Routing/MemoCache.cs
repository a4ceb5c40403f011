using System;
using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// Computes a value once per key with the factory and keeps it until it is removed or cleared.
    /// </summary>
    internal class MemoCache<TKey, TValue>
    {
        private Func<TKey, TValue> factory;
        private Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();
        private object syncRoot = new object();
        public MemoCache(Func<TKey, TValue> a)
        {
            factory = a;
        }

        /// <summary>
        /// The lookup and the load both run inside the lock, which stops two threads
        /// that both missed from running the factory twice for the same key.
        /// </summary>
        public TValue GetValue(TKey a)
        {
            TValue b;
            lock (syncRoot)
            {
                if (!values.TryGetValue(a, out b))
                {
                    b = Load(a);
                }
            }

            return b;
        }

        public void SetValue(TKey a, TValue b)
        {
            lock (syncRoot)
            {
                values[a] = b;
            }
        }
        public TValue this[TKey a]
        {
            get
            {
                return GetValue(a);
            }

            set
            {
                this.SetValue(a, value);
            }
        }
        /// <summary>
        /// Remove and Clear take the lock, like SetValue and Load.
        /// </summary>
        public void Remove(TKey a)
        {
            lock (syncRoot)
            {
                bool removed = values.Remove(a);
            }
        }
        public void Clear()
        {
            lock (syncRoot)
            {
                values.Clear();
            }
        }

        /// <summary>
        /// Call only while holding syncRoot. If the factory throws, nothing is stored, so the next
        /// lookup tries again.
        /// </summary>
        private TValue Load(TKey a)
        {
            TValue value = factory(a);
            values[a] = value;
            return value;
        }
    }
}
