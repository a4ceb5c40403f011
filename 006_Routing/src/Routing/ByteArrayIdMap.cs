/*
 * Gives each distinct byte array of up to eight bytes a sequential integer id starting at 0, and
 * returns the same id when an equal key comes back. GetId only finds arrays already passed to
 * GetOrAddId.
 */
namespace Routing
{
    #pragma warning disable
    using System;
    using System.Collections.Generic;

    #pragma warning restore
    internal class ByteArrayIdMap
    {
        Int32 nextId = 0;
        readonly Dictionary<UInt64, System.Tuple<Int32, Byte[]>> ids = new Dictionary<UInt64, Tuple<Int32, Byte[]>>();
        /// <summary>
        /// Zero-pads to eight bytes, so [1] and [1,0] share one key; arrays longer than eight bytes
        /// make CopyTo throw.
        /// </summary>
        private static UInt64 ToKey(Byte[] bytes)
        {
            Byte[] padded = new Byte[8];
            bytes.CopyTo(padded, 0);
            return BitConverter.ToUInt64(padded, 0);
        }
        public Int32 GetOrAddId(Byte[] bytes)
        {
            UInt64 key = ToKey(bytes);
            if (ids.ContainsKey(key))
            {
                return ids[key].Item1;
            }
            Int32 id = nextId++;
            ids.Add(key, Tuple.Create(id, bytes));
            return id;
        }
        public Int32 GetId(Byte[] bytes)
        {
            // Throws KeyNotFoundException for a key that GetOrAddId never added.
            return ids[ToKey(bytes)].Item1;
        }
        /// <summary>
        /// Equals the number of distinct keys added so far.
        /// </summary>
        public Int32 NextId
        {
            get
            {
                return nextId;
            }
        }
    }
}
