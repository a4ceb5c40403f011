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
        /// Zero-pads the array to eight bytes and reads it with machine byte order.
        /// </summary>
        private static UInt64 ToKey(Byte[] a)
        {
            Byte[] b = new Byte[8];
            a.CopyTo(b, 0);
            return BitConverter.ToUInt64(b, 0);
        }
        /// <summary>
        /// Ids are handed out as 0, 1, 2 and so on, in order of first sight; a repeated key returns
        /// its existing id.
        /// </summary>
        public Int32 GetOrAddId(Byte[] a)
        {
            UInt64 b = ToKey(a);
            if (ids.ContainsKey(b))
            {
                return ids[b].Item1;
            }
            Int32 c = nextId++;
            // Keeps a reference to the first array seen for the key, not a copy.
            ids.Add(b, Tuple.Create(c, a));
            return c;
        }
        /// <summary>
        /// Throws KeyNotFoundException for an array never passed to GetOrAddId.
        /// </summary>
        public Int32 GetId(Byte[] a)
        {
            return ids[ToKey(a)].Item1;
        }
        /// <summary>
        /// Equals the number of distinct keys registered so far.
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
