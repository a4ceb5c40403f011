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
        public MemoCache(Func<TKey, TValue> valueFactory)
        {
            factory = valueFactory;
        }

        /// <summary>
        /// The lookup and the load both run inside the lock, which stops two threads
        /// that both missed from running the factory twice for the same key.
        /// </summary>
        public TValue GetValue(TKey key)
        {
            TValue value;
            lock (syncRoot)
            {
                if (!values.TryGetValue(key, out value))
                {
                    value = Load(key);
                }
            }

            return value;
        }

        public void SetValue(TKey key, TValue value)
        {
            lock (syncRoot)
            {
                values[key] = value;
            }
        }
        public TValue this[TKey key]
        {
            get
            {
                return GetValue(key);
            }

            set
            {
                this.SetValue(key, value);
            }
        }
        /// <summary>
        /// Remove and Clear take the lock, like SetValue and Load.
        /// </summary>
        public void Remove(TKey key)
        {
            lock (syncRoot)
            {
                values.Remove(key);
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
        private TValue Load(TKey key)
        {
            TValue value = factory(key);
            values[key] = value;
            return value;
        }
    }
}
