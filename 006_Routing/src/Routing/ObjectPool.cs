/*
 * Keeps reusable instances of a reference type and creates new ones through a factory delegate
 * when none are stored. Acquire first tries a single fast field, then scans a slot array. It takes
 * an item with Interlocked.CompareExchange, so two threads cannot take the same one. Release
 * writes back without interlocking, first to the fast field and otherwise to the first empty slot.
 * When every slot is full, the released object is dropped. The slot count and the scan start and
 * step come from values stored in EmbeddedResource.
 */
using System;
using System.Threading;
using System.Diagnostics;

namespace Routing
{
    class ObjectPool<T> where T : class
    {
        T firstItem;
        readonly Slot[] items;
        readonly Factory factory;
        /// <summary>
        /// The default size scales the processor count by a stored value, and the second
        /// constructor subtracts another stored value to size the slot array.
        /// </summary>
        public ObjectPool(Factory factory) : this(factory, Environment.ProcessorCount * EmbeddedResource.ReadInt32(512)) { }
        public ObjectPool(Factory factory, int size)
        {
            this.factory = factory;
            items = new Slot[size - EmbeddedResource.ReadInt32(516)];
        }
        T CreateInstance()
        {
            return factory.Invoke();
        }
        public T Acquire()
        {
            T instance = firstItem;
            // If another thread took firstItem between the read and the exchange, the exchange
            // returns a different value and the slot scan runs.
            if (instance == null || instance != Interlocked.CompareExchange(ref firstItem, null, instance))
                instance = AcquireSlow();
            return instance;
        }
        T AcquireSlow()
        {
            var slots = items;
            for (int i = EmbeddedResource.ReadInt32(488); i < slots.Length; i += EmbeddedResource.ReadInt32(492))
            {
                var instance = slots[i].item;
                if (instance != null)
                    if (instance == Interlocked.CompareExchange(ref slots[i].item, null, instance))
                        return instance;
            }
            // No stored item was found, so a fresh one is built; Acquire never returns
            // empty-handed.
            return CreateInstance();
        }
        public void Release(T obj)
        {
            if (firstItem == null)
                firstItem = obj;
            else
                ReleaseSlow(obj);
        }
        void ReleaseSlow(T obj)
        {
            var slots = items;
            for (int i = EmbeddedResource.ReadInt32(496); i < slots.Length; i += EmbeddedResource.ReadInt32(500))
            {
                // Only the first empty slot is filled; the break stops one object from landing in
                // several slots.
                if (slots[i].item == null)
                {
                    slots[i].item = obj;
                    break;
                }
            }
        }
        /// <summary>
        /// Marked Conditional("DEBUG"), so calls to it are removed from builds without DEBUG
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        internal void ValidateItem(T obj, T other = null)
        {
        }
        [Conditional("DEBUG")]
        void ValidateSlots(object obj)
        {
            var slots = items;
            for (int i = EmbeddedResource.ReadInt32(504); i < slots.Length; i += EmbeddedResource.ReadInt32(508))
            {
                if (slots[i].item == null)
                    return;
            }
        }
        public delegate T Factory();
        [DebuggerDisplay("{Value,nq}")]
        struct Slot
        {
            internal T item;
        }
    }
}
